using System;

namespace NationalInstruments.LicenseManagement.NilmCompatibility
{
    /// <summary>
    /// An implementation of the "Processes as a group" method as described by Raymond Chen in his post here:
    /// https://devblogs.microsoft.com/oldnewthing/20131209-00/?p=2433
    /// </summary>
    internal interface IProcessGroup : IDisposable
    {
        /// <summary>
        /// Keeps group members alive after Dispose, so a started server can outlive this client.
        /// </summary>
        void DoNotTerminateProcessesOnDispose();
        /// <summary>
        /// Returns false if the process could not be added to the group.
        /// </summary>
        bool AddProcess(nint processHandle);
    }
}
