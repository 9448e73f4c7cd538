/*
 * Describes a method's signature as a MethInfo with a static flag, parameter counts, and a
 * parameter list whose slot 0 is the return value. The in-process ReflectMethod returns the method
 * name and the MethInfo. The buffer path reads a MethodInfo handle and writes the MethInfo after
 * sizing it. Slot 0 is built here, and DNCoreUtils.ReflectMethodParamInfo fills the parameter
 * slots that follow.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace BrideNor
{
  public class ReflectMethodTask : DNCoreInteropExecutableTask
  {
    [return: MarshalAs(UnmanagedType.I4)]
    public static int ReflectMethod([In, MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "BrideNor.DNCoreEntityMarshaler")] MethodInfo meth, [Out,
      MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "BrideNor.StringMarshaler")]out string name,
    [Out, MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "BrideNor.ParametersMarshaler")] out MethInfo parametersInfo)
    {
      var task = new ReflectMethodTask(InProcessDNCoreSession.GetInstance())
      {
        m_meth = meth
      };
      task.Execute();
      name = task.m_methName;
      parametersInfo = task.m_paramInfoObj;
      return 0;
    }

    public ReflectMethodTask(IDNCoreSession session)
      : base(session) { }

    public override void DeserializeData()
    {
      ISolvoMexBufferReader reader = new SolvoMexBufferReader(m_dataBuffer);
      m_meth = (MethodInfo) m_session.DecodeHandle(reader.ReadIntPtr());
      m_dataBuffer.Close();
    }

    public override void Execute()
    {
      try
      {
        m_methName = m_meth.Name;
        m_paramInfoObj = new MethInfo();
        // The list is sized to the parameter count plus one; a method taking (string s) gets two
        // slots, with s in slot 1.
        m_paramInfoObj.ParamList = new ParamInfo[m_meth.GetParameters().Length + 1];
        m_paramInfoObj.Flags = m_meth.IsStatic ? PropertyMethodFlags.kIsStatic : 0;
        m_paramInfoObj.MethName = m_meth.Name;
        m_paramInfoObj.NumParams = m_meth.GetParameters().Length;
        m_paramInfoObj.NumOptionalParams = m_meth.GetParameters().Count(x => x.IsOptional);

        Type returnType = m_meth.ReturnType;
        // A ref return is described by its element type; unlike property and parameter types, no
        // kTypeIsByRef bit records it.
        if (m_meth.ReturnType.IsByRef)
        {
          returnType = m_meth.ReturnType.GetElementType();
        }
        m_paramInfoObj.ParamList[0] = new ParamInfo();
        m_paramInfoObj.ParamList[0].ParamName = m_meth.Name;
        // kParamRetVal together with kParamHasTypeInfo marks slot 0 as the return value, which is
        // named after the method.
        m_paramInfoObj.ParamList[0].Flags = ParameterFlags.kParamHasTypeInfo | ParameterFlags.kParamRetVal;
        m_paramInfoObj.ParamList[0].ParamType = new TypeInfo();
        m_paramInfoObj.ParamList[0].ParamType.Type = DNCoreInteropType.NIStdTypeFromType(returnType);
        m_paramInfoObj.ParamList[0].ParamType.TypeName = returnType.FullName;
        m_paramInfoObj.ParamList[0].ParamType.TypeFQN = returnType.AssemblyQualifiedName;
        m_paramInfoObj.ParamList[0].ParamType.TypeAssembly = returnType.Assembly.GetName().FullName;
        m_paramInfoObj.ParamList[0].ParamType.TypeAssemblyPath = returnType.Assembly.Location;
        // This is an assignment, so it must stay ahead of the enum ORs below or it would erase
        // them.
        m_paramInfoObj.ParamList[0].ParamType.Flags = TypeFlags.kTypeIsReturn | TypeFlags.kTypeIsWireOnly;
        m_paramInfoObj.ParamList[0].ParamType.ElementTypeName = returnType.IsArray ? returnType.GetElementType().FullName : string.Empty;
        m_paramInfoObj.ParamList[0].ParamType.ElementTypeAssembly = returnType.IsArray
          ? returnType.GetElementType().Assembly.GetName().FullName
          : string.Empty;
        // A double[,] return gives ArrDim 2; a double[][] return or a non-array gives 0.
        m_paramInfoObj.ParamList[0].ParamType.ArrDim = returnType.IsArray && !returnType.GetElementType().IsArray
            ? returnType.GetArrayRank() : 0;
        m_paramInfoObj.ParamList[0].ParamType.EnumInfo = DNCoreUtils.CreateEnumInfo(returnType);
        // kTypeIsEnum marks an enum return, and kTypeIsArrayOfEnum marks an array whose element type
        // is an enum; these flags are added to kTypeIsReturn and kTypeIsWireOnly.
        m_paramInfoObj.ParamList[0].ParamType.Flags |= returnType.IsEnum ? TypeFlags.kTypeIsEnum : 0;
        m_paramInfoObj.ParamList[0].ParamType.Flags |= returnType.IsArray && returnType.GetElementType().IsEnum
          ? TypeFlags.kTypeIsArrayOfEnum : 0;
        // Slots from index 1 are left to ReflectMethodParamInfo; the last argument says whether
        // the session's interop version reaches kVersionArrayHasCopyOutMask.
        DNCoreUtils.ReflectMethodParamInfo(m_meth.GetParameters(), m_paramInfoObj.ParamList, (m_session.InteropVersion >= InteropVersionConstants.kVersionArrayHasCopyOutMask));
      }
      catch (Exception e)
      {
        // On failure the static entry still returns 0, with m_paramInfoObj null or partly filled.
        SerializeError(e, ExceptionToError.GetErrorFromException(e));
      }

    }

    public override void SerializeData()
    {
      // Measure, then write, both from the same MethInfo, so the allocation fits the serialized
      // data.
      uint sz = DNCoreUtils.GetSerializedSizeMethInfo(m_paramInfoObj, new TypeSerializationSizeVisitor(m_session));
      m_dataBuffer.Alloc(sz);
      ISolvoMexBufferWriter writer = new SolvoMexBufferWriter(m_dataBuffer);
      DNCoreUtils.WriteMethInfo(m_paramInfoObj, writer, new TypeSerializationVisitor(writer, m_session));
    }

    private MethodInfo m_meth;
    private string m_methName;
    private MethInfo m_paramInfoObj;
  }
}
