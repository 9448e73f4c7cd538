using System.Text;

namespace NationalInstruments.LicenseManagement.NilmCompatibility
{
    /// <summary>
    /// A factory class to create <see cref="IStreamReaderAdapter"/> instances.
    /// </summary>
    internal interface IStreamReaderAdapterFactory
    {
        /// <summary>
        /// Factory method for creating <see cref="IStreamReaderAdapter"/> instances.
        /// </summary>
        IStreamReaderAdapter Create(
            IFileStreamAdapter stream,
            Encoding encoding = null,
            bool detectEncodingFromByteOrderMarks = true,
            int bufferSize = -1,
            bool leaveOpen = false);
    }
}
