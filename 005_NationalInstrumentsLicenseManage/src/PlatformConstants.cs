/*
 * Holds the platform name passed to SupportedOSPlatform attributes across the library.
 */
namespace NationalInstruments.LicenseManagement.NilmCompatibility
{
    internal static class PlatformConstants
    {
        internal const string Windows = "windows";
    }
}
