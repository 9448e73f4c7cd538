/*
 * Shows the reporter dialog for parsed parameters and returns its result.
 */
namespace NationalInstruments.ErrorReporting.ReporterDialog;

public interface IErrorReporterDialogStrategy
{
    bool? ShowErrorReporterDialog(CommandLineParameters parameters);
}
