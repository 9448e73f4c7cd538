/*
 * Relays a managed event to the native side of an out-of-process session and brings the results
 * back. EventCallbackHandler first describes the handler's signature with FillEventInfo. It then
 * sizes and writes the arguments into the session's managed-to-native buffer and schedules a
 * ProcessCallback task on that buffer. Finally it reads the return value and, on new enough
 * interop versions, the by-ref arguments from the same buffer. The singleton's public session
 * field must be set first. For any session that is not an OutOfProcessDNCoreSession, the handler
 * does nothing and returns null.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace BrideNor
{
    internal sealed class DNCoreEventHelper
    {
        public IDNCoreSession session;
        private NIStdType m_retT;

        /// <summary>
        /// Lazy in its default mode builds the single instance once, even under concurrent first
        /// access.
        /// </summary>
        public static DNCoreEventHelper Instance { get { return _instance.Value; } }

        private static readonly Lazy<DNCoreEventHelper> _instance = new Lazy<DNCoreEventHelper>(() => { return new DNCoreEventHelper(); });

        private DNCoreEventHelper()
        {
            m_retT = null;
        }
        /// <summary>
        /// Builds the prototype the native side sees. ParamList holds one more entry than the
        /// handler has parameters: slot 0 describes the return type, and the whole list is then
        /// handed to DNCoreUtils.ReflectMethodParamInfo with the parameters.
        /// </summary>
        public EventInfoStruct FillEventInfo(ParameterInfo[] paramInfo, Type eventReturnType, IDNCoreSession session)
        {
            EventInfoStruct prototype = new EventInfoStruct();
            prototype.NumParams = paramInfo.Length;
            prototype.ParamList = new ParamInfo[paramInfo.Length + 1];
            prototype.EventName = String.Empty;
            prototype.NumOptionalParams = 0;

            // A by-ref return type such as ref int is described by its element type, int.
            eventReturnType = (eventReturnType.IsByRef) ? eventReturnType.GetElementType() : eventReturnType;

            ParamInfo[] para = prototype.ParamList;

            // ArrDim is the rank of a rectangular array (int[,] gives 2) and 0 for jagged arrays
            // (int[][]) and non-arrays. EnumInfo is filled only for enums. Each enum value is
            // widened through Convert.ToInt64, which throws OverflowException for a ulong value
            // above Int64.MaxValue. typeSize comes from the underlying type, e.g. 1 for a
            // byte-backed enum.
            para[0] = new ParamInfo()
            {
                ParamName = "ReturnTypeName",
                Flags = 10,
                ParamType = new TypeInfo()
                {
                    Type = DNCoreInteropType.NIStdTypeFromType(eventReturnType),
                    TypeName = eventReturnType.FullName,
                    ElementTypeName = (eventReturnType.IsArray) ? eventReturnType.GetElementType().FullName : String.Empty,
                    ElementTypeAssembly = (eventReturnType.IsArray) ? eventReturnType.GetElementType().Assembly.GetName().FullName : String.Empty,
                    TypeFQN = (eventReturnType.AssemblyQualifiedName),
                    Flags = 10,
                    TypeAssembly = (eventReturnType.Assembly.GetName().FullName),
                    TypeAssemblyPath = (eventReturnType.Assembly.Location),
                    ArrDim = eventReturnType.IsArray
                        ? eventReturnType.GetElementType().IsArray ? 0 : eventReturnType.GetArrayRank()
                        : 0,
                    EnumInfo = eventReturnType.IsEnum == false
                        ? null
                        : new EnumInfo
                        {
                            typeName = eventReturnType.GetEnumUnderlyingType().FullName,
                            numEnums = eventReturnType.GetEnumNames().Length,
                            nameArray = eventReturnType.GetEnumNames(),
                            valueArray = eventReturnType.GetEnumValues().Cast<object>().Select(val => Convert.ToInt64(val)).ToArray(),
                            typeSize = (uint)Marshal.SizeOf(eventReturnType.GetEnumUnderlyingType())
                        }
                }
            };


            // The flag passed on is whether the session's interop version is at least
            // kVersionArrayHasCopyOutMask.
            DNCoreUtils.ReflectMethodParamInfo(paramInfo, prototype.ParamList, session.InteropVersion >= InteropVersionConstants.kVersionArrayHasCopyOutMask);
            return prototype;
        }

        /// <summary>
        /// paramData is updated in place for by-ref parameters, so the event source sees the values
        /// the native side wrote back.
        /// </summary>
        public Object EventCallbackHandler(Object[] paramData, String eventID, MethodInfo methodInfo)
        {
            object ret = null;

            OutOfProcessDNCoreSession session = this.session as OutOfProcessDNCoreSession;
            if (session != null)
            {
                // Event callbacks aren't thread safe. We can handle one callback at a time
                lock (session.m_dataBufferAccessLock)
                {
                    Type[] paramT = methodInfo.GetParameters().Select(p => p.ParameterType).ToArray();

                    Type eventReturnType = methodInfo.ReturnType;

                    EventInfoStruct eventInfo = FillEventInfo(methodInfo.GetParameters(), eventReturnType, session);



                    OutOfProcessInteropBuffer sendBuffer = session.m_managedToNativeDataBuffer;

                    // The size is computed from the same data, types and prototype that
                    // WriteEventData then writes, so the two must agree for the writes to fit in
                    // the allocated buffer.
                    uint bufferSize = DNCoreUtils.GetEventBufferSize(paramData, paramT, eventID, session, eventInfo);

                    sendBuffer.Alloc(bufferSize);
                    ISolvoMexBufferWriter writer = new SolvoMexBufferWriter(sendBuffer);

                    DNCoreUtils.WriteEventData(paramData, paramT, eventID, writer, session, eventInfo);

                    DNCoreInteropTaskScheduler.GetInstance().ScheduleTask(SolvoMexTaskHandler.TaskID.ProcessCallback, sendBuffer);


                    // The reply is read from the same buffer that carried the request. The return
                    // value comes first when the handler is not void, then the by-ref parameters
                    // in declaration order.
                    ISolvoMexBufferReader reader = new SolvoMexBufferReader(sendBuffer);


                    if (eventReturnType != typeof(void))
                    {
                        object[] outputData = null;
                        NIStdType[] dataType = null;
                        DNCoreUtils.DeserializeMethodParams(reader,new ParameterInfo[] { methodInfo.ReturnParameter }, this.session, out outputData, out dataType);
                        // DeserializeMethodParams is given only the return parameter, so the
                        // single value in outputData is the result.
                        ret = outputData[0];
                    }

                    if (session.InteropVersion >= InteropVersionConstants.kVersionClientObjAndByRefEventCallbackParamSupport)
                    {
                        // Deserialize ByRef params back into parameter list provided for callback invocation
                        int parmIdx = 0;
                        // parmIdx counts every parameter, not only by-ref ones, so each value read
                        // lands at the matching position in paramData. For (int a, ref string b),
                        // the value read goes to paramData[1].
                        foreach (var param in methodInfo.GetParameters())
                        {
                            if (param.ParameterType.IsByRef)
                            {
                                object[] outputData = null;
                                NIStdType[] dataType = null;
                                DNCoreUtils.DeserializeMethodParams(reader, new ParameterInfo[] { param }, this.session, out outputData, out dataType);
                                paramData[parmIdx] = outputData[0];
                            }
                            parmIdx++;
                        }
                    }

                    // The buffer is closed while the lock is still held, so the next callback
                    // finds it released.
                    sendBuffer.Close();
                }
            }
            return ret;
        }
    }
}
