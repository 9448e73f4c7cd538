/*
 * Shows the WPF settings dialog once. It sets the UI culture from the parsed arguments, binds a
 * new view model holding the initial checkbox state, and returns the dialog's outcome together
 * with the state the view model holds afterwards.
 */
using System.Threading;

namespace NationalInstruments.ErrorReporting.SettingsDialog
{
    internal sealed class ErrorReportingDialogStrategy : IErrorReportingDialogStrategy
    {
        public ErrorReportingDialogResult ShowErrorReportingSettingsDialog(ErrorReportingState checkboxState, bool requireUserResponse, CommandLineParameters commandLineParameters)
        {
            Thread.CurrentThread.CurrentUICulture = commandLineParameters.CultureInfo;
            var settingsDialogViewModel = new SettingsDialogViewModel(checkboxState, requireUserResponse);

            var settingsDialog = new ErrorReportingSettingsDialog
            {
                DataContext = settingsDialogViewModel,
            };
            // In silent mode the window is never shown and the result is false, so the launcher
            // stores nothing.
            var result = commandLineParameters.Silent ? false : settingsDialog.ShowDialog();
            return new ErrorReportingDialogResult
            {
                DialogSuccessful = result,
                SelectedErrorReportingState = settingsDialogViewModel.ErrorReportingState
            };
        }
    }
}
