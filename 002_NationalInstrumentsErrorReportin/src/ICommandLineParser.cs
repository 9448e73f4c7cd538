/*
 * Turns a raw argument array into CommandLineParameters.
 */
namespace NationalInstruments.ErrorReporting.ReporterDialog
{
    public interface ICommandLineParser
    {
        CommandLineParameters ProcessCommandLine(string[] args);
    }
}
