/*
 * Turns the raw process argument array into parsed CommandLineParameters.
 */
namespace NationalInstruments.ErrorReporting.SettingsDialog
{
    public interface ICommandLineParser
    {
        CommandLineParameters ProcessCommandLine(string[] args);
    }
}
