using System;

namespace NationalInstruments.ErrorReporting.ReporterDialog;

static class Program
{
    /// <summary>
    /// The main entry point for the dialog.
    /// </summary>
    [STAThread]
    static void Main()
    {
        // STAThread is needed because WPF windows must run on an STA thread.
        var launcher = new ErrorReportingDialogLauncher();
        launcher.Launch();
    }
}
