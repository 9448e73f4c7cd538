using Microsoft.Win32;
using System;
using System.Runtime.Versioning;

namespace NationalInstruments.LicenseManagement.NilmCompatibility
{
    /// <summary>
    /// A convenient abstraction over the <see cref="RegistryKey"/> class.
    /// </summary>
    [SupportedOSPlatform(PlatformConstants.Windows)]
    internal interface IRegistryKeyAdapter : IDisposable
    {
        /// <summary>
        /// Retrieves the specified subkey.
        /// </summary>
        IRegistryKeyAdapter OpenSubKey(string name);

        /// <summary>
        /// Retrieves the value associated with the specified name.
        /// </summary>
        object GetValue(string name);
    }
}
