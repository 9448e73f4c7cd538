using System;
using System.IO;

namespace NationalInstruments.LicenseManagement.NilmCompatibility
{
    /// <summary>
    /// A convenient abstraction over the <see cref="FileStream"/> class.
    /// </summary>
    internal interface IFileStreamAdapter : IDisposable
    {
        /// <summary>
        /// Gets or sets the inner <see cref="Stream"/> that is encapsulated by the
        /// <see cref="FileStreamAdapter"/> instance.
        /// </summary>
        Stream InnerFileStream { get; set; }

        /// <summary>
        /// Sets the position within the current stream.
        /// </summary>
        void Seek(long offset, SeekOrigin origin);
    }
}
