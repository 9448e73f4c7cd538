/*
 * Code-behind for the settings window; its handlers read the view model set as DataContext.
 * Setting DialogResult to true closes a window opened with ShowDialog and makes that call return
 * true. The close command is allowed only when the view model enables the close button. Link
 * clicks go to the view model to open and are marked handled.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Navigation;

namespace NationalInstruments.ErrorReporting.SettingsDialog
{
    public partial class ErrorReportingSettingsDialog : Window
    {
        public ErrorReportingSettingsDialog()
        {
            InitializeComponent();
        }

        private void SetDialogResult(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void AllowDrag(object sender, System.EventArgs e)
        {
            DragMove();
        }

        private void CloseCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = DataContext is SettingsDialogViewModel settingsDialogViewModel && settingsDialogViewModel.CloseButtonEnabled;
        }

        private void CloseExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            Close();
        }

        private void Navigate(object sender, RequestNavigateEventArgs e)
        {
            if (DataContext is SettingsDialogViewModel settingsDialogViewModel)
            {
                settingsDialogViewModel.NavigateTo(e.Uri.AbsoluteUri);
                e.Handled = true;
            }
        }
    }
}
