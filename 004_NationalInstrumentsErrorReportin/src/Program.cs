/*
 * Entry point that runs the launcher on an STA thread, which WPF windows require.
 */
using System;

namespace NationalInstruments.ErrorReporting.SettingsDialog
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            var launcher = new ErrorReportingDialogLauncher();
            launcher.Launch();
        }
    }
}
