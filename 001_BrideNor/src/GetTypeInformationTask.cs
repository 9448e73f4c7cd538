/*
 * Builds a TypeInfo description of the .NET type named by a session handle and writes it back into
 * the task's buffer. Only the buffer path exists: DeserializeData reads the handle, Execute fills
 * in names, assembly details, array shape and enum data, and SerializeData sizes and then writes
 * the result.
 */
using System;
using System.Reflection;

namespace BrideNor
{
  public class GetTypeInformationTask : DNCoreInteropExecutableTask
  {
    public GetTypeInformationTask(IDNCoreSession session)
      : base(session) { }

    public override void DeserializeData()
    {
      ISolvoMexBufferReader reader = new SolvoMexBufferReader(m_dataBuffer);
      m_type = (Type) m_session.DecodeHandle(reader.ReadIntPtr());
      m_dataBuffer.Close();
    }

    public override void Execute()
    {
      try
      {
        Type type = m_type;
        // A by-ref type is unwrapped to its element for every field, and only kTypeIsByRef records that
        // it was by-ref.
        if (m_type.IsByRef)
        {
          type = m_type.GetElementType();
        }

        m_typeInfo = new TypeInfo();
        m_typeInfo.Flags = m_type.IsByRef ? TypeFlags.kTypeIsByRef : 0;
        m_typeInfo.Type = DNCoreInteropType.NIStdTypeFromType(type);
        m_typeInfo.TypeName = type.FullName;
        m_typeInfo.TypeFQN = type.AssemblyQualifiedName;
        m_typeInfo.TypeAssembly = type.Assembly.GetName().FullName;
        m_typeInfo.TypeAssemblyPath = type.Assembly.Location;
        m_typeInfo.ElementTypeName = type.IsArray ? type.GetElementType().FullName : string.Empty;
        m_typeInfo.ElementTypeAssembly = type.IsArray
          ? type.GetElementType().Assembly.GetName().FullName
          : string.Empty;
        // Rank is reported only for arrays of non-arrays: int[,] gives 2, while int[][] and any
        // non-array give 0.
        m_typeInfo.ArrDim = type.IsArray && !type.GetElementType().IsArray ? type.GetArrayRank() : 0;
        m_typeInfo.EnumInfo = DNCoreUtils.CreateEnumInfo(type);
        if (type.IsEnum)
        {
          // The enum bits are ORed onto the by-ref bit set earlier, so a by-ref enum carries both.
          m_typeInfo.Flags |= TypeFlags.kTypeIsEnum;
        }
        if (type.IsArray && type.GetElementType().IsEnum)
        {
          m_typeInfo.Flags |= TypeFlags.kTypeIsArrayOfEnum;
        }
      }
      catch (Exception e)
      {
        SerializeError(e, ExceptionToError.GetErrorFromException(e));
      }

    }

    public override void SerializeData()
    {
      TypeSerializationSizeVisitor visitor = new TypeSerializationSizeVisitor(m_session);
      // The size visitor measures the same TypeInfo that the write visitor then emits, so the
      // allocation matches the bytes written.
      uint sz = DNCoreUtils.GetSerializedSizeOfTypeInfo(m_typeInfo, visitor);
      m_dataBuffer.Alloc(sz);
      ISolvoMexBufferWriter writer = new SolvoMexBufferWriter(m_dataBuffer);
      DNCoreUtils.WriteTypeInfo(m_typeInfo, writer, new TypeSerializationVisitor(writer, m_session));
    }

    private Type m_type;
    private TypeInfo m_typeInfo;
  }
}
