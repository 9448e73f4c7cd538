/*
 * Runs the host side of a task exchange over a shared buffer. ExecLoop blocks on the task-created
 * event, reads a 16-bit task ID from the buffer, and GetTask turns that ID into a task object
 * bound to the session. ExecuteTask first frees the handle of the previously completed task. It
 * then has the task read its metadata and data, execute, and write results back, and finally pins
 * the task with a GCHandle whose pointer it stores in the buffer for the next round. A null task
 * ends the loop, and the finished event is signaled after every round.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace BrideNor
{
    //------------------------------------------------------------
    /// @brief This type is the epicenter of all tasking serialization.
    /// 
    /// Allows serialization of various task metadata types to and from 
    /// the host's internal buffer. Additionally hands out tasks for the
    /// the log RTHost to execute.
    /// 
    /// Example: Allows reading the refnum of an PriviDor Task on the log RTHost.
    /// 
    /// @see SolvoMexTaskExecutor.GetNextTask
    /// @see SolvoMexTaskExecutor.SerializeCompletedTaskRefnum
    /// @see SolvoMexTaskExecutor.DeserializeCompletedTaskRefnum
    //-----------------------------------------------------------
    public class DNCoreInteropTaskExecutor : SolvoMexTaskExecutor
    {
        /// @brief all task IDs must be hard coded so the log and inf RTHosts
        /// agree on what is being executed.

        public enum TaskID : int
        {
            /// <summary>
            /// Only kInvalid has an explicit value, and every later member takes the previous value
            /// plus one, so kSetAssemblyLoaderSearchPaths is 1, kLoadAssm is 2 and kGetTypeInfo is
            /// 41. Inserting or reordering a member shifts every member after it. GetNextTask turns
            /// the number read from the buffer into this enum by a plain cast, so both sides must
            /// use the same order.
            /// </summary>
            kInvalid = 0,

            // assemblies
            kSetAssemblyLoaderSearchPaths,
            kLoadAssm,
            kIsDotNetAssm,
            kGetExportedTypes,
            kGetCtors,
            kGetMeths,
            kGetProps,
            kReflectAssm,

            // types
            kReflectType,
            kReflectCtor,
            kReflectMeth,
            kReflectProp,
            kReflectEvent,
            kGetType,
            kGetCtor,
            kGetMeth,
            kGetProp,
            kDoesInheritFrom,
            kIsInstanceOfType,

            kMarshalinString,
            kMarshaloutString,
            kMarshalinArray,
            kMarshaloutArray,

            kInvokeCtor,
            kInvokeMeth,
            kInvokePropGet,
            kInvokePropSet,
            kEnumerateAssemblies,
            kReleaseInstance,

            // exec host config API
            kGetReferencedAssemblies,
            kGetRuntimeVersion,
            kGetRuntimePath,

            kGetEvents,
            kRegisterEvent,
            kUnregisterEvent,
            kGetEvent,

            kCreateBoxedValue,
            kResolveBoxedValue,

            kDestroyNativeExecLoop,
            kDestroyHost,

            kGetTypeInfo
        }

        /// <summary>
        /// Shared by every task object GetTask creates; each task receives it in its constructor.
        /// </summary>
        OutOfProcessDNCoreSession m_session;
        /// <summary>
        /// Controls ExecLoop's do-while loop; the constructor sets it to true and it is cleared
        /// only when GetTask returns null.
        /// </summary>
        private bool m_doExec; 

		// method for acquiring the managed refnum of the last completed task
		public override IntPtr DeserializeCompletedTaskRefnum()
        {
            // A fresh reader starts at the beginning of the buffer, so this and every other
            // Deserialize method can be called in any order. The completed-task refnum is the
            // pointer-sized field right after a leading 64-bit field.
            var reader = new SolvoMexBufferReader(m_taskBuffer);
            reader.Skip64();

            return reader.ReadIntPtr();
        }

        /// <summary>
        /// The task ID follows the 64-bit field and the refnum pointer and is read as 16 bits, then
        /// cast to the handler's TaskID type. GetNextTask casts it again, by numeric value, to this
        /// class's TaskID.
        /// </summary>
        public override SolvoMexTaskHandler.TaskID DeserializeTaskID()
        {
            var reader = new SolvoMexBufferReader(m_taskBuffer);
            reader.Skip64();
            reader.SkipPtr();

            return (SolvoMexTaskHandler.TaskID)reader.ReadInt16();
        }

        /// <summary>
        /// Field order read here and in the next three methods: 64-bit field, refnum pointer,
        /// 16-bit task ID, 32-bit error buffer size, UTF-8 error buffer name, 32-bit data buffer
        /// size, UTF-8 data buffer name. Each method skips every field before its own.
        /// </summary>
        public override UInt32 DeserializeErrorBufferSize()
        {
            var reader = new SolvoMexBufferReader(m_taskBuffer);
            reader.Skip64();
            reader.SkipPtr();
            reader.Skip16();

            return (UInt32)reader.ReadInt32();
        }
        
        public override string DeserializeErrorBufferName()
        {
            var reader = new SolvoMexBufferReader(m_taskBuffer);
            reader.Skip64();
            reader.SkipPtr();
            reader.Skip16();
            reader.Skip32();

            return reader.ReadUTF8String();
        }

        public override UInt32 DeserializeDataBufferSize()
        {
            var reader = new SolvoMexBufferReader(m_taskBuffer);
            reader.Skip64();
            reader.SkipPtr();
            reader.Skip16();
            reader.Skip32();
            // The error buffer name has a variable length, so the data buffer size has no fixed
            // position and the whole string must be skipped to reach it.
            reader.SkipString();
            
            return (UInt32)reader.ReadInt32();
        }

        public override string DeserializeDataBufferName()
        {
            var reader = new SolvoMexBufferReader(m_taskBuffer);
            reader.Skip64();
            reader.SkipPtr();
            reader.Skip16();
            reader.Skip32();
            reader.SkipString();
            reader.Skip32();

            return reader.ReadUTF8String();
        }

        /// <summary>
        /// Writes the handle into the same pointer slot that DeserializeCompletedTaskRefnum reads,
        /// so the next ExecuteTask call finds and frees it. IntPtr.Zero in this slot marks that no
        /// task is held.
        /// </summary>
        public override void SerializeCompletedTaskRefnum(IntPtr taskRefnum)
        {
            var writer = new SolvoMexBufferWriter(m_taskBuffer);
            writer.Skip64();

            writer.WriteIntPtr(taskRefnum);
        }

        /// <summary>
        /// Writes the size as a 32-bit value directly after the 64-bit field and the refnum
        /// pointer; the cast to int keeps the bit pattern, so sizes above Int32.MaxValue are stored
        /// as the same bits.
        /// </summary>
        public override void SerializeDataBufferSize(UInt32 size)
        {
            var writer = new SolvoMexBufferWriter(m_taskBuffer);
            writer.Skip64();
            writer.SkipPtr();

            writer.WriteInt32((int)size);
        }

        /// <summary>
        /// The name is written as UTF-8 after the 64-bit field, the refnum pointer and one 32-bit
        /// field.
        /// </summary>
        public override void SerializeDataBufferName(String name)
        {
            var writer = new SolvoMexBufferWriter(m_taskBuffer);
            writer.Skip64();
            writer.SkipPtr();
            writer.Skip32();

            writer.WriteUTF8String(name);
        }

        ///
        /// Log work.
        ///
        public override IExecutableTask GetNextTask()
        {
            // The cast between the two TaskID enums goes by number alone, so a value outside this
            // enum reaches the default case in GetTask.
            TaskID taskID = (TaskID)DeserializeTaskID();
            return GetTask(taskID);
        }

        /// <summary>
        /// Builds a new, not yet executed task object for an ID, bound to m_session. A null result
        /// is the stop signal for ExecLoop.
        /// </summary>
        public IExecutableTask GetTask(TaskID taskID)
        {
            switch (taskID)
            {
                case TaskID.kSetAssemblyLoaderSearchPaths:
                    return new SetAssemblyLoaderSearchPathsTask(m_session);
                    
                case TaskID.kLoadAssm:
                    return new LoadAssemblyTask(m_session);
                    
                case TaskID.kIsDotNetAssm:
                    return new IsDotNetCoreAssemblyTask(m_session);
                    
                case TaskID.kGetExportedTypes:
                case TaskID.kGetCtors:
                case TaskID.kGetMeths:
                case TaskID.kGetProps:
                case TaskID.kGetEvents:
                    // These five IDs all produce the same task class, constructed the same way.
                    return new GetMemberHandlesTask(m_session);
                    
                case TaskID.kReflectAssm:
                    return new ReflectAssemblyTask(m_session);
                    
                case TaskID.kReflectType:
                    return new ReflectTypeTask(m_session);
                    
                case TaskID.kReflectCtor:
                    return new ReflectConstructorTask(m_session);
                    
                case TaskID.kReflectMeth:
                    return new ReflectMethodTask(m_session);
                    
                case TaskID.kReflectProp:
                    return new ReflectPropertyTask(m_session);
                    
                case TaskID.kReflectEvent:
                    return new ReflectEventTask(m_session);

                case TaskID.kGetType:
                    return new GetTypeTask(m_session);
                    
                case TaskID.kGetCtor:
                    return new GetConstructorTask(m_session);

                case TaskID.kGetMeth:
                    return new GetMethodTask(m_session);
                    
                case TaskID.kGetProp:
                    return new GetPropertyTask(m_session);
                    
                case TaskID.kDoesInheritFrom:
                    return new DoesInheritFromTask(m_session);
                    
                case TaskID.kIsInstanceOfType:
                    return new IsInstanceOfTypeTask(m_session);

                case TaskID.kInvokeCtor:
                    return new InvokeConstructorTask(m_session);
                    
                case TaskID.kInvokeMeth:
                    return new InvokeMethodTask(m_session);
                    
                case TaskID.kInvokePropGet:
                    return new InvokePropertyGetterTask(m_session);
                    
                case TaskID.kInvokePropSet:
                    return new InvokePropertySetterTask(m_session);

                case TaskID.kEnumerateAssemblies:
                    return new EnumerateAssembliesTask(m_session);
                    
                case TaskID.kGetReferencedAssemblies:
                    return new GetReferencedAssembliesTask(m_session);
                    
                case TaskID.kReleaseInstance:
                    return new ReleaseInstanceTask(m_session);

                case TaskID.kGetRuntimeVersion:
                    return new GetRuntimeVersionTask(m_session);
                    
                case TaskID.kGetRuntimePath:
                    return new GetRuntimePathTask(m_session);
                    
                case TaskID.kGetEvent:
                    return new GetEventTask(m_session);
                    
                case TaskID.kRegisterEvent:
                    return new RegisterEventTask(m_session);
                    
                case TaskID.kUnregisterEvent:
                    return new UnregisterEventTask(m_session);
                    
                case TaskID.kDestroyNativeExecLoop:
                    return new DestroyNativeExecLoopTask(m_session);

                // killing the host doesn't create a task for client; let the host do it
                // otherwise, you stop serving the current task, and kill the exec loop
                // so the client hangs around while the inf host barrels through the (currently) cleaned task
                // which it can't find  in its buffer, resulting in deadlock
                case TaskID.kDestroyHost:
              		return null;

                case TaskID.kCreateBoxedValue:
                    return new CreateBoxedValueTask(m_session);
                    
                case TaskID.kResolveBoxedValue:
                    return new ResolveBoxedValueTask(m_session);

                case TaskID.kGetTypeInfo:
                    return new GetTypeInformationTask(m_session);

                // Any ID not listed above, including numbers outside the enum, also returns null
                // here and so ends the exec loop.
                default: // kInvalid
                    return null;
            }
        }

        /// <summary>
        /// Runs one task in a fixed order: free the previous task's handle, read metadata, read
        /// data, execute, write data only if no error occurred, write metadata, then record a new
        /// handle for this task. An exception from any step is written into the buffer through the
        /// task's SerializeError, with an error code picked by exception type. It is not rethrown,
        /// so ExecLoop keeps serving.
        /// </summary>
        public override void ExecuteTask(IExecutableTask interopTask)
        {
            try
            {
                // Releasing the task instance is the first thing we want to do since we are now servicing the next.
                IntPtr pPrevTaskInstance = DeserializeCompletedTaskRefnum();
                // Zero means no task is held, as on the first call or after a failed one.
                if (pPrevTaskInstance != IntPtr.Zero)
                {
                    ReleaseTaskInstance(pPrevTaskInstance);
                    // Cleared so a task that throws before its own handle is written does not
                    // leave the freed one for the next call to free again.
                    SerializeCompletedTaskRefnum(IntPtr.Zero);
                }

#region PrePro
                // The task receives this executor, which holds the shared buffer and the
                // Deserialize methods above.
                interopTask.DeserializeMetadata(this);

#endregion // PrePro

#region Perform
                interopTask.DeserializeData();
                interopTask.Execute();
#endregion // Perform

#region PostPro
                // We only need to serialize data if we had no problems during execution.
                if (!interopTask.m_errorOccurred)
                {
                    interopTask.SerializeData();
                }
                // Metadata is written whether or not an error occurred, unlike the data.
                interopTask.SerializeMetadata(this);

                // The handle is allocated only after every earlier step has succeeded; if one
                // throws, the refnum slot keeps the zero written above and the next call frees
                // nothing. Trace: the first call reads 0 and skips the release; on success, handle
                // H is written; the next call frees H and writes 0 before running its own task.
                SerializeCompletedTaskRefnum(ReserveTaskInstance(interopTask));
#endregion // PostPro
            }
            catch (AccessViolationException exception)
            {
                interopTask.SerializeError(exception, PriviDorInternalError.kAccessViolationError);
            }
            catch (InvalidOperationException exception)
            {
                // This clause also catches subclasses of InvalidOperationException, such as
                // ObjectDisposedException. It must stay before the general Exception clause, which
                // catches everything else.
                interopTask.SerializeError(exception, PriviDorInternalError.kInvalidOperationError);
            }
            catch (Exception exception)
            {
                interopTask.SerializeError(exception, PriviDorInternalError.kUnknownError);
            }
        }

        /// <summary>
        /// Serves tasks until a null task arrives. The body runs at least once, waits with no
        /// timeout for the task-created event, and executes each task on the calling thread.
        /// </summary>
        public override void ExecLoop()
        {
            do
            {
                m_taskCreatedEvent.Wait(NIEventWaitHandle.INFINITE_TIMEOUT);
                IExecutableTask task = GetNextTask();

                if (task != null)
                {
                    Logger.Instance.DebugInfo("Executing task : " + task.GetType());
                    ExecuteTask(task);
                }
                else
                {
                    // Ending the loop also stops the alive reporter, which exists only when the
                    // constructor received reporter arguments.
                    m_doExec = false;
                    if (m_aliveReporter != null)
                    {
                        m_aliveReporter.StopReporting();
                    }
                    Logger.Instance.DebugInfo("Exiting execloop");
                }

                // Signal that we're done executing the task so that the managed side can retrieve the buffer.
                m_taskFinishedEvent.Set();

            } while (m_doExec);
        }

        /// <summary>
        /// Turns a pointer made by ReserveTaskInstance back into its task and frees the handle,
        /// after which the runtime may collect the task. Each pointer must be released exactly
        /// once; ExecuteTask ignores the returned task.
        /// </summary>
        public ISolvoMexTask ReleaseTaskInstance(IntPtr handle)
        {
            GCHandle gcHandle = GCHandle.FromIntPtr(handle);
            ISolvoMexTask task = (ISolvoMexTask)gcHandle.Target;
            gcHandle.Free();
            return task;
        }

        /// <summary>
        /// The alive reporter is created and started here only when reporter arguments are given;
        /// with an empty list none is created, and ExecLoop's null check skips stopping it.
        /// </summary>
        public DNCoreInteropTaskExecutor(OutOfProcessDNCoreSession session, SolvoMexBuffer taskBuffer, NIEventWaitHandle taskCreatedEvent,
            NIEventWaitHandle taskFinishedEvent, List<String> brideNorAliveReporterArgs)
        {
            m_session = session;
            m_taskBuffer = taskBuffer;
            m_taskCreatedEvent = taskCreatedEvent;
            m_taskFinishedEvent = taskFinishedEvent; 
            m_doExec = true; 
            if (brideNorAliveReporterArgs.Count > 0)
            {
                m_aliveReporter = new PriviDorInteropHostAliveReporter(brideNorAliveReporterArgs, m_taskBuffer.GetHandle());
                m_aliveReporter.StartReporting();
            }
        }

        private IntPtr ReserveTaskInstance(ISolvoMexTask task)
        {
            // A normal GCHandle keeps the task reachable while only the opaque pointer is stored
            // in the buffer; ReleaseTaskInstance is the matching free.
            return  GCHandle.ToIntPtr(GCHandle.Alloc(task));
        }
    }
}
