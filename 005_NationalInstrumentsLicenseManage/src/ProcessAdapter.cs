using System.Diagnostics;

namespace NationalInstruments.LicenseManagement.NilmCompatibility
{
    /// <inheritdoc />
    internal sealed class ProcessAdapter : IProcessAdapter
    {
        public ProcessAdapter(ProcessStartInfo startInfo)
        {
            InnerProcess = new Process { StartInfo = startInfo };
        }

        /// <inheritdoc />
        public ProcessStartInfo StartInfo
        {
            get { return InnerProcess.StartInfo; }
            set { InnerProcess.StartInfo = value; }
        }

        /// <inheritdoc />
        public nint Handle
        {
            get { return InnerProcess.Handle; }
        }

        /// <inheritdoc />
        public Process InnerProcess { get; }

        /// <inheritdoc />
        public bool Start()
        {
            return InnerProcess.Start();
        }
    }

    internal sealed class ProcessAdapterFactory : IProcessAdapterFactory
    {
        public IProcessAdapter Create(ProcessStartInfo startInfo)
        {
            return new ProcessAdapter(startInfo);
        }
    }
}
