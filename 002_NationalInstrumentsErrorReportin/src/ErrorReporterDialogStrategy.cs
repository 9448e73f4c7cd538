/*
 * Sets the thread's UI culture from the parsed parameters, then builds the view model and shows
 * the dialog modally, returning its result.
 */
using System.Threading;

namespace NationalInstruments.ErrorReporting.ReporterDialog;

internal sealed class ErrorReporterDialogStrategy : IErrorReporterDialogStrategy
{
    public bool? ShowErrorReporterDialog(CommandLineParameters parameters)
    {
        // Comes before the view model is built, because its constructor already formats resource
        // strings.
        Thread.CurrentThread.CurrentUICulture = parameters.CultureInfo;

        var viewModel = new ErrorReporterDialogViewModel(parameters);
        var window = new ErrorReporterDialog
        {
            DataContext = viewModel
        };

        return window.ShowDialog();
    }
}
