/*
 * Contract for starting and stopping a periodic liveness report, as
 * PriviDorInteropHostAliveReporter implements it.
 */
namespace BrideNor
{
    public interface IAliveReporter
    {
        void StartReporting();
        void StopReporting();
    }
}
