/*
 * Stored error-reporting choice; None means no choice recorded yet.
 */
namespace NationalInstruments.ErrorReporting.SettingsDialog
{
    public enum ErrorReportingState
    {
        None,
        Enabled,
        Disabled,
    }
}
