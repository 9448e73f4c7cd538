/*
 * Base for tasks that each run one reflection operation for a native caller, either directly in
 * process or across a process boundary through named shared-memory buffers. For an out-of-process
 * session, DeserializeMetadata opens the error and data buffers from names and sizes the executor
 * sends. DeserializeData in each subclass then reads inputs from the data buffer, Execute does the
 * work, SerializeData allocates and fills the data buffer, and SerializeMetadata reports that
 * buffer's size and name back. Failures go through SerializeError, which marks the task, logs, and
 * writes a code and message into the error buffer.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace BrideNor
{
    public abstract class DNCoreInteropExecutableTask : IExecutableTask, ISolvoMexTask
    {
        protected IDNCoreSession m_session;

        protected OutOfProcessInteropBuffer m_dataBuffer;

        /// <summary>
        /// Set by SerializeError; the finalizer reads it to decide whether the data buffer is
        /// freed.
        /// </summary>
        public bool m_errorOccurred { get; set; }

        protected OutOfProcessInteropBuffer m_errorBuffer;

        public abstract void DeserializeData();

        public abstract void Execute();

        public abstract void SerializeData();

        public void DeserializeMetadata(SolvoMexTaskExecutor interopTaskExecutor)
        {
            uint errorBufferSize = interopTaskExecutor.DeserializeErrorBufferSize();
            string errorBufferName = interopTaskExecutor.DeserializeErrorBufferName();
            // Both buffers exist only for an out-of-process session (see the constructor), so this
            // only works for one.
            m_errorBuffer.Open(errorBufferName, errorBufferSize);

            uint dataBufferSize = interopTaskExecutor.DeserializeDataBufferSize();
            string dataBufferName = interopTaskExecutor.DeserializeDataBufferName();
            m_dataBuffer.Open(dataBufferName, dataBufferSize);
        }

        public void SerializeMetadata(SolvoMexTaskExecutor interopTaskExecutor)
        {
            // Reports the data buffer as it stands at this moment, so it describes the output only
            // when called after SerializeData has allocated it.
            interopTaskExecutor.SerializeDataBufferSize(m_dataBuffer.GetSize());
            interopTaskExecutor.SerializeDataBufferName(m_dataBuffer.GetName());
        }

        public void SerializeError(Exception e, PriviDorInternalError errorCode)
        {
            m_errorOccurred = true;
            // Message layout is a newline, the outer message, then the inner message and inner
            // stack trace when there is one, then a closing newline; e.g. outer "X" with no inner
            // exception gives "\nX\n".
            string errorMessage = "\n";
            errorMessage += e.Message;
            if (e.InnerException != null)
            {
                errorMessage += "\n" + e.InnerException.Message;
                errorMessage += "\nStack Trace:" + "\n" + e.InnerException.StackTrace;
            }
            errorMessage += "\n";

            // Messages over 4088 bytes would make the C side read past the bounds of
            // the error buffer, so oversized messages are truncated.
            errorMessage = TruncateWithEllipsis(errorMessage, 4088);

            // The log gets the outer exception's own message and stack trace, while the buffer
            // gets the inner exception's stack trace.
            Logger.Instance.DebugInfo("Error {" + errorCode.ToString() + "} occurred: " + e.Message);
            Logger.Instance.DebugInfo("Stack trace: " + e.StackTrace);
            // In-process sessions have no error buffer: the caller sees the empty result only.
            if (m_errorBuffer == null) return;
            // Error buffer layout is the error code as a 32-bit unsigned integer followed by the
            // UTF-8 message.
            SolvoMexBufferWriter errorWriter = new SolvoMexBufferWriter(m_errorBuffer);
            errorWriter.WriteUInt32((UInt32)errorCode);
            errorWriter.WriteUTF8String(errorMessage);
        }

        private static string TruncateWithEllipsis(string message, int maxByteLength)
        {
            if (string.IsNullOrEmpty(message))
            {
                return string.Empty;
            }

            // The limit is in UTF-8 bytes, not characters, so the byte length is measured first
            // and a message that already fits is returned unchanged.
            byte[] messageBytes = System.Text.Encoding.UTF8.GetBytes(message);
            if (messageBytes.Length <= maxByteLength)
            {
                return message;
            }

            const string ellipsis = "...";
            int ellipsisBytes = System.Text.Encoding.UTF8.GetByteCount(ellipsis);

            // Decodes only the first limit-minus-3 bytes (4085 for 4088) and appends the 3-byte
            // ellipsis, so the result never exceeds the limit. Passing flush false drops an
            // incomplete multibyte sequence at the cut instead of emitting a replacement
            // character; e.g. if a 3-byte character begins two bytes before the cut, 4083 bytes
            // decode and the result is 4086 bytes.
            System.Text.Decoder decoder = System.Text.Encoding.UTF8.GetDecoder();
            char[] decodedMessageChars = new char[decoder.GetCharCount(messageBytes, 0, maxByteLength - ellipsisBytes,
                                                                        false)];
            decoder.GetChars(messageBytes, 0, maxByteLength - ellipsisBytes, decodedMessageChars, 0, false);
            return new string(decodedMessageChars) + ellipsis;
        }

        protected DNCoreInteropExecutableTask(IDNCoreSession session)
        {
            m_session = session;
            // Points the shared event helper at this task's session, so the most recently
            // constructed task decides which session it uses.
            DNCoreEventHelper.Instance.session = m_session;

            // if its process isolated DNCore we will need a means to communicate back to the C side
            // this is done via a shared memory buffer so create that now
            if (typeof(OutOfProcessDNCoreSession) == session.GetType())
            {
                m_dataBuffer = new OutOfProcessInteropBuffer();
                m_errorBuffer = new OutOfProcessInteropBuffer();
            }
        }

        /// <summary>
        /// Runs when the garbage collector finalizes the task, so buffer lifetime is tied to
        /// collection rather than to the end of a call.
        /// </summary>
        ~DNCoreInteropExecutableTask()
        {
            // the data buffer is not freed when an error occurred
            if (!m_errorOccurred)
            {
                m_dataBuffer?.Free();
            }

            m_errorBuffer?.Free();
        }
    }
}
