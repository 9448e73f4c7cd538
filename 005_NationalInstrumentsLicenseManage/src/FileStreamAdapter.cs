/*
 * Wraps one FileStream behind IFileStreamAdapter and IDisposable. Seek goes to the inner stream,
 * and disposing the adapter disposes the stream it opened.
 */
using System;
using System.IO;

namespace NationalInstruments.LicenseManagement.NilmCompatibility
{
  /// <inheritdoc />
  internal sealed class FileStreamAdapter : IFileStreamAdapter, IDisposable
  {
    /// <inheritdoc />
    public FileStreamAdapter(string path, FileMode mode, FileAccess access, FileShare share, int bufferSize,
      FileOptions options)
    {
      // The file is opened here with all six arguments passed through unchanged, so an open
      // failure, such as a missing file, throws from the constructor.
      InnerFileStream = new FileStream(path, mode, access, share, bufferSize, options);
    }

    /// <inheritdoc />
    public Stream InnerFileStream { get; set; }

    /// <inheritdoc />
    public void Seek(long offset, SeekOrigin origin)
    {
      InnerFileStream.Seek(offset, origin);
    }

    public void Dispose()
    {
      // Releases the inner stream, which closes the file handle.
      InnerFileStream.Dispose();
    }
  }

}
