/*
 * Frees a session handle named in the request. DeserializeData reads the handle and decodes it to
 * its object. Execute releases the handle only when that object is non-null, and SerializeData
 * replies with one zero Int32.
 */
using System;
using System.Runtime.InteropServices;

namespace BrideNor
{
    public class ReleaseInstanceTask : DNCoreInteropExecutableTask
    {
        private IntPtr m_instanceHandle;
        private object m_instance;

        public override void DeserializeData()
        {
            ISolvoMexBufferReader reader = new SolvoMexBufferReader(m_dataBuffer);
            m_instanceHandle = reader.ReadIntPtr();

            m_instance = m_session.DecodeHandle(m_instanceHandle);
            m_dataBuffer.Close();
        }

        public override void Execute()
        {
            // A handle that decodes to null is not passed to ReleaseHandle.
            if (m_instance != null)
            {
                m_instance = null;
                m_session.ReleaseHandle(m_instanceHandle);
            }
        }

        public override void SerializeData()
        {
            //No Data.
            m_dataBuffer.Alloc((uint)Marshal.SizeOf(typeof(Int32)));
            ISolvoMexBufferWriter errorDataWriter = new SolvoMexBufferWriter(m_dataBuffer);
            errorDataWriter.WriteInt32(0); //No Error
        }

        public ReleaseInstanceTask(IDNCoreSession session) : base(session)
        {
        }
    }
}
