/*
 * Describes a constructor's signature as a MethInfo: static flag, parameter counts, and a
 * parameter list whose first slot describes the declaring type. The in-process entry returns the
 * MethInfo directly. The buffer path reads a ConstructorInfo handle and writes the MethInfo back
 * after sizing it. DNCoreUtils.ReflectMethodParamInfo fills the parameter slots after the first.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace BrideNor
{
  public class ReflectConstructorTask : DNCoreInteropExecutableTask
  {
    [return: MarshalAs(UnmanagedType.I4)]
    public static int ReflectConstructor([In, MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "BrideNor.DNCoreEntityMarshaler")] ConstructorInfo ctor, [Out, MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "BrideNor.ParametersMarshaler")] out MethInfo parametersInfo)
    {
      var task = new ReflectConstructorTask(InProcessDNCoreSession.GetInstance())
      {
        m_ctor = ctor
      };
      task.Execute();
      parametersInfo = task.m_paramInfoObj;
      return 0;
    }

    public ReflectConstructorTask(IDNCoreSession session)
      : base(session) { }

    public override void DeserializeData()
    {
      ISolvoMexBufferReader reader = new SolvoMexBufferReader(m_dataBuffer);
      m_ctor = (ConstructorInfo) m_session.DecodeHandle(reader.ReadIntPtr());
      m_dataBuffer.Close();
    }

    public override void Execute()
    {
      try
      {
        m_paramInfoObj = new MethInfo();
        // There is one slot more than there are parameters: a constructor taking (int, string)
        // gets three slots, with slot 0 for the declaring type and slots 1 and 2 for the
        // parameters.
        m_paramInfoObj.ParamList = new ParamInfo[m_ctor.GetParameters().Length + 1];
        m_paramInfoObj.Flags = m_ctor.IsStatic ? PropertyMethodFlags.kIsStatic : 0;
        // The declaring type's full name serves as the method name, where the method task uses the
        // member name.
        m_paramInfoObj.MethName = m_ctor.DeclaringType.FullName;
        m_paramInfoObj.NumParams = m_ctor.GetParameters().Length;
        // Parameters with default values count as optional; for (int a, int b = 3) this gives
        // NumParams 2 and NumOptionalParams 1.
        m_paramInfoObj.NumOptionalParams = m_ctor.GetParameters().Count(x => x.IsOptional);

        // Slot 0 carries no kParamRetVal flag, unlike the method and event tasks; it names the
        // declaring type and marks it kTypeIsWireOnly.
        m_paramInfoObj.ParamList[0] = new ParamInfo();
        m_paramInfoObj.ParamList[0].Flags = ParameterFlags.kParamHasTypeInfo;
        m_paramInfoObj.ParamList[0].ParamName = m_ctor.DeclaringType.FullName;
        m_paramInfoObj.ParamList[0].ParamType = new TypeInfo();
        m_paramInfoObj.ParamList[0].ParamType.Flags = TypeFlags.kTypeIsWireOnly;
        m_paramInfoObj.ParamList[0].ParamType.Type = DNCoreInteropType.NIStdTypeFromType(m_ctor.DeclaringType);
        m_paramInfoObj.ParamList[0].ParamType.TypeName = m_ctor.DeclaringType.FullName;
        m_paramInfoObj.ParamList[0].ParamType.TypeFQN = m_ctor.DeclaringType.AssemblyQualifiedName;
        m_paramInfoObj.ParamList[0].ParamType.TypeAssembly = m_ctor.DeclaringType.Assembly.GetName().FullName;
        m_paramInfoObj.ParamList[0].ParamType.TypeAssemblyPath = m_ctor.DeclaringType.Assembly.Location;
        m_paramInfoObj.ParamList[0].ParamType.ElementTypeName = m_ctor.DeclaringType.IsArray ? m_ctor.DeclaringType.GetElementType().FullName : string.Empty;
        m_paramInfoObj.ParamList[0].ParamType.ElementTypeAssembly = m_ctor.DeclaringType.IsArray
          ? m_ctor.DeclaringType.GetElementType().Assembly.GetName().FullName
          : string.Empty;
        // ArrDim is the rank only when the declaring type is an array of non-arrays; otherwise it
        // is 0.
        m_paramInfoObj.ParamList[0].ParamType.ArrDim = m_ctor.DeclaringType.IsArray && !m_ctor.DeclaringType.GetElementType().IsArray
            ? m_ctor.DeclaringType.GetArrayRank() : 0;
        // Unlike the return slots of the method and event tasks, this slot gets no enum data and
        // no enum flags.
        m_paramInfoObj.ParamList[0].ParamType.EnumInfo = null;
        // The final argument tells ReflectMethodParamInfo whether the session's interop version is
        // at least kVersionArrayHasCopyOutMask.
        DNCoreUtils.ReflectMethodParamInfo(m_ctor.GetParameters(), m_paramInfoObj.ParamList, (m_session.InteropVersion >= InteropVersionConstants.kVersionArrayHasCopyOutMask));
      }
      catch (Exception e)
      {
        SerializeError(e, ExceptionToError.GetErrorFromException(e));
      }
    }

    public override void SerializeData()
    {
      // The size is computed first with the size visitor, so the buffer holds exactly what
      // WriteMethInfo emits.
      uint sz = DNCoreUtils.GetSerializedSizeMethInfo(m_paramInfoObj, new TypeSerializationSizeVisitor(m_session));
      m_dataBuffer.Alloc(sz);
      ISolvoMexBufferWriter writer = new SolvoMexBufferWriter(m_dataBuffer);
      DNCoreUtils.WriteMethInfo(m_paramInfoObj, writer, new TypeSerializationVisitor(writer, m_session));
    }

    private ConstructorInfo m_ctor;
    private MethInfo m_paramInfoObj;
  }
}
