/*
 * Opens the local machine registry root as an IRegistryKeyAdapter, on Windows only per
 * PlatformConstants.Windows.
 */
using System.Runtime.Versioning;

namespace NationalInstruments.LicenseManagement.NilmCompatibility
{
    [SupportedOSPlatform(PlatformConstants.Windows)]
    internal interface IRegistryKeyAdapterFactory
    {
        IRegistryKeyAdapter CreateLocalMachine();
    }
}
