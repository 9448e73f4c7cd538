namespace NationalInstruments.LicenseManagement.NilmCompatibility
{
    /// <summary>
    /// A convenient abstraction over the Environment class.
    /// </summary>
    public interface IEnvironmentAdapter
    {
        /// <summary>
        /// Gets a value indicating whether the current process is a 64-bit process.
        /// </summary>
        bool Is64BitProcess();

        /// <summary>
        /// Gets the user name of the person currently logged on to the operating system.
        /// </summary>
        string UserName { get; }

        /// <summary>
        /// Gets the NetBIOS name of the local computer.
        /// </summary>
        string MachineName { get; }
    }
}
