using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace BrideNor
{
    //------------------------------------------------------------------------
    // This class implements the protocol for scheduling  "tasks" to take place
    // in a native executable process. A "task" is a function that is maintained
    // by the native executable process and can be invoked remotely by the .NET Core host
    // in Labview. Tasks can include other tasks and have arguments.
    //
    public class DNCoreInteropTaskScheduler : SolvoMexTaskScheduler
    {
        //-----------------------------
        // List of default task IDs
        //
        public enum TaskID : int
        {
            kInvalid,
            kExecuteEventCbkMeth,
            kDestroyNativeExecLoop
        };

        private static readonly Object m_lock = new Object();
        private static DNCoreInteropTaskScheduler s_taskScheduler = null;
        private OutOfProcessDNCoreSession m_session;

        //-------------------------------------------------------------------------
        // Performs one time static initialization for DNCoreTaskInterop.
        // Call this function once per process before calling GetInstance().
        //
        // - sharedMemBufferName: This is the name of the shared memory buffer that is
        //   to be opened.
        // - sharedMemSize: The maximum number of unsigned bytes that need to be shared
        //   between the native executable process and the .net process.
        //
        public static void Initialize(OutOfProcessDNCoreSession session, String sharedMemBufferName, UInt32 sharedMemSize)
        {
            // Initialize and the singleton check share this lock, so concurrent callers create at
            // most one scheduler; GetInstance reads the field without it.
            lock (m_lock)
            {
                // A second call, even with a different session or buffer name, is ignored and the
                // first scheduler stays in place.
                if (s_taskScheduler != null)
                {
                    return;
                }

                // The task buffer must be opened before the reader below, because the event names
                // are read from its start.
                OutOfProcessInteropBuffer taskBuffer = new OutOfProcessInteropBuffer();
                taskBuffer.Open(sharedMemBufferName, sharedMemSize);

                SolvoMexBufferReader reader =
                    new SolvoMexBufferReader(taskBuffer);

                // The two event names are stored one after the other at the front of the buffer,
                // so they must be read in this order: created first, then finished.
                string taskCreatedEventName = reader.ReadUTF8String();
                string taskFinishedEventName = reader.ReadUTF8String();

                NIEventWaitHandle taskCreatedEvent = new NIEventWaitHandle(taskCreatedEventName);
                NIEventWaitHandle taskFinishedEvent = new NIEventWaitHandle(taskFinishedEventName);

                s_taskScheduler = new DNCoreInteropTaskScheduler(session, taskBuffer,
                    taskCreatedEvent, taskFinishedEvent);
            }
        }

        //--------------------------------------------------------------------------
        // Gets the singleton DNCoreInteropTaskScheduler instance. Before calling
        // this function, call Initialize()
        //
        public static DNCoreInteropTaskScheduler GetInstance()  {
            if (s_taskScheduler == null) {
                throw new InvalidOperationException("DNCoreInteropTaskScheduler is not initialized. Call Initialize() first.");
            }
            return s_taskScheduler;
        }

        //-------------------------------------------------------------------------
        // Serializes a refnum of a Completed Task run by a native executable process.
        //
        public override void SerializeCompletedTaskRefnum(IntPtr taskRefnum)
        {
            // Each writer starts at offset zero, so the refnum always occupies the first
            // pointer-sized slot of the task buffer.
            SolvoMexBufferWriter writer =
                new SolvoMexBufferWriter(m_taskBuffer);
            writer.WriteIntPtr(taskRefnum);
        }

        //-------------------------------------------------------------------------
        // Serializes the ID number of a task or callback remotely invoked by
        // the .Net host in Labview in a native exec process.
        //
        public override void SerializeTaskID(SolvoMexTaskHandler.TaskID taskID)
        {
            SolvoMexBufferWriter writer = new SolvoMexBufferWriter(m_taskBuffer);
            // The task ID follows the pointer-sized refnum slot, so its position depends on the
            // process bitness.
            writer.SkipPtr();
            writer.WriteInt16((Int16)taskID);
        }

        //------------------------------------------------------------------------------
        // Allocates the session's error buffer and writes its name and size to the
        // task buffer. The error buffer is used to share error information between
        // the .NET runtime and the Labview host.
        //
        public void SerializeErrorBuffer()
        {
            OutOfProcessDNCoreSession session = m_session;
            if (session != null)
            {
                // Allocating on every call gives each task a fresh 4096-byte error buffer, which
                // DeserializeErrorMessageAndThrowError frees only on success.
                m_session.m_managedToNativeErrorBuffer.Alloc(4096u);
                // The name is written before the size, but each writer seeks to a fixed slot, so
                // the order of these two calls does not change the layout.
                SerializeErrorBufferName(session.m_managedToNativeErrorBuffer.GetName());
                SerializeErrorBufferSize(session.m_managedToNativeErrorBuffer.GetSize());
            }
        }

        //-------------------------------------------------------------------------
        // Serializes the number of unsigned bytes allocated for a task's error
        // buffer.
        //
        public void SerializeErrorBufferSize(UInt32 size)
        {
            SolvoMexBufferWriter writer =
                    new SolvoMexBufferWriter(m_taskBuffer);

            // Layout so far is refnum pointer, 16-bit task ID, then this 32-bit error buffer size.
            writer.SkipPtr();
            writer.Skip16();
            writer.WriteInt32((Int32)size);
        }

        //-------------------------------------------------------------------------
        // Serializes the name of a task's shared error buffer.
        //
        public void SerializeErrorBufferName(String name)
        {
            SolvoMexBufferWriter writer =
               new SolvoMexBufferWriter(m_taskBuffer);

            // The error buffer name comes after the error size, so a change to any earlier field
            // width moves every later field.
            writer.SkipPtr();
            writer.Skip16();
            writer.Skip32();
            writer.WriteUTF8String(name);
        }

        //-------------------------------------------------------------------------
        // Serializes the number of unsigned bytes allocated for a task's data
        // buffer.
        //
        public override void SerializeDataBufferSize(UInt32 size)
        {
            SolvoMexBufferWriter writer =
                  new SolvoMexBufferWriter(m_taskBuffer);

            writer.SkipPtr();
            writer.Skip16();
            writer.Skip32();
            // The data buffer size is placed after the variable-length error name, so its offset
            // depends on that name's encoded length.
            writer.SkipString();
            writer.WriteInt32((Int32)size);
        }

        //-------------------------------------------------------------------------
        // Serializes the name of a task's shared data buffer.
        //
        public override void SerializeDataBufferName(String name)
        {
            SolvoMexBufferWriter writer =
               new SolvoMexBufferWriter(m_taskBuffer);

            writer.SkipPtr();
            writer.Skip16();
            writer.Skip32();
            writer.SkipString();
            // The data buffer name is the last field, after the data buffer size.
            writer.Skip32();
            writer.WriteUTF8String(name);
        }

        //-------------------------------------------------------------------------
        // Deserializes a refnum of a completed task run by a native executable process.
        //
        public override IntPtr DeserializeCompletedTaskRefnum()
        {
            SolvoMexBufferReader reader =
                  new SolvoMexBufferReader(m_taskBuffer);

            return reader.ReadIntPtr();
        }

        //-------------------------------------------------------------------------
        // Deserializes a returned error code from a task scheduled in a native exec
        // process.
        //
        public PriviDorError DeserializeErrorCode()
        {
            OutOfProcessDNCoreSession session = m_session;
            if (session != null) {
                SolvoMexBufferReader reader = new SolvoMexBufferReader(session.m_managedToNativeErrorBuffer);
                // The first 32 bits of the error buffer hold the code, which is read as unsigned
                // and cast to the enum.
                return (PriviDorError)(uint) reader.ReadInt32();
            }
            // With no session there is no error buffer, so success is reported.
            return PriviDorError.kNoError;
        }

        //-------------------------------------------------------------------------
        // If an error occurred, reads the error message returned from the native
        // executable process via the error buffer and throws it.
        //
        public void DeserializeErrorMessageAndThrowError(PriviDorError error)
        {
            OutOfProcessDNCoreSession session = m_session;
            if (session != null) {
                // The native side writes the code and then the message.
                SolvoMexBufferReader errReader = new SolvoMexBufferReader(session.m_managedToNativeErrorBuffer);
                if(error != PriviDorError.kNoError)
                {
                    errReader.Skip32();
                    string errString = errReader.ReadUTF8String();
                    // The throw comes before Free, so on failure the error buffer is left
                    // allocated.
                    throw new Exception($"{error}: {errString}");
                }
                session.m_managedToNativeErrorBuffer.Free();
            }
        }

        //-------------------------------------------------------------------------
        // Deserializes the size allocated for the task's data buffer.
        //
        public override UInt32 DeserializeDataBufferSize()
        {
            SolvoMexBufferReader reader =
                  new SolvoMexBufferReader(m_taskBuffer);

            // On return the native side puts the data size straight after the refnum, with no task
            // ID field, so this layout differs from the request layout.
            reader.SkipPtr();
            return (UInt32)reader.ReadInt32();
        }

        //-------------------------------------------------------------------------
        // Deserializes the name of the task's data buffer.
        //
        public override String DeserializeDataBufferName()
        {
            SolvoMexBufferReader reader =
                new SolvoMexBufferReader(m_taskBuffer);

            reader.SkipPtr();
            // The 32-bit data size is skipped to reach the name; compare the request layout, where
            // the name sits after the error fields.
            reader.Skip32();

            return reader.ReadUTF8String();
        }

        //-------------------------------------------------------------------------
        // Deserializes the size allocated for the task's error buffer.
        //
        public override UInt32 DeserializeErrorBufferSize()
        {
            return 0;
        }

        //-------------------------------------------------------------------------
        // Deserializes the name of the task's error buffer.
        //
        public override String DeserializeErrorBufferName()
        {
            return String.Empty;
        }

        //-------------------------------------------------------------------------
        // Schedules a task in a native executable process. This method first serializes
        // the ID of the task to be scheduled, any buffers that are going to be used by
        // reference in the native process, optionally, sets up a data buffer, and the
        // reference number to the task blocking the completion of this task. Then it
        // triggers the events that actually schedule the task on the native side and
        // waits for the event that lets it know when that task is completed executing.
        // Once the task is completed, it desrializes the refnumber to the task that
        // blocks on the completion of the current task, the error code, and the optional
        // data buffer that is being returned.
        //
        public override void ScheduleTask(SolvoMexTaskHandler.TaskID taskID, OutOfProcessInteropBuffer dataBuffer)
        {
            // These writes overwrite the task buffer in place, so they must all finish before the
            // created event is set, or the native side may read a partial request.
            SerializeTaskID(taskID);
            SerializeErrorBuffer();

            if (dataBuffer != null) {
                SerializeDataBufferSize(dataBuffer.GetSize());
                SerializeDataBufferName(dataBuffer.GetName());
            }

            // The refnum returned by the previous task is sent back, so tasks chain through this
            // field; it is zero before the first call.
            SerializeCompletedTaskRefnum(m_completedTaskRefnum);

            // Trigger an event that wakes up the native executable process to let
            // it know that a task has been created.
            m_taskCreatedEvent.Set();

            // Wait for for an event from the native executable process to let it
            // know that a scheduled task finished processing.
            m_taskFinishedEvent.Wait(NIEventWaitHandle.INFINITE_TIMEOUT);

            // Next deserialize if the task took a reference to another blocking
            // task, the error code returned by the task, and an optional data
            // buffer with which to return data from the native executable process.
            m_completedTaskRefnum = DeserializeCompletedTaskRefnum();
            // The returned refnum is read before the error code because the native side may
            // overwrite the task buffer only once per round trip.
            PriviDorError err = DeserializeErrorCode();

            if (dataBuffer != null) {
                // The outgoing data buffer is released before anything is reopened; on error it
                // stays freed and the caller's object no longer holds shared memory.
                dataBuffer.Free();

                if (err == PriviDorError.kNoError) {
                    UInt32 size = DeserializeDataBufferSize();
                    String name = DeserializeDataBufferName();
                    // On success the same object is reopened on the buffer the native side names,
                    // so the caller reads results through its original reference.
                    dataBuffer.Open(name, size);
                }
            }
            // Throws the native side's code and message, or frees the error buffer on success.
            DeserializeErrorMessageAndThrowError(err);
        }

        //--------------------------------------------------------------------------
        // Constructor for the DNCoreInteropTaskScheduler.
        // - session: the out of process .NET Core session
        // - sharedMemoryBuffer: the interop buffer that is shared between the .NET
        //      Core host and the native executable process.
        //- taskCreatedEvent: the event that gets triggered by the .Net Core host to let
        //      the native executable process know that a new task was scheduled for
        //      execution.
        //- taskFinishedEvent: the event that gets triggered by the native executable
        //      process to let the .Net Core host know that a  task scheduled for execution
        //      completed execution by the native executable process.
        //
        private DNCoreInteropTaskScheduler(OutOfProcessDNCoreSession session, OutOfProcessInteropBuffer sharedMemoryBuffer,
                                        NIEventWaitHandle taskCreatedEvent, NIEventWaitHandle taskFinishedEvent)
        {
            m_session = session;
            m_taskBuffer = sharedMemoryBuffer;
            m_taskCreatedEvent = taskCreatedEvent;
            m_taskFinishedEvent = taskFinishedEvent;
            // Zero means no blocking task has been returned yet.
            m_completedTaskRefnum = 0;
        }
    }
}
