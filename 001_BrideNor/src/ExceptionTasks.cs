using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.InteropServices;

namespace BrideNor
{
    /// <summary>
    /// Registers an event to a dynamically generated callback handler that forwards to the native bridge
    /// </summary>
    public class RegisterEventTask : DNCoreInteropExecutableTask
    {

        System.Reflection.EventInfo m_eventInfo;
        string m_eventID;
        object m_eventOwningClassInstance;
        System.Reflection.MethodInfo m_methodInfo;

        /// <summary>
        /// Registers an event to a callback handler built as a dynamic method to do
        /// higher performance marshalling of arguments from the managed world to an
        /// unmanaged C based callback.
        /// </summary>
        /// <param name="eventInfo">EventInfo object that describes the event to attach</param>
        /// <param name="eventID">An event ID to make this particular event callback registration unique.</param>
        /// <param name="eventOwningClassInstance">Owning class instance to associate for static events, reference to an object in the class to associate for instance events.</param>
        /// <returns>0 Successful event registration</returns>
        [return: MarshalAs(UnmanagedType.I4)]
        public static int RegisterEvent([In][MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "BrideNor.DNCoreEntityMarshaler")] System.Reflection.EventInfo eventInfo, [In][MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "BrideNor.StringMarshaler")] string eventID, [In][MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "BrideNor.DNCoreEntityMarshaler")] object eventOwningClassInstance)
        {
            // The static entry points run the task in process against the singleton session, so no
            // buffer is deserialized here. Errors reach the caller only through SerializeError,
            // and the return value is always 0.
            RegisterEventTask taskObj = new RegisterEventTask(InProcessDNCoreSession.GetInstance());

            taskObj.m_eventInfo = eventInfo;
            taskObj.m_eventID = eventID;
            taskObj.m_eventOwningClassInstance = eventOwningClassInstance;

            taskObj.Execute();

            return 0; // No error
        }

        /// <summary>
        /// Deserializes binary data from the managed to native bridge for this task.
        /// </summary>
        public override void DeserializeData()
        {
            ISolvoMexBufferReader reader = new SolvoMexBufferReader(m_dataBuffer);

            // The reads must follow the order the native side wrote them: event handle, UTF-8 ID,
            // then owner handle. A static event passes a handle that decodes to the owner for the
            // event.
            m_eventInfo = (System.Reflection.EventInfo)m_session.DecodeHandle(reader.ReadIntPtr());
            m_eventID = reader.ReadUTF8String();
            m_eventOwningClassInstance = m_session.DecodeHandle(reader.ReadIntPtr());
            
            m_dataBuffer.Close();
        }

        /// <summary>
        /// Executes the register event task.
        /// </summary>
        public override void Execute()
        {

            try
            {
                System.Type eventHandlerType = m_eventInfo.EventHandlerType;
                // Every delegate type declares Invoke, whose signature gives the parameter and
                // return types the forwarder must match.
                System.Reflection.MethodInfo compatibleMethod = eventHandlerType.GetMethod("Invoke");

                // Ensure that we're registering a static event with a valid type, or an instance event with a valid owner instance
                if (DNCoreUtils.IsStatic(m_eventInfo) == false && m_eventOwningClassInstance == null)
                {
                    // An instance event with no owner would fail inside AddEventHandler. Throwing
                    // first keeps the failure path the same as for other task errors, before any
                    // delegate is built or stored.
                    throw new System.NullReferenceException("(System.NullReferenceException: Object reference not set to an instance of an object)");
                }
                
                // The method name joins the event name and ID only for diagnostics. Uniqueness
                // comes from the ID being embedded in the generated body.
                System.Delegate callbackHandlerDelegate = CreateCallbackHandlerDelegate(eventHandlerType, "Callback_" + m_eventInfo.Name + m_eventID, compatibleMethod);
                
                // The delegate is stored under the event ID before it is attached, so
                // UnregisterEventTask can later find this exact delegate instance.
                // RemoveEventHandler needs the same delegate, not an equal new one.
                m_session.SetDelegateForEventID(m_eventID, callbackHandlerDelegate);
                m_eventInfo.AddEventHandler(m_eventOwningClassInstance, callbackHandlerDelegate);
            }
            catch (System.Exception e)
            {
                SerializeError(e, ExceptionToError.GetErrorFromException(e));
            }
        }

        /// <summary>
        /// Dynamically creates an event handler that will forward to a managed/native bridge for delegates that are implemented in the
        /// native domain.  The default method the event handler uses to forward events is compatible with all of the supported types
        /// bridgable in the Application Platform, but is not efficient.  In order to speed up this forwarding of events, this method
        /// will create a new method via IL generation that will perform a more efficient parameter packing operation so that the methods
        /// forwarding this call in native code won't have to do as much work to handle different parameter types.
        /// </summary>
        /// <param name="delegateType">Delegate type that we are extending with a new handler, used for Delegate.CreateDelegate and return parameters</param>
        /// <param name="methodName">The name of the new method to create, not actually called directly, but used for diagnostics</param>
        /// <param name="methodInfo">The original method that this delegate is wrapping</param>
        /// <returns>A delegate containing a full native forwarding function to perform high speed event marshalling</returns>
        private System.Delegate CreateCallbackHandlerDelegate(System.Type delegateType, string methodName, System.Reflection.MethodInfo methodInfo)
        {
            Logger.Instance.DebugInfo("[RegisterEvent_ILGen] Creating CallbackHandlerDelegate with methodName: {0}, delegateType: {1}, returnParameter: {2}", methodName, delegateType, methodInfo.ReturnParameter);
            Logger.Instance.DebugInfo("[RegisterEvent_ILGen] Parameter types: {0}", string.Join(", ", methodInfo.GetParameters().Select(p => p.ToString())));
            m_methodInfo = methodInfo;

            System.Reflection.ParameterInfo[] methodParameters = m_methodInfo.GetParameters();

            // Slot 0 is the closed-over helper instance, so event parameter i sits at slot i + 1.
            // For an EventHandler(object, EventArgs) the array is { DNCoreEventHelper, object,
            // EventArgs }.
            Type[] dynamicMethodParameters = new Type[methodParameters.Length + 1];

            dynamicMethodParameters[0] = typeof(DNCoreEventHelper);

            for (int i = 0; i < methodParameters.Length; ++i)
            {
                dynamicMethodParameters[i+1] = methodParameters[i].ParameterType;
            }
            // The dynamic method takes one extra leading parameter of type DNCoreEventHelper, so
            // the delegate created later can be closed over DNCoreEventHelper.Instance while its
            // remaining parameters match the event's Invoke signature one for one. Owning it by
            // the DNCoreEventHelper module lets the emitted body reach that type's members.
            System.Reflection.Emit.DynamicMethod dynamicFwdr = new System.Reflection.Emit.DynamicMethod(methodName, m_methodInfo.ReturnType, dynamicMethodParameters, typeof(DNCoreEventHelper).Module);
            Logger.Instance.DebugInfo("[RegisterEvent_ILGen] Created dynamic method: {0} {1} ({2})", dynamicFwdr.ReturnType, dynamicFwdr.Name, string.Join(", ", dynamicFwdr.GetParameters().Select(p => p.ParameterType.ToString())));

            System.Reflection.Emit.ILGenerator generator = dynamicFwdr.GetILGenerator();

            System.Reflection.Emit.LocalBuilder localObjectArray = generator.DeclareLocal(typeof(object[]));
            // The object[] has one element per event parameter and excludes the helper slot, so a
            // two-parameter event gets a two-element array.
            generator.Emit(System.Reflection.Emit.OpCodes.Ldc_I4, methodParameters.Length);
            generator.Emit(System.Reflection.Emit.OpCodes.Newarr, typeof(object));
            generator.Emit(System.Reflection.Emit.OpCodes.Stloc, localObjectArray);
            Logger.Instance.DebugInfo("[RegisterEvent_ILGen] Declared and initialized object[] for {0} parameters.", methodParameters.Length);

            for (int i = 0; i < methodParameters.Length; ++i)
            {
                var paramType = methodParameters[i].ParameterType;
                Logger.Instance.DebugInfo("[RegisterEvent_ILGen] Processing parameter index {0} of type {1}.", i, paramType);

                generator.Emit(System.Reflection.Emit.OpCodes.Ldloc, localObjectArray);
                generator.Emit(System.Reflection.Emit.OpCodes.Ldc_I4, i);

                bool isByRef = paramType.IsByRef;
                if (isByRef)
                {
                    paramType = paramType.GetElementType();
                    Logger.Instance.DebugInfo("[RegisterEvent_ILGen] Parameter at index {0} is passed by reference. Underlying type: {1}.", i, paramType);
                }

                // The argument index is shifted by one past the helper instance held in argument
                // 0.
                generator.Emit(System.Reflection.Emit.OpCodes.Ldarg, i + 1);

                if (isByRef)
                {
                    // A by-ref argument arrives as a managed pointer, so the value it points to is
                    // loaded before it is boxed or stored; storing the pointer itself in an
                    // object[] would not be valid IL.
                    generator.Emit(System.Reflection.Emit.OpCodes.Ldobj, paramType);
                }

                // Value types, including the element type of a by-ref value, are boxed because
                // Stelem_Ref only stores object references. Reference types go into the array as
                // they are.
                if (paramType.IsValueType)
                {
                    generator.Emit(System.Reflection.Emit.OpCodes.Box, paramType);
                }

                generator.Emit(System.Reflection.Emit.OpCodes.Stelem_Ref);
            }

            System.Reflection.MethodInfo getDNCoreEventHandlerMethodInfo = typeof(DNCoreEventHelper).GetProperty("Instance", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public).GetGetMethod();

            // This pushes the receiver for the Callvirt below. The stack order has to stay helper,
            // array, event ID, MethodInfo to match the parameters of EventCallbackHandler.
            generator.EmitCall(System.Reflection.Emit.OpCodes.Call, getDNCoreEventHandlerMethodInfo, null);
            Logger.Instance.DebugInfo("[RegisterEvent_ILGen] Loaded DNCoreEventHelper.Instance.");

            generator.Emit(System.Reflection.Emit.OpCodes.Ldloc, localObjectArray);
            Logger.Instance.DebugInfo("[RegisterEvent_ILGen] Loaded object[] parameter data.");

            // The event ID is baked into the method body as a string literal, so each registration
            // gets its own forwarder, and later changes to m_eventID do not reach delegates that
            // already exist.
            generator.Emit(System.Reflection.Emit.OpCodes.Ldstr, m_eventID);
            Logger.Instance.DebugInfo("[RegisterEvent_ILGen] Loaded eventID: {0}", m_eventID);

            // Ldtoken of the method and of its declaring type, followed by GetMethodFromHandle,
            // rebuilds the delegate's Invoke MethodInfo at call time without capturing a runtime
            // object in the IL; the type handle is what lets this work for generic delegate types.
            // The cast is there because GetMethodFromHandle returns MethodBase.
            generator.Emit(System.Reflection.Emit.OpCodes.Ldtoken, m_methodInfo);
            generator.Emit(System.Reflection.Emit.OpCodes.Ldtoken, m_methodInfo.DeclaringType);

            MethodInfo getMethodFromHandle = typeof(System.Reflection.MethodBase).GetMethod("GetMethodFromHandle", new Type[] { typeof(System.RuntimeMethodHandle), typeof(System.RuntimeTypeHandle) });

            
            generator.EmitCall(System.Reflection.Emit.OpCodes.Call, getMethodFromHandle, null);

            generator.Emit(System.Reflection.Emit.OpCodes.Castclass, typeof(System.Reflection.MethodInfo));

            // The lookup is made only after the IL above is emitted. A missing method therefore
            // throws here, and Execute turns that into a serialized error without the handler
            // being attached.
            System.Reflection.MethodInfo eventCallbackHandlerMethodInfo = typeof(DNCoreEventHelper).GetMethod("EventCallbackHandler", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
            if (eventCallbackHandlerMethodInfo == null)
            {
                throw new System.InvalidOperationException("[RegisterEvent_ILGen] DNCoreEventHelper.EventCallbackHandler method not found.");
            }
            Logger.Instance.DebugInfo("[RegisterEvent_ILGen] Retrieved DNCoreEventHelper.EventCallbackHandler method: {0}.", eventCallbackHandlerMethodInfo);

            generator.EmitCall(System.Reflection.Emit.OpCodes.Callvirt, eventCallbackHandlerMethodInfo, null);
            Logger.Instance.DebugInfo("[RegisterEvent_ILGen] Emitted call to EventCallbackHandler.");

            // After the callback returns, each by-ref argument is written back from its array
            // slot, so native code can set out and ref values by replacing elements of the array.
            // The value EventCallbackHandler returned stays under these stores on the evaluation
            // stack.
            for (int i = 0; i < methodParameters.Length; ++i)
            {
                var paramType = methodParameters[i].ParameterType;
                if (paramType.IsByRef)
                {
                    // Stobj needs the destination address below the value, so the address argument
                    // is pushed before the array element is read.
                    generator.Emit(OpCodes.Ldarg, i + 1);

                    generator.Emit(OpCodes.Ldloc, localObjectArray);
                    generator.Emit(OpCodes.Ldc_I4, i);
                    generator.Emit(OpCodes.Ldelem_Ref);

                    var underlyingType = paramType.GetElementType();
                    // The element is converted back to the declared type before Stobj. A value
                    // type is unboxed, and a reference type is cast unless it is object, where no
                    // cast is needed. A null element unboxed to a value type throws
                    // NullReferenceException inside the event raiser.
                    if (underlyingType.IsValueType)
                    {
                        generator.Emit(OpCodes.Unbox_Any, underlyingType);
                    }
                    else if (underlyingType != typeof(object))
                    {
                        generator.Emit(OpCodes.Castclass, underlyingType);
                    }

                    generator.Emit(OpCodes.Stobj, underlyingType);
                }
            }

            // EventCallbackHandler's result is popped for void delegates. Otherwise it is
            // converted to the delegate's return type, so a value type needs a boxed value of
            // exactly that type coming back from the callback.
            if (m_methodInfo.ReturnType == typeof(void))
            {
                generator.Emit(OpCodes.Pop);
                Logger.Instance.DebugInfo("[RegisterEvent_ILGen] Return type is void. Popped unused return value.");
            }
            else if (m_methodInfo.ReturnType.IsValueType)
            {
                generator.Emit(OpCodes.Unbox_Any, m_methodInfo.ReturnType);
                Logger.Instance.DebugInfo("[RegisterEvent_ILGen] Unboxed return value to value type: {0}.", m_methodInfo.ReturnType);
            }
            else if (m_methodInfo.ReturnType != typeof(object))
            {
                generator.Emit(OpCodes.Castclass, m_methodInfo.ReturnType);
                Logger.Instance.DebugInfo("[RegisterEvent_ILGen] Cast return value to type: {0}.", m_methodInfo.ReturnType);
            }

            generator.Emit(OpCodes.Ret);
            Logger.Instance.DebugInfo("[RegisterEvent_ILGen] Emitted Ret opcode for dynamic method.");

            // The delegate is closed over the helper singleton, which fills the extra first
            // parameter. Each call then looks just like the event's own delegate type to the event
            // source.
            System.Delegate retVal = dynamicFwdr.CreateDelegate(delegateType, DNCoreEventHelper.Instance);
            Logger.Instance.DebugInfo("[RegisterEvent_ILGen] Created delegate of type: {0}.", delegateType);

            return retVal;
        }

        /// <summary>
        /// Serializes binary data back from the managed to native bridge for this task for the outgoing return value.
        /// </summary>
        public override void SerializeData()
        {
            // No return value, so just allocate an int 32 representing the error code for the return
            m_dataBuffer.Alloc(sizeof(int));
            
            // Reset position pointer
            ISolvoMexBufferWriter writer = new SolvoMexBufferWriter(m_dataBuffer);

            // The error code written here is always 0. Failures are reported through
            // SerializeError, which Execute calls.
            writer.WriteInt32(0);
        }

        /// <summary>
        /// Constructor for RegisterEventTask
        /// </summary>
        /// <param name="session">IDNCoreSession interface to the session this task is executing under.</param>
        public RegisterEventTask(IDNCoreSession session) : base(session)
        {
        }
    }

    /// <summary>
    /// Unregister an event from its owner class and remove the related event handler
    /// </summary>
    public class UnregisterEventTask : DNCoreInteropExecutableTask
    {

        System.Reflection.EventInfo m_eventInfo;
        string m_eventID;
        object m_eventOwningClassInstance;

        /// <summary>
        /// Unregisters an event handler for a specified event and owner class instance.
        ///
        /// This should be called from the native bridge to deregister events that were
        /// previously registered. It removes the handler from the event and clears
        /// the associated delegate.
        /// </summary>
        /// <param name="eventInfo">EventInfo object that describes the event to detach</param>
        /// <param name="eventID">An event ID to make this particular event callback registration unique.</param>
        /// <param name="eventOwningClassInstance">Owning class instance to associate for static events, reference to an object in the class to associate for instance events</param>
        /// <returns>0 Successful event deregistration</returns>
        [return: MarshalAs(UnmanagedType.I4)]
        public static int UnregisterEvent([In][MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "BrideNor.DNCoreEntityMarshaler")] System.Reflection.EventInfo eventInfo, [In][MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "BrideNor.StringMarshaler")] string eventID, [In][MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "BrideNor.DNCoreEntityMarshaler")] object eventOwningClassInstance)
        {
            UnregisterEventTask taskObj = new UnregisterEventTask(InProcessDNCoreSession.GetInstance());

            taskObj.m_eventInfo = eventInfo;
            taskObj.m_eventID = eventID;
            taskObj.m_eventOwningClassInstance = eventOwningClassInstance;

            taskObj.Execute();

            return 0; // No error
        }

        /// <summary>
        /// Deserializes binary data from the managed to native bridge for this task.
        /// </summary>
        public override void DeserializeData()
        {
            ISolvoMexBufferReader reader = new SolvoMexBufferReader(m_dataBuffer);

            m_eventInfo = (System.Reflection.EventInfo)m_session.DecodeHandle(reader.ReadIntPtr());
            m_eventID = reader.ReadUTF8String();
            m_eventOwningClassInstance = m_session.DecodeHandle(reader.ReadIntPtr());

            m_dataBuffer.Close();
        }

        /// <summary>
        /// Executes the unregister event task.
        /// </summary>
        public override void Execute()
        {
            try
            {
                // Retrieve the delegate associated with the event ID
                System.Delegate callbackHandlerDelegate = m_session.GetDelegateForEventID(m_eventID);

                // Check if the delegate was found
                if (callbackHandlerDelegate != null)
                {
                    // Remove the event handler
                    m_eventInfo.RemoveEventHandler(m_eventOwningClassInstance, callbackHandlerDelegate);

                    // Clear the delegate association from the session
                    m_session.ClearDelegateForEventID(m_eventID);
                }
                else
                {
                    // Handle the case where the event ID does not match any stored delegate
                    throw new System.InvalidOperationException("Event handler not found for the given event ID.");
                }
            }
            catch (System.Exception e)
            {
                SerializeError(e, ExceptionToError.GetErrorFromException(e));
            }
        }

        /// <summary>
        /// Serializes binary data back from the managed to native bridge for this task for the outgoing return value.
        /// </summary>
        public override void SerializeData()
        {
            // No return value, so just allocate an int 32 representing the error code for the return
            m_dataBuffer.Alloc(sizeof(int));

            ISolvoMexBufferWriter writer = new SolvoMexBufferWriter(m_dataBuffer);

            writer.WriteInt32(0);
        }

        /// <summary>
        /// Constructor for UnregisterEventTask
        /// </summary>
        /// <param name="session">IDNCoreSession interface to the session this task is executing under.</param>
        public UnregisterEventTask(IDNCoreSession session) : base(session)
        {
        }
    }

    /// <summary>
    /// Executed internally to destroy the execution loop, which will allow a new execution loop to start on the next invocation
    /// </summary>
    public class DestroyNativeExecLoopTask : DNCoreInteropExecutableTask
    {
        /// <summary>
        /// Deserializes binary data from the managed to native bridge for this task.
        /// </summary>
        [return: MarshalAs(UnmanagedType.I4)]
        public override void DeserializeData()
        {
            m_dataBuffer.Close();
        }

        /// <summary>
        /// Schedules the completion of the native execution loop.
        /// </summary>
        public override void Execute()
        {
            try
            {
                // The scheduler is only asked to finish the loop. The loop ends later, not inside
                // this call.
                DNCoreInteropTaskScheduler.GetInstance().ScheduleTask(SolvoMexTaskHandler.TaskID.NativeExecLoopComplete, null);
            }
            catch (System.Exception e)
            {
                SerializeError(e, ExceptionToError.GetErrorFromException(e));
            }
        }

        /// <summary>
        /// Serializes binary data back from the managed to native bridge for this task for the outgoing return value.
        /// </summary>
        public override void SerializeData()
        {
            // No return value, so just allocate an int 32 representing the error code for the return
            m_dataBuffer.Alloc(sizeof(int));
        }

        /// <summary>
        /// Constructor for DestroyNativeExecLoopTask
        /// </summary>
        /// <param name="session">IDNCoreSession interface to the session this task is executing under.</param>
        public DestroyNativeExecLoopTask(IDNCoreSession session) : base(session)
        {
        }
    }

    /// <summary>
    /// Gets a method's descriptor as a MethodInformation object from the specified type, per the parameter types and flags
    /// that indicate whether an argument should be passed IN, IN_OPTIONAL, OUT, or OUT_OPTIONAL
    /// </summary>
    public class GetMethodTask : DNCoreInteropExecutableTask
    {
        System.Type                 m_type;
        string                      m_name;
        NIStdType[]                 m_paramTypes;
        int[]                       m_paramFlags;
        bool                        m_isStaticMethod;
        System.Reflection.MethodInfo   m_meth;


        /// <summary>
        /// Gets a MethodInformation object that can be used by the API for dynamic invocation of methods
        /// or methods with simple, complex and array parameters.
        /// </summary>
        /// <param name="type">[IN] A pointer to a previously retrieved TypeInformation object (passing a handle around as an IntPtr)</param>
        /// <param name="name">[IN] The name of the method to get from the specified type via the Type.GetMethod() API</param>
        /// <param name="paramTypes">[IN] An array of NIStdType objects that describe the params and parameter types for the method(s)</param>
        /// <param name="paramFlags">
        /// [IN] An array of paramater flags that match to the paramTypes array in order.  The flags have the following meaning:
        ///     See the class <see cref="BrideNor.ParameterFlags"/> for a description of the values here.
        /// </param>
        /// <param name="meth">[OUT] A reference to a MethodInformation object.</param>
        /// <returns>0 Success, nonzero Failure</returns>
        [return: MarshalAs(UnmanagedType.I4)]
        public static int GetMethod([In][MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "BrideNor.DNCoreEntityMarshaler")] System.Type type,
            [In][MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "BrideNor.StringMarshaler")] string name,
            [In][MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "BrideNor.SerializedArrayMarshaler`1[BrideNor.NIStdType]")] NIStdType[] paramTypes,
            [In][MarshalAs(UnmanagedType.I4)] int[] paramFlags,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "BrideNor.DNCoreEntityMarshaler")] out System.Reflection.MethodInfo meth)
        {
            GetMethodTask taskObj = new GetMethodTask(InProcessDNCoreSession.GetInstance());

            taskObj.m_type = type;
            taskObj.m_name = name;
            taskObj.m_paramTypes = paramTypes;
            taskObj.m_paramFlags = paramFlags;
            taskObj.Execute();

            meth = taskObj.m_meth;

            return 0; // No error
        }

        /// <summary>
        /// Deserializes binary data from the managed to native bridge for this task.
        /// </summary>
        public override void DeserializeData()
        {
            ISolvoMexBufferReader reader = new SolvoMexBufferReader(m_dataBuffer);

            m_type = (System.Type)m_session.DecodeHandle(reader.ReadIntPtr());
            m_name = reader.ReadUTF8String();

            // Get the number of arguments to the method
            uint numArgs = reader.ReadUInt32();

            m_paramTypes = new NIStdType[numArgs];
            m_paramFlags = new int[numArgs];

            TypeDeserializationVisitor visitor = new TypeDeserializationVisitor(reader, m_session);

            // For each argument, visit each one down, this will de-serialize the NIStdType objects
            // such that we can then convert them into a description of the .NET type they are intended
            // to represent.  This relies on the object model in NIStdType.cs that represents a data structure
            // that both the native and managed runtimes use to represent the C or FP type and their sub-macros
            for (uint i = 0; i < numArgs; ++i)
            {
                // Each argument is read as an Int16 type ID and then its type payload, followed by
                // an Int32 flag word. The count read above sets the length of both arrays, and a
                // count of zero looks up the parameterless overload.
                m_paramTypes[i] = DNCoreInteropType.NIStdTypeFromID((NIStdType.ID)reader.ReadInt16());
                m_paramTypes[i].AcceptVisitor(visitor);

                // Read out the flags for the parameter
                m_paramFlags[i] = reader.ReadInt32();
            }

            m_dataBuffer.Close();
        }

        /// <summary>
        /// Executes the get method task.
        /// </summary>
        public override void Execute()
        {
            // NOTE: System.Reflection has no way to distinguish literal references (IN,OUT,INOPTIONAL,OUTOPTIONAL)
            // in order to retrieve the right overload for a method, so we have to instead map SOME of those to ref parameters.
            // This unifies the overload with the correct method type that we intend to invoke.
            try
            {
                // A parameter flagged kParamOut but not kParamArraySameSized is looked up as a by-ref type, so
                // it matches an overload declared with ref or out. All other flag combinations match by
                // value. The type used is the runtime type of the NIStdType object.
                Func<NIStdType, int, System.Type> typeMetricFunc = (NIStdType t, int i) => (m_paramFlags[i] & ParameterFlags.kParamOut) == ParameterFlags.kParamOut && (m_paramFlags[i] & ParameterFlags.kParamArraySameSized) != ParameterFlags.kParamArraySameSized
                ? t.GetType().MakeByRefType()
                : t.GetType();

                System.Type[] paramTypes = m_paramTypes.Select(typeMetricFunc).ToArray();

                // GetMethod with an explicit type array matches only public methods whose
                // parameter types fit exactly, and it returns null when nothing fits. It throws
                // AmbiguousMatchException if more than one overload fits.
                m_meth = m_type.GetMethod(m_name, paramTypes);

                // Check the interface hierarchy if necessary.
                // Couldn't figure out why .GetMethod doesn't find methods in the interface type, but this handles that
                if (m_meth == null && m_type.IsInterface == true)
                {
                    // Only interfaces that this interface inherits are searched, and the first one
                    // with a match wins. The order comes from GetInterfaces and is not defined.
                    m_meth = FindMethodInInterfaceHierarchy(m_type, m_name, paramTypes);
                }
                // Have static methods off of the type
                m_isStaticMethod = (m_meth != null && m_meth.IsStatic == true) ? true : false;
            }
            catch (System.Exception e)
            {
                m_meth = null;
                SerializeError(e, ExceptionToError.GetErrorFromException(e));
            }
           
        }

        private MethodInfo FindMethodInInterfaceHierarchy(System.Type interfaceType, string methodName, System.Type[] paramTypes)
        {
            foreach (var parentInterface in interfaceType.GetInterfaces())
            {
                var method = parentInterface.GetMethod(methodName, paramTypes);
                if (method != null)
                {
                    return method;
                }
            }

            return null; // Not found
        }

        /// <summary>
        /// Serializes binary data back from the managed to native bridge for this task for the outgoing return value.
        /// </summary>
        public override void SerializeData()
        {
            // The reply is the method handle followed by one byte that is 1 for a static method
            // and 0 otherwise.
            m_dataBuffer.Alloc((uint)Marshal.SizeOf(typeof(IntPtr)) + sizeof(byte));

            // Reset position pointer
            ISolvoMexBufferWriter writer = new SolvoMexBufferWriter(m_dataBuffer);

            writer.WriteIntPtr(m_session.GetHandle(m_meth));
            writer.WriteByte((m_isStaticMethod == true) ? System.Convert.ToByte(1) : System.Convert.ToByte(0));
        }

        /// <summary>
        /// Constructor for GetMethodTask
        /// </summary>
        /// <param name="session">IDNCoreSession interface to the session this task is executing under.</param>
        public GetMethodTask(IDNCoreSession session) : base(session)
        {
        }
    }

    /// <summary>
    /// Gets a property's descriptor as a MemberInfo (upcast) object from the specified type.
    /// </summary>
    public class GetPropertyTask : DNCoreInteropExecutableTask
    {
        System.Type                 m_type;
        string                      m_name;
        System.Reflection.MemberInfo   m_prop;
        bool                        m_isStaticProperty;

        /// <summary>
        /// Gets a MemberInfo object that represents a property or field
        /// </summary>
        /// <param name="type">[IN] A pointer to a previously retrieved TypeInformation object (passing a handle around as an IntPtr)</param>
        /// <param name="name">[IN] The name of the property or field to get from the specified type</param>
        /// <param name="prop">[OUT] A reference to a MemberInfo object</param>
        /// <returns>0 Success, nonzero Failure</returns>
        [return: MarshalAs(UnmanagedType.I4)]
        public static int GetProperty([In][MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "BrideNor.DNCoreEntityMarshaler")] System.Type type,
            [In][MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "BrideNor.StringMarshaler")] string name,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "BrideNor.DNCoreEntityMarshaler")] out System.Reflection.MemberInfo prop)
        {
            GetPropertyTask taskObj = new GetPropertyTask(InProcessDNCoreSession.GetInstance());

            taskObj.m_type = type;
            taskObj.m_name = name;
            taskObj.Execute();

            prop = taskObj.m_prop;

            return 0; // No error
        }

        /// <summary>
        /// Deserializes binary data from the managed to native bridge for this task.
        /// </summary>
        public override void DeserializeData()
        {
            ISolvoMexBufferReader reader = new SolvoMexBufferReader(m_dataBuffer);

            m_type = (System.Type)m_session.DecodeHandle(reader.ReadIntPtr());
            m_name = reader.ReadUTF8String();

            m_dataBuffer.Close();
        }

        /// <summary>
        /// Executes the get property task.
        /// </summary>
        public override void Execute()
        {
            try
            {
                // Properties are tried before fields, so a field sharing a name with a property is
                // never returned. GetProperty and GetField without flags find public members only.
                m_prop = m_type.GetProperty(m_name);

                if (m_prop != null)
                {
                    // Check the get method for a static getter
                    m_isStaticProperty = (m_prop as System.Reflection.PropertyInfo)?.GetGetMethod()?.IsStatic ?? false;
                }
                else
                {
                    m_prop = m_type.GetField(m_name);

                    // Check for a static property or field (literal)
                    m_isStaticProperty = (m_prop as System.Reflection.FieldInfo)?.IsStatic ?? false;
                }

                // Check the interface hierarchy if necessary.  Couldn't figure out why .GetProperty
                // doesn't find properties in the interface type, but this handles that
                if (m_prop == null && m_type.IsInterface == true)
                {
                    // This runs only when neither a property nor a field was found on the
                    // interface itself. It overwrites the static flag, and that flag stays false
                    // when nothing is found.
                    m_prop = FindPropertyInInterfaceHierarchy(m_type, m_name, out m_isStaticProperty);
                }
            }
            catch (System.Exception e)
            {
                m_prop = null;
                SerializeError(e, ExceptionToError.GetErrorFromException(e));
            }
        }

        private System.Reflection.MemberInfo FindPropertyInInterfaceHierarchy(System.Type interfaceType, string propertyName, out bool isStatic)
        {
            isStatic = false;

            // Search the inherited interfaces
            foreach (var parentInterface in interfaceType.GetInterfaces())
            {
                // In each inherited interface a property is tried before a field. The first
                // interface with either one wins.
                System.Reflection.MemberInfo member = parentInterface.GetProperty(propertyName);
                if (member != null)
                {
                    isStatic = (member as System.Reflection.PropertyInfo)?.GetGetMethod()?.IsStatic ?? false;
                    return member;
                }

                member = parentInterface.GetField(propertyName);
                if (member != null)
                {
                    isStatic = (member as System.Reflection.FieldInfo)?.IsStatic ?? false;
                    return member;
                }
            }

            return null; // Not found
        }

        /// <summary>
        /// Serializes binary data back from the managed to native bridge for this task for the outgoing return value.
        /// </summary>
        public override void SerializeData()
        {
            m_dataBuffer.Alloc((uint)Marshal.SizeOf(typeof(IntPtr)) + sizeof(byte));
            
            // Reset position pointer
            ISolvoMexBufferWriter writer = new SolvoMexBufferWriter(m_dataBuffer);

            // The reply is the member handle followed by one byte that is 1 for static and 0
            // otherwise. A member that was not found is serialized from null.
            writer.WriteIntPtr(m_session.GetHandle(m_prop));
            writer.WriteByte((m_isStaticProperty == true) ? System.Convert.ToByte(1) : System.Convert.ToByte(0));
        }

        /// <summary>
        /// Constructor for GetPropertyTask
        /// </summary>
        /// <param name="session">IDNCoreSession interface to the session this task is executing under.</param>
        public GetPropertyTask(IDNCoreSession session) : base(session)
        {
        }
    }

    /// <summary>
    /// Checks whether a type inherits from (is assignable to) a parent type
    /// </summary>
    public class DoesInheritFromTask : DNCoreInteropExecutableTask
    {
        System.Type     m_type;
        System.Type     m_parentType;
        bool            m_doesInherit;

        /// <summary>
        /// Deserializes binary data from the native buffer argument for this task into its managed parameters
        /// </summary>
        public override void DeserializeData()
        {
            ISolvoMexBufferReader reader = new SolvoMexBufferReader(m_dataBuffer);

            // The buffer is not closed here, unlike the other tasks' DeserializeData.
            m_type = (System.Type)m_session.DecodeHandle(reader.ReadIntPtr());
            m_parentType = (System.Type)m_session.DecodeHandle(reader.ReadIntPtr());
        }

        /// <summary>
        /// Executes the does inherit from check
        /// </summary>
        public override void Execute()
        {
            // The check is assignability, so it also holds for implemented interfaces, for the
            // same type, and for variance.
            m_doesInherit = m_parentType.IsAssignableFrom(m_type);
        }

        /// <summary>
        /// Serializes binary data back the outbound return value
        /// </summary>
        public override void SerializeData()
        {
            m_dataBuffer.Alloc((uint)Marshal.SizeOf(typeof(byte)));
            ISolvoMexBufferWriter writer = new SolvoMexBufferWriter(m_dataBuffer);

            writer.WriteByte((m_doesInherit == true) ? System.Convert.ToByte(1) : System.Convert.ToByte(0));
        }

        /// <summary>
        /// Constructor for DoesInheritFromTask
        /// </summary>
        /// <param name="session">IDNCoreSession interface to the session this task is executing under.</param>
        public DoesInheritFromTask(IDNCoreSession session) : base(session)
        {
        }
    }

    /// <summary>
    /// Gets the result of checking a type against an instance for the Type.IsInstanceOfType() method
    /// </summary>
    public class IsInstanceOfTypeTask : DNCoreInteropExecutableTask
    {
        object      m_obj;
        System.Type m_targetType;
        bool m_isInstanceOf;

        /// <summary>
        /// Deserializes binary data from the native buffer argument for this task into its managed parameters
        /// </summary>
        public override void DeserializeData()
        {
            ISolvoMexBufferReader reader = new SolvoMexBufferReader(m_dataBuffer);

            m_obj = m_session.DecodeHandle(reader.ReadIntPtr());
            m_targetType = (System.Type)m_session.DecodeHandle(reader.ReadIntPtr());
        }

        /// <summary>
        /// Executes the is instance of type method
        /// </summary>
        public override void Execute()
        {
            // This returns false when the decoded object is null.
            m_isInstanceOf = m_targetType.IsInstanceOfType(m_obj);
        }

        /// <summary>
        /// Serializes binary data back the outbound return value
        /// </summary>
        public override void SerializeData()
        {
            m_dataBuffer.Alloc((uint)Marshal.SizeOf(typeof(byte)));
            ISolvoMexBufferWriter writer = new SolvoMexBufferWriter(m_dataBuffer);

            writer.WriteByte((m_isInstanceOf == true) ? System.Convert.ToByte(1) : System.Convert.ToByte(0));
        }

        /// <summary>
        /// Constructor for IsInstanceOfTypeTask
        /// </summary>
        /// <param name="session">IDNCoreSession interface to the session this task is executing under.</param>
        public IsInstanceOfTypeTask(IDNCoreSession session) : base(session)
        {
        }
    }

    /// <summary>
    /// Invokes a constructor based on the input constructor parameters
    /// If the constructor is for a type that is an implicit default constructor and provides no arguments to invoke
    /// the constructor, this method will detect this and instead use Activator.CreateInstance to oblige
    /// Also, as a special case managed only goody, users can return a type for a primitive numeric type (default value types)
    /// and we'll return that to a native consumer as well, allowing us to do things like return pointers as IntPtr, etc.
    /// </summary>
    public class InvokeConstructorTask : DNCoreInteropExecutableTask
    {
        System.Reflection.ConstructorInfo m_ctor;
        object[]        m_args;
        NIStdType[]     m_argsT;
        object          m_instance;

        /// <summary>
        /// Invokes a constructor based on the input constructor parameters
        /// If the constructor is for a type that is an implicit default constructor and provides no arguments to invoke
        /// the constructor, this method will detect this and instead use Activator.CreateInstance to oblige
        /// Also, as a special case managed only goody, users can return a type for a primitive numeric type (default value types)
        /// and we'll return that to a native consumer as well, allowing us to do things like return pointers as IntPtr, etc.
        /// </summary>
        /// <param name="ctor">[IN] A pointer to a previously retrieved ConstructorInfo object (passing a handle around as an IntPtr)</param>
        /// <param name="args">[IN] An array of objects containing the associated constructor parameters for the constructor</param>
        /// <param name="instance">[OUT] A reference to a newly constructed and initialized instance of the type represented by the ConstructorManaged object.</param>
        /// <returns>0 Success, nonzero Failure</returns>
        [return: MarshalAs(UnmanagedType.I4)]
        public static int InvokeConstructor([In][MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "BrideNor.DNCoreEntityMarshaler")] System.Reflection.ConstructorInfo ctor,
            [In][MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "BrideNor.SerializedArrayMarshaler`1[[System.Object, System.Runtime, Version=8.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a]]")] object[] args,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "BrideNor.DNCoreEntityMarshaler")] out object instance)
        {
            InvokeConstructorTask taskObj = new InvokeConstructorTask(InProcessDNCoreSession.GetInstance());

            taskObj.m_ctor = ctor;
            taskObj.m_args = args;
            taskObj.Execute();

            instance = taskObj.m_instance;

            return 0; // No error
        }

        /// <summary>
        /// Deserializes binary data from the native buffer argument for this task into its managed parameters
        /// </summary>
        public override void DeserializeData()
        {
            ISolvoMexBufferReader reader = new SolvoMexBufferReader(m_dataBuffer);

            m_ctor = (System.Reflection.ConstructorInfo)m_session.DecodeHandle(reader.ReadIntPtr());

            System.Reflection.ParameterInfo[] parameters = m_ctor.GetParameters();

            // Marshal the array of arguments to pass to the constructor, making sure the layout we read is compatible with what we wrote
            //
            // buffer contains:
            //     -> # of args to read (int) ->
            //          -> arg index (int) -> arg type (NIStdType) [consists of arg type LCD by # of native FP submacros and their native types] -> arg value (desc'd by arg type)
            DNCoreUtils.DeserializeMethodParams(reader, parameters, m_session, out m_args, out m_argsT);

            m_dataBuffer.Close();
        }

        /// <summary>
        /// Executes the invoke constructor task.
        /// </summary>
        public override void Execute()
        {
            try
            {
                // The default value-type constructor stands in for a parameterless value-type
                // constructor that reflection does not expose, so the instance is made with
                // Activator and any arguments are ignored.
                DefaultValueTypeConstructorInfo dvtCtorInfo = m_ctor as DefaultValueTypeConstructorInfo;
                if (dvtCtorInfo != null)
                {
                    m_instance = Activator.CreateInstance(dvtCtorInfo.DeclaringType);
                }
                else
                {
                    // When a constructor throws, the exception comes wrapped in
                    // TargetInvocationException. The instance is set to null so the handle written
                    // back is null.
                    m_instance = m_ctor.Invoke(m_args);
                }
            }
            catch (System.Exception e)
            {
                m_instance = null;
                SerializeError(e, ExceptionToError.GetErrorFromException(e));
            }
            
        }

        /// <summary>
        /// Serializes binary data back the outbound return value
        /// </summary>
        public override void SerializeData()
        {
            TypeSerializationSizeVisitor typeSizeVisitor = new TypeSerializationSizeVisitor(m_session);
            SerializationSizeVisitor sizeVisitor;
            // The base size covers the instance handle and the Int32 count of returned arguments.
            uint bufferSize = (uint)Marshal.SizeOf(typeof(IntPtr)) + (uint)Marshal.SizeOf(typeof(int));

            // Collect the indexes of the byref and array arguments, which are the only ones that need to be
            // written back to native memory
            List<int> indexes = m_ctor.GetParameters()
                .Select((param, index) => new { Param = param, Index = index })
                .Where(item => item.Param.ParameterType.IsByRef || item.Param.ParameterType.IsArray)
                .Select(item => item.Index)
                .ToList();

            // Calculate the size of the buffer we'll need to marshal the output data
            for (int i = 0; i < indexes.Count; ++i)
            {
                // A new size visitor is made per argument so sizes do not pile up across
                // arguments.
                typeSizeVisitor = new TypeSerializationSizeVisitor(m_session);
                int index = indexes[i];
                m_argsT[index].AcceptVisitor(typeSizeVisitor);
                sizeVisitor = new SerializationSizeVisitor(m_args[index], m_session);
                m_argsT[index].AcceptVisitor(sizeVisitor);

                // Each returned argument adds its Int32 index, its type description and its value.
                // The same visitors and order are used when writing below, so the size and the
                // bytes written stay in step.
                bufferSize += (uint)Marshal.SizeOf(typeof(int)) + typeSizeVisitor.GetSize() + sizeVisitor.GetSize();
            }

            m_dataBuffer.Alloc(bufferSize);

            // Reset position pointer
            ISolvoMexBufferWriter writer = new SolvoMexBufferWriter(m_dataBuffer);
            TypeSerializationVisitor typeVisitor = new TypeSerializationVisitor(writer, m_session);
            SerializationVisitor visitor;

            // An ephemeral handle is used for the new instance, whereas the lookup tasks return
            // handles from GetHandle.
            writer.WriteIntPtr(m_session.GetEphemeralHandle(m_instance));

            // Write the number of objects to expect back
            writer.WriteInt32(indexes.Count);
            for (int i = 0; i < indexes.Count; ++i)
            {
                int index = indexes[i];
                visitor = new SerializationVisitor(m_args[index], writer, m_session);

                // Serialize the index
                writer.WriteInt32(index);

                // The type description is written before the value so the native reader can decode
                // the value that follows. The same shared type visitor writes every type.
                m_argsT[index].AcceptVisitor(typeVisitor);
                m_argsT[index].AcceptVisitor(visitor);
            }

            return;
        }

        /// <summary>
        /// Constructor for InvokeConstructorTask
        /// </summary>
        /// <param name="session">IDNCoreSession interface to the session this task is executing under.</param>
        public InvokeConstructorTask(IDNCoreSession session) : base(session)
        {
        }
    }
}
