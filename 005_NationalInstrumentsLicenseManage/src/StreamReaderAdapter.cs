using System.IO;
using System.Text;

namespace NationalInstruments.LicenseManagement.NilmCompatibility
{
    /// <inheritdoc />
    internal sealed class StreamReaderAdapter : IStreamReaderAdapter
    {
        private readonly StreamReader _reader;

        public StreamReaderAdapter(IFileStreamAdapter stream, Encoding encoding, bool detectEncodingFromByteOrderMarks,
            int bufferSize, bool leaveOpen)
        {
            _reader = new StreamReader(stream.InnerFileStream, encoding, detectEncodingFromByteOrderMarks, bufferSize, leaveOpen);
        }

        /// <inheritdoc />
        public string ReadLine()
        {
            return _reader.ReadLine();
        }

        public void Dispose()
        {
            _reader.Dispose();
        }
    }

    internal sealed class StreamReaderAdapterFactory : IStreamReaderAdapterFactory
    {
        public IStreamReaderAdapter Create(IFileStreamAdapter stream, Encoding encoding = null,
            bool detectEncodingFromByteOrderMarks = true, int bufferSize = -1, bool leaveOpen = false)
        {
            return new StreamReaderAdapter(stream, encoding, detectEncodingFromByteOrderMarks, bufferSize, leaveOpen);
        }
    }
}
