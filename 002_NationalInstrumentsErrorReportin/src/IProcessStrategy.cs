/*
 * Starts a process for a file name or URI, with a shell-execute switch.
 */
namespace NationalInstruments.ErrorReporting.ReporterDialog;

public interface IProcessStrategy
{
    bool UseShellExecute
    {
        get;
        set;
    }

    void StartProcess(string fileName);
}
