/*
 * Decides from the command-line flags and the stored and legacy error-reporting settings whether
 * to show the settings dialog, and saves the user's choice. Launch parses the process arguments
 * through the parser and reads the current state through the configuration. It then either
 * returns, writes Enabled without asking, or passes a checkbox state to the dialog strategy
 * through ShowDialog. The selected state is written back only when the dialog result's
 * DialogSuccessful is true. The parameterless constructor builds the concrete parser, strategy and
 * configuration, while the other constructor accepts any implementations of the interfaces.
 */
using System;

namespace NationalInstruments.ErrorReporting.SettingsDialog
{
    public class ErrorReportingDialogLauncher
    {
        private readonly ICommandLineParser _commandLineParser;
        private readonly IErrorReportingDialogStrategy _errorReportingDialogStrategy;
        private readonly IErrorReportingConfiguration _errorReportingConfiguration;

        public ErrorReportingDialogLauncher()
            : this(new CommandLineParser(), new ErrorReportingDialogStrategy(), new ErrorReportingConfiguration())
        {
        }

        public ErrorReportingDialogLauncher(ICommandLineParser commandLineParser, IErrorReportingDialogStrategy errorReportingDialogStrategy, IErrorReportingConfiguration errorReportingConfiguration)
        {
            _commandLineParser = commandLineParser;
            _errorReportingDialogStrategy = errorReportingDialogStrategy;
            _errorReportingConfiguration = errorReportingConfiguration;
        }

        public void Launch()
        {
            var commandLineParameters = GetCommandLineParameters();
            // An uninstall run returns before any configuration is read or written.
            if (commandLineParameters.Uninstalling)
            {
                return;
            }

            var errorReportingState = _errorReportingConfiguration.GetErrorReportingState();
            // A stored state of None means no choice has been recorded, so the dialog opens in the
            // mode that requires an answer.
            var requireUserResponse = errorReportingState == ErrorReportingState.None;
            var priorErrorReportingSetting = _errorReportingConfiguration.GetLegacyErrorReportingState();

            // Example: an installer run with stored None and legacy Enabled or None writes Enabled
            // and shows no dialog. With legacy Disabled it falls through to the next branch and
            // shows the dialog instead.
            if (commandLineParameters.InstallerLaunched && errorReportingState == ErrorReportingState.None && priorErrorReportingSetting != ErrorReportingState.Disabled)
            {
                //Write config to true: should only be used when upgrading from a version that did not provide the prompt
                _errorReportingConfiguration.SetErrorReportingState(ErrorReportingState.Enabled);
                return;
            }

            // An installer run shows the dialog only when the stored state is not Enabled. If
            // Enabled is already stored, an installer run shows nothing.
            if (commandLineParameters.InstallerLaunched && errorReportingState != ErrorReportingState.Enabled)
            {
                ShowDialog(ErrorReportingState.Enabled, requireUserResponse, commandLineParameters);
            }
            else if (!commandLineParameters.InstallerLaunched)
            {
                // None has no checkbox of its own, so the dialog opens pre-checked as Enabled.
                var checkboxState = errorReportingState == ErrorReportingState.None ? ErrorReportingState.Enabled : errorReportingState;
                ShowDialog(checkboxState, requireUserResponse, commandLineParameters);
            }
        }

        private void ShowDialog(ErrorReportingState errorReportingState, bool requireUserResponse, CommandLineParameters parameters)
        {
            var result = _errorReportingDialogStrategy.ShowErrorReportingSettingsDialog(errorReportingState, requireUserResponse, parameters);
            // A null or false result, from cancelling, closing or silent mode, leaves the stored
            // state unchanged.
            if (result.DialogSuccessful ?? false)
            {
                _errorReportingConfiguration.SetErrorReportingState(result.SelectedErrorReportingState);
            }
        }

        private CommandLineParameters GetCommandLineParameters()
        {
            var arguments = Environment.GetCommandLineArgs();
            return _commandLineParser.ProcessCommandLine(arguments);
        }
    }
}
