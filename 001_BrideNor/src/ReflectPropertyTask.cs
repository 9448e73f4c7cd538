/*
 * Describes a property or field as a PropInfo: name, read, write and static flags, and a TypeInfo
 * for its value type. The in-process ReflectProperty accepts only a PropertyInfo, while the buffer
 * path decodes any MemberInfo handle and treats a non-property as a FieldInfo. Execute branches on
 * the member kind for every flag and for the value type.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace BrideNor
{
  public class ReflectPropertyTask : DNCoreInteropExecutableTask
  {
    [return: MarshalAs(UnmanagedType.I4)]
    public static int ReflectProperty([In, MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "BrideNor.DNCoreEntityMarshaler")] PropertyInfo prop,
      [Out, MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "BrideNor.StringMarshaler")]out string name,
      [Out, MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "BrideNor.ParametersMarshaler")] out PropInfo propInfo)
    {
      var task = new ReflectPropertyTask(InProcessDNCoreSession.GetInstance())
      {
        m_prop = prop
      };
      task.Execute();
      name = task.m_propName;
      propInfo = task.m_propTypeInfo;
      return 0;
    }

    public ReflectPropertyTask(IDNCoreSession session)
      : base(session) { }

    public override void DeserializeData()
    {
      ISolvoMexBufferReader reader = new SolvoMexBufferReader(m_dataBuffer);
      // A member kind other than property or field passes this cast but makes the FieldInfo casts
      // in Execute throw, and that method's catch records the exception.
      m_prop = (MemberInfo)m_session.DecodeHandle(reader.ReadIntPtr());
      m_dataBuffer.Close();
    }

    public override void Execute()
    {
      try
      {
        m_propName = m_prop.Name;
        m_propTypeInfo = new PropInfo();
        m_propTypeInfo.PropName = m_prop.Name;
        m_propTypeInfo.Flags = 0;
        // The conditional nests: a property uses CanWrite, and a field is writable only when it is
        // neither readonly (IsInitOnly) nor const (IsLiteral).
        bool canWrite = m_prop is PropertyInfo ? ((PropertyInfo)m_prop).CanWrite : ((FieldInfo) m_prop).IsInitOnly | ((FieldInfo)m_prop).IsLiteral ? false : true;
        // Fields are always readable.
        bool canRead = m_prop is PropertyInfo ? ((PropertyInfo)m_prop).CanRead : true;
        // A property's staticness comes from its getter, so a property without a getter counts as
        // an instance member.
        bool isStatic = (m_prop is PropertyInfo) ? (((PropertyInfo) m_prop).GetMethod?.IsStatic ?? false) : ((FieldInfo) m_prop).IsStatic;
        m_propTypeInfo.Flags |= canRead ? PropFlags.kDNPropRead : 0;
        m_propTypeInfo.Flags |= canWrite ? PropFlags.kDNPropWrite : 0;
        m_propTypeInfo.Flags |= isStatic ? PropertyMethodFlags.kIsStatic : 0;
        // propType keeps the declared type, including any by-ref wrapper, while type below is the
        // type that gets described.
        var propType = m_prop is PropertyInfo ? ((PropertyInfo)m_prop).PropertyType : ((FieldInfo)m_prop).FieldType;
        var type = propType;
        // A ref-returning property is described by its element type and marked kTypeIsByRef.
        if (propType.IsByRef)
        {
          type = propType.GetElementType();
        }
        m_propTypeInfo.PropType = new TypeInfo();
        m_propTypeInfo.PropType.Type = DNCoreInteropType.NIStdTypeFromType(type);
        m_propTypeInfo.PropType.TypeName = type.FullName;
        m_propTypeInfo.PropType.TypeFQN = type.AssemblyQualifiedName;
        m_propTypeInfo.PropType.Flags = propType.IsByRef ? TypeFlags.kTypeIsByRef : 0;
        m_propTypeInfo.PropType.TypeAssembly = type.Assembly.GetName().FullName;
        m_propTypeInfo.PropType.TypeAssemblyPath = type.Assembly.Location;
        m_propTypeInfo.PropType.ElementTypeName = type.IsArray ? type.GetElementType().FullName : string.Empty;
        m_propTypeInfo.PropType.ElementTypeAssembly = type.IsArray
          ? type.GetElementType().Assembly.GetName().FullName
          : string.Empty;
        // An int[,] value gives ArrDim 2; an int[][] value or a non-array gives 0.
        m_propTypeInfo.PropType.ArrDim = type.IsArray && !type.GetElementType().IsArray ? type.GetArrayRank() : 0;
        m_propTypeInfo.PropType.EnumInfo = DNCoreUtils.CreateEnumInfo(type);
        // The enum bits are ORed onto the kTypeIsByRef result set above, so they must follow that
        // assignment.
        m_propTypeInfo.PropType.Flags |= type.IsEnum ? TypeFlags.kTypeIsEnum : 0;
        m_propTypeInfo.PropType.Flags |= type.IsArray && type.GetElementType().IsEnum ? TypeFlags.kTypeIsArrayOfEnum : 0;
      }
      catch (Exception e)
      {
        SerializeError(e, ExceptionToError.GetErrorFromException(e));
      }

    }

    public override void SerializeData()
    {
      // The size visitor runs first, so the allocation equals what WritePropInfo writes.
      uint sz = DNCoreUtils.GetSerializedSizePropInfo(m_propTypeInfo, new TypeSerializationSizeVisitor(m_session));
      m_dataBuffer.Alloc(sz);
      ISolvoMexBufferWriter writer = new SolvoMexBufferWriter(m_dataBuffer);
      DNCoreUtils.WritePropInfo(m_propTypeInfo, writer, new TypeSerializationVisitor(writer, m_session));
    }

    private MemberInfo m_prop;
    private string m_propName;
    private PropInfo m_propTypeInfo;
  }
}
