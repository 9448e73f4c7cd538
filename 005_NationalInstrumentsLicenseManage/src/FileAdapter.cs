/*
 * Checks whether a file exists by calling File.Exists, exposed through IFileAdapter for code that
 * takes the interface.
 */
using System.IO;
using NationalInstruments.LicenseManagement.NilmCompatibility.V1;

namespace NationalInstruments.LicenseManagement.NilmCompatibility
{
  /// <inheritdoc />
  public class FileAdapter : IFileAdapter
  {
    /// <inheritdoc />
    public bool Exists(string path)
    {
      return File.Exists(path);
    }
  }
}
