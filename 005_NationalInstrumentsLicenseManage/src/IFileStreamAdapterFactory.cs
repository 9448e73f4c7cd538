using System.IO;

namespace NationalInstruments.LicenseManagement.NilmCompatibility
{
    /// <summary>
    /// A factory class to create <see cref="IFileStreamAdapter"/> instances.
    /// </summary>
    internal interface IFileStreamAdapterFactory
    {
        /// <summary>
        /// Factory method for creating <see cref="IFileStreamAdapter"/> instances.
        /// </summary>
        IFileStreamAdapter Create(
            string path,
            FileMode mode,
            FileAccess access,
            FileShare share,
            int bufferSize,
            FileOptions options);
    }
}
