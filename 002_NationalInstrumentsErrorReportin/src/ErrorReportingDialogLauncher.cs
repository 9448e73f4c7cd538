/*
 * Reads this process's command-line arguments, parses them with an ICommandLineParser and shows
 * the dialog through an IErrorReporterDialogStrategy. The default constructor wires in the
 * concrete parser and strategy, and the other constructor accepts substitutes.
 */
using System;

namespace NationalInstruments.ErrorReporting.ReporterDialog;

public class ErrorReportingDialogLauncher
{
    private readonly ICommandLineParser _commandLineParser;

    private readonly IErrorReporterDialogStrategy _errorReportingDialogStrategy;

    public ErrorReportingDialogLauncher()
        : this(new CommandLineParser(), new ErrorReporterDialogStrategy())
    {
    }

    public ErrorReportingDialogLauncher(
        ICommandLineParser commandLineParser,
        IErrorReporterDialogStrategy errorReportingDialogStrategy)
    {
        _commandLineParser = commandLineParser;
        _errorReportingDialogStrategy = errorReportingDialogStrategy;
    }

    public void Launch()
    {
        var parameters = GetCommandLineParameters();
        ShowDialog(parameters);
    }

    private void ShowDialog(CommandLineParameters parameters)
    {
        // The dialog's result is discarded; with the default strategy, Launch returns once the
        // modal dialog closes.
        _errorReportingDialogStrategy.ShowErrorReporterDialog(parameters);
    }

    private CommandLineParameters GetCommandLineParameters()
    {
        var args = Environment.GetCommandLineArgs();
        return _commandLineParser.ProcessCommandLine(args);
    }
}
