using System.Linq;

namespace NationalInstruments.ErrorReporting.SettingsDialog
{
    /// <summary>
    /// The launcher reads both current and legacy states but writes only the current one. The
    /// legacy state matters only for installer runs with no current choice, where anything but
    /// Disabled leads to saving Enabled.
    /// </summary>
    public interface IErrorReportingConfiguration
    {
        /// <summary>
        /// Gets the configuration file path.
        /// </summary>
        /// <returns>
        /// The configuration file path.
        /// </returns>
        string GetConfigurationFilePath();

        /// <summary>
        /// Gets the legacy configuration file path.
        /// </summary>
        /// <returns>
        /// The legacy configuration file path.
        /// </returns>
        string GetLegacyConfigurationFilePath();

        /// <summary>
        /// Gets the error reporting state from the config file.
        /// </summary>
        /// <returns>
        /// The error reporting state.
        /// </returns>
        ErrorReportingState GetErrorReportingState();

        /// <summary>
        /// Gets the error reporting state from the legacy config file.
        /// </summary>
        /// <returns>
        /// The  legacy error reporting state.
        /// </returns>
        ErrorReportingState GetLegacyErrorReportingState();

        /// <summary>
        /// Sets the error reporting state in the config file.
        /// </summary>
        /// <param name="errorReportingState">State of the error reporting.</param>
        void SetErrorReportingState(ErrorReportingState errorReportingState);
    }
}
