/*
 * Launches a process through Process.Start, copying the UseShellExecute property into the
 * ProcessStartInfo on every call.
 */
using System.Diagnostics;

namespace NationalInstruments.ErrorReporting.ReporterDialog;

internal sealed class ProcessStrategy : IProcessStrategy
{
    public bool UseShellExecute
    {
        get;
        set;
    }

    public void StartProcess(string fileName)
    {
        var startInfo = new ProcessStartInfo(fileName)
        {
            UseShellExecute = UseShellExecute
        };
        Process.Start(startInfo);
    }
}
