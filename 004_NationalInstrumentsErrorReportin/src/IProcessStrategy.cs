/*
 * Starts a process for a file name, using a shell-execute switch.
 */
namespace NationalInstruments.ErrorReporting.SettingsDialog
{
    public interface IProcessStrategy
    {
        bool UseShellExecute { get; set; }
        void StartProcess(string fileName);
    }
}
