/*
 * Executor-side handler that deserializes a task ID, obtains the next IExecutableTask, executes
 * it, and runs its loop through ExecLoop.
 */
namespace BrideNor
{
    public abstract class SolvoMexTaskExecutor : SolvoMexTaskHandler
    {
        public abstract TaskID DeserializeTaskID();
        public abstract IExecutableTask GetNextTask();
        public abstract void ExecuteTask(IExecutableTask interopTask);
        public abstract void ExecLoop();
    }
}
