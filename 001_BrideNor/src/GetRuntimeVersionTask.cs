/*
 * Replies with the version of the running runtime as one UTF-8 string and reads no request data.
 * Execute formats Environment.Version, and SerializeData writes that string into a buffer sized
 * for it exactly.
 */
using System;

namespace BrideNor
{
    public class GetRuntimeVersionTask : DNCoreInteropExecutableTask
    {
        private string m_runtimeVersion;

        public override void DeserializeData()
        {
            // No Data to Deserialize
        }

        public override void Execute()
        {
            try
            {
                // Version.ToString joins the major, minor and any further defined components with
                // dots.
                m_runtimeVersion = Environment.Version.ToString();
            }
            catch (Exception ex)
            {
                SerializeError(ex, ExceptionToError.GetErrorFromException(ex));
            }
        }

        public override void SerializeData()
        {
            uint dataSize = 0;

            //runtime version len
            dataSize += SolvoMexBufferAccessor.GetSerializedUTF8StrSize(m_runtimeVersion);
            m_dataBuffer.Alloc(dataSize);
            ISolvoMexBufferWriter writer = new SolvoMexBufferWriter(m_dataBuffer);
            writer.WriteUTF8String(m_runtimeVersion);
        }

        public GetRuntimeVersionTask(IDNCoreSession session) : base(session)
        {
        }
    }
}
