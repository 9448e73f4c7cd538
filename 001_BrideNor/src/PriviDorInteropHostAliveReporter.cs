/*
 * Exposes an AliveCounter as an IAliveReporter. The constructor takes the counter period from the
 * first argument string, in milliseconds since the counter sleeps with Thread.Sleep.
 * StartReporting and StopReporting forward to the counter.
 */
using System;
using System.Collections.Generic;

namespace BrideNor
{
    public class PriviDorInteropHostAliveReporter : IAliveReporter, IDisposable
    {
        public PriviDorInteropHostAliveReporter(List<string> argsFromAliveMonitor, IntPtr aliveReporterDataBuffer)
        {
            // An empty list throws from the index, and a non-numeric first entry throws
            // FormatException from Int64.Parse.
            m_aliveCounter = new AliveCounter(Int64.Parse(argsFromAliveMonitor[0]), aliveReporterDataBuffer);
        }

        public void StartReporting()
        {
            m_aliveCounter.Start();
        }

        public void StopReporting()
        {
            m_aliveCounter.Stop();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only marks the object disposed; the counter thread keeps running until StopReporting is
        /// called.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                disposed = true;
            }
        }

        ~PriviDorInteropHostAliveReporter()
        {
            Dispose(false);
        }

        private AliveCounter m_aliveCounter;
        private bool disposed = false;
    }
}
