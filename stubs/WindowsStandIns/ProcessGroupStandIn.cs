// Stand-in for a Windows job object: it remembers its members and kills them when it is disposed,
// unless DoNotTerminateProcessesOnDispose was called. A process handle here does not carry the
// process id, so a member is the child of this process that was started since the last call.
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;

namespace NationalInstruments.LicenseManagement.NilmCompatibility.StandIns
{
    internal sealed class ProcessGroupStandIn : IProcessGroup
    {
        private readonly List<Process> _members = new();
        private readonly HashSet<int> _known = new(Children());
        private bool _terminateOnDispose = true;

        private static IEnumerable<int> Children()
        {
            int self = Environment.ProcessId;
            foreach (string dir in Directory.EnumerateDirectories("/proc"))
            {
                if (!int.TryParse(Path.GetFileName(dir), out int pid))
                {
                    continue;
                }
                string stat;
                try
                {
                    stat = File.ReadAllText(Path.Combine(dir, "stat"));
                }
                catch (IOException)
                {
                    continue;
                }
                // Fields after the parenthesised command name: state, then parent id.
                string[] fields = stat[(stat.LastIndexOf(')') + 2)..].Split(' ');
                if (int.Parse(fields[1]) == self)
                {
                    yield return pid;
                }
            }
        }

        public void DoNotTerminateProcessesOnDispose()
        {
            _terminateOnDispose = false;
        }

        public bool AddProcess(nint processHandle)
        {
            bool added = false;
            foreach (int child in Children())
            {
                if (_known.Add(child))
                {
                    _members.Add(Process.GetProcessById(child));
                    added = true;
                }
            }
            return added;
        }

        public void Dispose()
        {
            foreach (var member in _members)
            {
                if (_terminateOnDispose && !member.HasExited)
                {
                    member.Kill(entireProcessTree: true);
                    member.WaitForExit();
                }
                member.Dispose();
            }
            _members.Clear();
        }
    }

    internal sealed class ProcessGroupStandInFactory : IProcessGroupFactory
    {
        public IProcessGroup Create()
        {
            return new ProcessGroupStandIn();
        }
    }
}
