/*
 * Code-behind for the reporter window: its handlers let the window be dragged, closed through a
 * command and confirmed with a true DialogResult, and they open hyperlinks through the view model.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;

namespace NationalInstruments.ErrorReporting.ReporterDialog;

/// <summary>
/// Interaction logic for ErrorReporterDialog.xaml
/// </summary>
public partial class ErrorReporterDialog : Window
{
    public ErrorReporterDialog()
    {
        InitializeComponent();
    }

    private void SetDialogResult(object sender, RoutedEventArgs e)
    {
        DialogResult = true;
    }

    private void AllowDrag(object sender, EventArgs e)
    {
        DragMove();
    }

    private void CloseCanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
        // Closing is enabled only while the DataContext is the reporter view model.
        e.CanExecute = DataContext is ErrorReporterDialogViewModel;
    }

    private void CloseExecuted(object sender, ExecutedRoutedEventArgs e)
    {
        Close();
    }

    private void Navigate(object sender, RequestNavigateEventArgs e)
    {
        if(DataContext is not ErrorReporterDialogViewModel viewModel)
        {
            return;
        }

        try
        {
            // Launch failures are swallowed and the event is still marked handled; without a view
            // model it returns early and leaves the event unhandled.
            viewModel.NavigateTo(e.Uri.AbsoluteUri);
        }
        catch (Exception)
        {
            // Ignore exceptions.
        }
        e.Handled = true;
    }
}
