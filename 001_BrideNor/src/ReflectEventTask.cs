/*
 * Describes an event by the signature of its delegate type: name, static flag, parameter counts,
 * and a parameter list whose slot 0 is the delegate's return type and whose other slots are its
 * parameters. The in-process ReflectEvent returns both the name and the EventInfoStruct. The
 * buffer path reads an EventInfo handle and writes the struct back. Unlike the method and
 * constructor tasks, this task builds the parameter slots inline, including the in, out and
 * optional flags.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace BrideNor
{
  public class ReflectEventTask : DNCoreInteropExecutableTask
  {
    [return: MarshalAs(UnmanagedType.I4)]
    public static int ReflectEvent([In, MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "BrideNor.DNCoreEntityMarshaler")] EventInfo evt, [Out,
      MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "BrideNor.StringMarshaler")]out string name,
    [Out, MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "BrideNor.ParametersMarshaler")]out EventInfoStruct eventInfo)
    {
      var task = new ReflectEventTask(InProcessDNCoreSession.GetInstance())
      {
        m_evt = evt
      };
      task.Execute();
      // The name and struct are copied out even when Execute failed, holding whatever was set
      // before the exception.
      name = task.m_evtName;
      eventInfo = task.m_eventInfo;
      return 0;
    }

    public ReflectEventTask(IDNCoreSession session)
      : base(session) { }

    public override void DeserializeData()
    {
      ISolvoMexBufferReader reader = new SolvoMexBufferReader(m_dataBuffer);
      m_evt = (EventInfo)m_session.DecodeHandle(reader.ReadIntPtr());
      m_dataBuffer.Close();
    }

    public override void Execute()
    {
      try
      {
        m_evtName = m_evt.Name;
        m_eventInfo = new EventInfoStruct();
        m_eventInfo.EventName = m_evtName;
        m_eventInfo.Flags = 0;

        var delegateType = m_evt.EventHandlerType;
        // The delegate's Invoke method carries the handler signature, so its return type and
        // parameters describe the event.
        var invoke = delegateType.GetMethod("Invoke");

        // The add accessor decides staticness; an event without a public add accessor is treated
        // as an instance event.
        bool isStatic = m_evt.GetAddMethod()?.IsStatic ?? false;
        m_eventInfo.Flags |= isStatic ? PropertyMethodFlags.kIsStatic : 0;
        m_eventInfo.NumParams = invoke.GetParameters().Length;
        m_eventInfo.NumOptionalParams = invoke.GetParameters().Count(p => p.IsOptional);
        // A handler such as (object sender, EventArgs e) gives NumParams 2 and three slots: the
        // return at 0, then sender and e.
        m_eventInfo.ParamList = new ParamInfo[m_eventInfo.NumParams + 1];
        m_eventInfo.ParamList[0] = new ParamInfo();
        // Slot 0 is named after the event, not after the delegate's return value.
        m_eventInfo.ParamList[0].ParamName = m_evt.Name;
        m_eventInfo.ParamList[0].Flags = ParameterFlags.kParamHasTypeInfo | ParameterFlags.kParamRetVal;
        m_eventInfo.ParamList[0].ParamType = new TypeInfo();
        m_eventInfo.ParamList[0].ParamType.Type = DNCoreInteropType.NIStdTypeFromType(invoke.ReturnType);
        m_eventInfo.ParamList[0].ParamType.TypeName = invoke.ReturnType.FullName;
        m_eventInfo.ParamList[0].ParamType.TypeFQN = invoke.ReturnType.AssemblyQualifiedName;
        // The return slot's type flags are set by assignment here, so the enum bits below must be
        // ORed in after it.
        m_eventInfo.ParamList[0].ParamType.Flags = TypeFlags.kTypeIsReturn | TypeFlags.kTypeIsWireOnly;
        m_eventInfo.ParamList[0].ParamType.TypeAssembly = invoke.ReturnType.Assembly.GetName().FullName;
        m_eventInfo.ParamList[0].ParamType.TypeAssemblyPath = invoke.ReturnType.Assembly.Location;
        m_eventInfo.ParamList[0].ParamType.ElementTypeName = invoke.ReturnType.IsArray ? invoke.ReturnType.GetElementType().FullName : string.Empty;
        m_eventInfo.ParamList[0].ParamType.ElementTypeAssembly = invoke.ReturnType.IsArray
          ? invoke.ReturnType.GetElementType().Assembly.GetName().FullName
          : string.Empty;
        m_eventInfo.ParamList[0].ParamType.ArrDim = invoke.ReturnType.IsArray && !invoke.ReturnType.GetElementType().IsArray
            ? invoke.ReturnType.GetArrayRank() : 0;
        m_eventInfo.ParamList[0].ParamType.EnumInfo = DNCoreUtils.CreateEnumInfo(invoke.ReturnType);
        m_eventInfo.ParamList[0].ParamType.Flags |= invoke.ReturnType.IsEnum ? TypeFlags.kTypeIsEnum : 0;
        m_eventInfo.ParamList[0].ParamType.Flags |= invoke.ReturnType.IsArray && invoke.ReturnType.GetElementType().IsEnum
          ? TypeFlags.kTypeIsArrayOfEnum : 0;

        ParameterInfo[] evtParams = invoke.GetParameters();
        for (int i = 0; i < evtParams.Length; ++i)
        {
          ParameterInfo param = evtParams[i];
          Type paramType = param.ParameterType;

          // A by-ref parameter is described by its element type, and kTypeIsByRef on its type
          // flags keeps the by-ref fact.
          if (param.ParameterType.IsByRef)
          {
            paramType = param.ParameterType.GetElementType();
          }
          m_eventInfo.ParamList[i + 1] = new ParamInfo();
          // An unnamed parameter gets an empty string rather than null.
          m_eventInfo.ParamList[i + 1].ParamName = param.Name != null ? param.Name : "";
          m_eventInfo.ParamList[i + 1].Flags = 0;
          m_eventInfo.ParamList[i + 1].ParamType = new TypeInfo();
          m_eventInfo.ParamList[i + 1].ParamType.Type = DNCoreInteropType.NIStdTypeFromType(paramType);
          m_eventInfo.ParamList[i + 1].ParamType.TypeName = paramType.FullName;
          m_eventInfo.ParamList[i + 1].ParamType.TypeFQN = paramType.AssemblyQualifiedName;
          m_eventInfo.ParamList[i + 1].ParamType.Flags = param.ParameterType.IsByRef ? TypeFlags.kTypeIsByRef : 0;
          m_eventInfo.ParamList[i + 1].ParamType.TypeAssembly = paramType.Assembly.GetName().FullName;
          m_eventInfo.ParamList[i + 1].ParamType.TypeAssemblyPath = paramType.Assembly.Location;
          m_eventInfo.ParamList[i + 1].ParamType.ElementTypeName = paramType.IsArray
           ? paramType.GetElementType().FullName
           : string.Empty;
          m_eventInfo.ParamList[i + 1].ParamType.ElementTypeAssembly = paramType.IsArray
            ? paramType.GetElementType().Assembly.GetName().FullName
            : string.Empty;
          m_eventInfo.ParamList[i + 1].ParamType.ArrDim = paramType.IsArray && !paramType.GetElementType().IsArray ? paramType.GetArrayRank() : 0;
          m_eventInfo.ParamList[i + 1].ParamType.EnumInfo = DNCoreUtils.CreateEnumInfo(paramType);

          // For by-ref parameters, out maps to kParamOut and [In] maps to kParamIn; a plain ref with
          // neither attribute becomes kParamIn | kParamOut.
          if (param.ParameterType.IsByRef)
          {
            m_eventInfo.ParamList[i + 1].Flags |= param.IsOut ? ParameterFlags.kParamOut : m_eventInfo.ParamList[i + 1].Flags;
            m_eventInfo.ParamList[i + 1].Flags |= param.IsIn ? ParameterFlags.kParamIn : m_eventInfo.ParamList[i + 1].Flags;
            // Each OR above leaves Flags unchanged when its attribute is absent, because it ORs
            // the field with itself. So 0 here means neither out nor [In] was present, while an
            // [In] out parameter ends up with both bits from the ORs.
            if (m_eventInfo.ParamList[i + 1].Flags == 0)
            {
              m_eventInfo.ParamList[i + 1].Flags = ParameterFlags.kParamIn | ParameterFlags.kParamOut;
            }
          }
          else
          {
            // A value parameter is always kParamIn only.
            m_eventInfo.ParamList[i + 1].Flags = ParameterFlags.kParamIn;
          }
          // kParamOpt is added on top of the direction bits, so an optional value parameter
          // becomes kParamOpt | kParamIn.
          m_eventInfo.ParamList[i + 1].Flags = (param.IsOptional ? ParameterFlags.kParamOpt : 0) | m_eventInfo.ParamList[i + 1].Flags;
          m_eventInfo.ParamList[i + 1].ParamType.Flags |= paramType.IsEnum ? TypeFlags.kTypeIsEnum : 0;
          m_eventInfo.ParamList[i + 1].ParamType.Flags |= paramType.IsArray && paramType.GetElementType().IsEnum
            ? TypeFlags.kTypeIsArrayOfEnum : 0;
        }
      }
      catch (Exception e)
      {
        // A failure partway can leave ParamList null or with unset slots; the error is recorded
        // through SerializeError.
        SerializeError(e, ExceptionToError.GetErrorFromException(e));
      }
    }

    public override void SerializeData()
    {
      // Sizing runs before allocation with its own visitor, so the buffer matches what
      // WriteEventInfoStruct writes.
      uint sz = DNCoreUtils.GetSerializedSizeEventInfoStruct(m_eventInfo, new TypeSerializationSizeVisitor(m_session));
      m_dataBuffer.Alloc(sz);
      ISolvoMexBufferWriter writer = new SolvoMexBufferWriter(m_dataBuffer);
      DNCoreUtils.WriteEventInfoStruct(m_eventInfo, writer, new TypeSerializationVisitor(writer, m_session));
    }

    private EventInfo m_evt;
    private string m_evtName;
    private EventInfoStruct m_eventInfo;
  }
}
