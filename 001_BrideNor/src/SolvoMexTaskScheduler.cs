/*
 * Scheduler-side handler that serializes task IDs, schedules a task with an
 * OutOfProcessInteropBuffer, and keeps the refnum of a completed task.
 */
using System;

namespace BrideNor
{
    public abstract class SolvoMexTaskScheduler : SolvoMexTaskHandler
    {
        public abstract void SerializeTaskID(TaskID taskID);
        public abstract void ScheduleTask(TaskID taskID, OutOfProcessInteropBuffer dataBuffer);

        protected IntPtr m_completedTaskRefnum;
    }
}
