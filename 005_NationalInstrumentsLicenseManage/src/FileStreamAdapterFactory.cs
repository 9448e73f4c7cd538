/*
 * Builds FileStreamAdapter instances behind IFileStreamAdapterFactory, so file opening can be
 * supplied through an interface.
 */
using System.IO;

namespace NationalInstruments.LicenseManagement.NilmCompatibility
{
  /// <inheritdoc />
  internal sealed class FileStreamAdapterFactory : IFileStreamAdapterFactory
  {
    /// <summary>
    /// Each call opens a new stream, and the caller owns the returned adapter and must dispose it.
    /// </summary>
    public IFileStreamAdapter Create(string path, FileMode mode, FileAccess access, FileShare share, int bufferSize,
      FileOptions options)
    {
      return new FileStreamAdapter(path, mode, access, share, bufferSize, options);
    }
  }
}
