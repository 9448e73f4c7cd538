using System;
using System.IO;

namespace NationalInstruments.LicenseManagement.NilmCompatibility
{
    /// <summary>
    /// A convenient abstraction over the <see cref="StreamReader"/> class.
    /// </summary>
    internal interface IStreamReaderAdapter : IDisposable
    {
        /// <summary>
        /// Reads a line of characters from the stream and returns the data as a string.
        /// </summary>
        /// <returns>
        /// The next line from the stream, or null if the end of the stream is reached.
        /// </returns>
        string ReadLine();
    }
}
