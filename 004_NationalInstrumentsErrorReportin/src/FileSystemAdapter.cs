using System.IO;

namespace NationalInstruments.ErrorReporting.SettingsDialog
{
    /// <summary>
    /// Reads and writes whole files on the real file system.
    /// </summary>
    public class FileSystemAdapter : IFileSystemAdapter
    {
        public string ReadFile(string path)
        {
            return File.ReadAllText(path);
        }

        public void WriteFile(string path, string contents)
        {
            File.WriteAllText(path, contents);
        }
    }
}
