/*
 * Keeps a 64-bit heartbeat counter in unmanaged memory rising at a fixed period. The counter is
 * seeded from the buffer's current value. Start runs a thread that sleeps, increments and writes
 * the counter back, and Stop ends that loop and joins the thread.
 */
using System;
using System.Threading;
using System.Runtime.InteropServices;

namespace BrideNor
{
    public class AliveCounter
    {
        public AliveCounter(Int64 period, IntPtr valueBuffer)
        {
            m_period = period;
            m_valueBuffer = valueBuffer;
            m_value = Marshal.ReadInt64(valueBuffer);
        }

        private void CounterThreadProc()
        {
            while (m_doCount)
            {
                Thread.Sleep((int)m_period);
                // This increments the private copy, not the buffer, so anything else written to
                // the buffer after construction is overwritten on the next tick.
                m_value++;
                Marshal.WriteInt64(m_valueBuffer, m_value);
            }
        }

        public void Start()
        {
            m_doCount = true;
            m_counterThread = new Thread(CounterThreadProc);
            m_counterThread.Start();
        }

        public void Stop()
        {
            m_doCount = false;
            // Start must have run first, or the thread field is null. Join can block for up to one
            // period, since the loop only sees the cleared flag after its current sleep.
            m_counterThread.Join();
        }

        private IntPtr m_valueBuffer;
        private Int64 m_value;
        private Int64 m_period;
        private Boolean m_doCount;
        private Thread m_counterThread;
    }
}
