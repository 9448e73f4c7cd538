using System.Runtime.Versioning;
using Microsoft.Win32;

namespace NationalInstruments.LicenseManagement.NilmCompatibility
{
    /// <inheritdoc />
    [SupportedOSPlatform(PlatformConstants.Windows)]
    internal sealed class RegistryKeyAdapter : IRegistryKeyAdapter
    {
        private readonly RegistryKey _key;

        public RegistryKeyAdapter(RegistryKey key)
        {
            _key = key;
        }

        /// <summary>
        /// Returns null when the subkey does not exist, as RegistryKey.OpenSubKey does.
        /// </summary>
        public IRegistryKeyAdapter OpenSubKey(string name)
        {
            var subKey = _key.OpenSubKey(name);
            return subKey == null ? null : new RegistryKeyAdapter(subKey);
        }

        public object GetValue(string name)
        {
            return _key.GetValue(name);
        }

        public void Dispose()
        {
            _key.Dispose();
        }
    }

    [SupportedOSPlatform(PlatformConstants.Windows)]
    internal sealed class RegistryKeyAdapterFactory : IRegistryKeyAdapterFactory
    {
        public IRegistryKeyAdapter CreateLocalMachine()
        {
            return new RegistryKeyAdapter(RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default));
        }
    }
}
