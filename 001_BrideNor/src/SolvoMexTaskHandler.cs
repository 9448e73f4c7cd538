/*
 * Base for the executor and scheduler sides. It holds the shared task buffer, the task-created and
 * task-finished events and an alive reporter. It also declares how buffer sizes, buffer names and
 * completed task refnums are serialized.
 */
using System;

namespace BrideNor
{
    public abstract class SolvoMexTaskHandler
    {
        /// <summary>
        /// The task codes reuse DNCoreInteropTaskScheduler.TaskID values so both enums agree on the
        /// numbers; kInvalid, with no initializer, is 0.
        /// </summary>
        public enum TaskID
        {
            kInvalid,
            ProcessCallback = DNCoreInteropTaskScheduler.TaskID.kExecuteEventCbkMeth,
            NativeExecLoopComplete = DNCoreInteropTaskScheduler.TaskID.kDestroyNativeExecLoop
        }

        public abstract void SerializeDataBufferSize(uint size);
        public abstract void SerializeDataBufferName(string name);
        public abstract uint DeserializeErrorBufferSize();
        public abstract string DeserializeErrorBufferName();
        public abstract uint DeserializeDataBufferSize();
        public abstract string DeserializeDataBufferName();
        public abstract void SerializeCompletedTaskRefnum(IntPtr taskRefnum);
        public abstract IntPtr DeserializeCompletedTaskRefnum();
        protected SolvoMexBuffer m_taskBuffer;
        protected NIEventWaitHandle m_taskCreatedEvent;
        protected NIEventWaitHandle m_taskFinishedEvent;
        protected IAliveReporter m_aliveReporter;
    }
}
