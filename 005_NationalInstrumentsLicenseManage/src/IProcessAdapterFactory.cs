/*
 * Creates an IProcessAdapter for the given ProcessStartInfo.
 */
using System.Diagnostics;

namespace NationalInstruments.LicenseManagement.NilmCompatibility
{
    internal interface IProcessAdapterFactory
    {
        IProcessAdapter Create(ProcessStartInfo startInfo);
    }
}
