/*
 * Scheduler-side task contract, exchanging metadata through a SolvoMexTaskScheduler.
 */
namespace BrideNor
{
    public interface ISchedulableTask : ISolvoMexTask
    {
        void SerializeMetadata(SolvoMexTaskScheduler interopTaskScheduler);
        void DeserializeMetadata(SolvoMexTaskScheduler interopTaskScheduler);
    }
}
