using System.IO;

namespace NationalInstruments.LicenseManagement.NilmCompatibility
{
    /// <summary>
    /// A convenient abstraction over the File class.
    /// </summary>
    public interface IFileAdapter
    {
        /// <summary>
        /// Determines whether the specified file exists.
        /// </summary>
        bool Exists(string path);
    }
}
