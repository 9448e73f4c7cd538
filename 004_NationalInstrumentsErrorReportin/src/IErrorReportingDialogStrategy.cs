/*
 * Shows the settings dialog with an initial checkbox state and returns whether it succeeded and
 * which state was chosen.
 */
namespace NationalInstruments.ErrorReporting.SettingsDialog
{
    public interface IErrorReportingDialogStrategy
    {
        ErrorReportingDialogResult ShowErrorReportingSettingsDialog(ErrorReportingState checkboxState, bool requireUserResponse, CommandLineParameters commandLineParameters);
    }
}
