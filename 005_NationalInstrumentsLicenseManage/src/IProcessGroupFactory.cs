/*
 * Supplies IProcessGroup instances, each IDisposable, which take processes through AddProcess.
 */
namespace NationalInstruments.LicenseManagement.NilmCompatibility
{
    internal interface IProcessGroupFactory
    {
        IProcessGroup Create();
    }
}
