/*
 * Starts a process through Process.Start, copying the current UseShellExecute value into the start
 * info. The view model sets it to true before opening a link.
 */
using System.Diagnostics;

namespace NationalInstruments.ErrorReporting.SettingsDialog
{
    internal sealed class ProcessStrategy : IProcessStrategy
    {
        public bool UseShellExecute { get; set; }

        public void StartProcess(string fileName)
        {
            Process.Start(new ProcessStartInfo(fileName)
                              { UseShellExecute = UseShellExecute });
        }
    }
}
