/*
 * A process abstraction whose nint Handle matches the handle type that IProcessGroup.AddProcess
 * accepts.
 */
using System.Diagnostics;

namespace NationalInstruments.LicenseManagement.NilmCompatibility
{

    internal interface IProcessAdapter
    {
        ProcessStartInfo StartInfo { get; set; }
        nint Handle { get; }
        bool Start();
        Process InnerProcess { get; }
    }
}
