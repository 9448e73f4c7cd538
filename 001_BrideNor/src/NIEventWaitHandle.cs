/*
 * Wraps a SynchEvent handle as a named event that can be set, waited on and closed. The
 * parameterless constructor creates one and the name constructor opens one. After that, Set, Wait
 * and Dispose forward to SynchEvent with the stored handle.
 */
using System;

namespace BrideNor
{
    public class NIEventWaitHandle
    {
        public static readonly long INFINITE_TIMEOUT = -1;

        public NIEventWaitHandle()
        {
            Create();
        }

        public NIEventWaitHandle(string name)
        {
            Open(name);
        }

        private void Create()
        {
            // m_name is still null when passed by ref, and GetName later returns whatever
            // OpenOrCreate leaves there.
            m_handle = SynchEvent.OpenOrCreate(ref m_name);
        }

        private void Open(string name)
        {
            m_name = name;
            m_handle = SynchEvent.OpenOrCreate(ref m_name);

            // OpenOrCreate writes the name it used back through the ref. A different name means
            // the requested event was not the one obtained, so the handle is closed before
            // throwing.
            if (m_name.CompareTo(name) != 0)
            {
                SynchEvent.Close(m_handle);
                throw new InvalidOperationException("Failed to open SynchEvent of name \"" + name + "\"");
            }
        }

        public void Set()
        {
            SynchEvent.Signal(m_handle);
        }

        public void Wait(long timeout)
        {
            SynchEvent.Wait(m_handle, timeout);
        }

        public void Dispose()
        {
            SynchEvent.Close(m_handle);
        }

        public string GetName()
        {
            return m_name;
        }

        private IntPtr m_handle;
        private string m_name;
    }
}
