/*
 * Replies with the directory of the running .NET runtime as one UTF-8 string and reads no request
 * data. Execute stores the path, and SerializeData sizes the buffer to that single string before
 * writing it.
 */
using System;
using System.Runtime.InteropServices;

namespace BrideNor
{
    public class GetRuntimePathTask : DNCoreInteropExecutableTask
    {
        private string m_runtimePath;

        public override void DeserializeData()
        {
            // No Data to Deserialize
        }

        public override void Execute()
        {
            try
            {
                // RuntimeEnvironment.GetRuntimeDirectory returns the folder the runtime's core
                // library was loaded from.
                m_runtimePath = System.Runtime.InteropServices.RuntimeEnvironment.GetRuntimeDirectory();
            }
            catch (Exception ex)
            {
                SerializeError(ex, ExceptionToError.GetErrorFromException(ex));
            }
        }

        public override void SerializeData()
        {
            uint dataSize = 0;

            //runtime path len
            dataSize += SolvoMexBufferAccessor.GetSerializedUTF8StrSize(m_runtimePath);
            m_dataBuffer.Alloc(dataSize);
            ISolvoMexBufferWriter writer = new SolvoMexBufferWriter(m_dataBuffer);
            writer.WriteUTF8String(m_runtimePath);
        }

        public GetRuntimePathTask(IDNCoreSession session) : base(session)
        {
        }
    }
}
