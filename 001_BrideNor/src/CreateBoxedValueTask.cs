/*
 * Reads a type ID and a value from the request buffer, turns that value into a session object, and
 * replies with two handles: one for the object and one for its runtime type. DeserializeData fills
 * m_value, Execute asks the session for both handles, and SerializeData writes them as
 * pointer-sized fields, so the three calls must run in that order.
 */
using System;

namespace BrideNor
{
    public class CreateBoxedValueTask : DNCoreInteropExecutableTask
    {
        private Object m_value;
        private IntPtr m_objectHandle;
        private IntPtr m_typeHandle;

        public override void DeserializeData()
        {
            ISolvoMexBufferReader reader = new SolvoMexBufferReader(m_dataBuffer);
            // The first Int16 picks the NIStdType. The type visitor must read its extra type data
            // before the data visitor reads the value, because both consume the same reader in
            // sequence.
            NIStdType t = DNCoreInteropType.NIStdTypeFromID((NIStdType.ID)reader.ReadInt16());
            TypeDeserializationVisitor visitorType = new TypeDeserializationVisitor(reader, m_session);
            t.AcceptVisitor(visitorType);
            DeserializationVisitor visitorData = new DeserializationVisitor(reader, m_session);
            t.AcceptVisitor(visitorData);
            m_value = visitorData.GetData();

            m_dataBuffer.Close();
        }

        public override void Execute()
        {
            try
            {
                m_objectHandle = m_session.GetHandle(m_value);
                m_typeHandle = m_session.GetHandle(m_value.GetType());
            }
            catch (Exception ex)
            {
                SerializeError(ex, ExceptionToError.GetErrorFromException(ex));
            }
        }

        public override void SerializeData()
        {
            // The reply holds two pointer-sized handles: 16 bytes in a 64-bit process and 8 bytes
            // in a 32-bit one.
            uint dataSize = (uint)(IntPtr.Size * 2);

            m_dataBuffer.Alloc(dataSize);

            ISolvoMexBufferWriter writer = new SolvoMexBufferWriter(m_dataBuffer);
            writer.WriteIntPtr(m_objectHandle);
            writer.WriteIntPtr(m_typeHandle);
        }

        public CreateBoxedValueTask(IDNCoreSession session) : base(session)
        {
        }
    }
}
