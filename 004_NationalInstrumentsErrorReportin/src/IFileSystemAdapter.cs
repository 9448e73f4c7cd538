/*
 * Reads and writes whole file contents as strings, by path.
 */
namespace NationalInstruments.ErrorReporting.SettingsDialog
{
    public interface IFileSystemAdapter
    {
        string ReadFile(string path);
        void WriteFile(string path, string contents);
    }
}
