/*
 * Turns an object handle back into a typed value. It reads one handle, decodes it through the
 * session, and replies with the value's NIStdType followed by the value itself. A handle that
 * decodes to null gets the void type and no value. SerializeData runs the size visitors first so
 * the buffer is allocated exactly, then runs the writing visitors over the same type and value.
 */
using System;

namespace BrideNor
{
    public class ResolveBoxedValueTask : DNCoreInteropExecutableTask
    {
        private IntPtr m_objectHandle;
        private NIStdType m_niStdType;
        private Object m_value;

        public override void DeserializeData()
        {
            ISolvoMexBufferReader reader = new SolvoMexBufferReader(m_dataBuffer);

            m_objectHandle = reader.ReadIntPtr();

            m_dataBuffer.Close();
        }

        public override void Execute()
        {
            try
            {
                var obj = m_session.DecodeHandle(m_objectHandle);
                if (obj == null)
                {
                   // Void stands for "no object", so the reply still carries a valid type tag.
                   m_niStdType = new NIStdVoid_t();
                   m_value = null;
                   return;
                }

                var objType = obj.GetType();
                // The NIStdType comes from the object's runtime type, so a boxed value reports the
                // type of the value it holds.
                m_niStdType = DNCoreInteropType.NIStdTypeFromType(objType);
                m_value = obj;
            }
            catch (Exception ex)
            {
                SerializeError(ex, ExceptionToError.GetErrorFromException(ex));
            }
        }

        public override void SerializeData()
        {
            // If Execute failed before setting the type, void is written so the visitors below
            // have a type to walk.
            if (m_niStdType == null)
            {
                m_niStdType = new NIStdVoid_t();
                m_value = null;
            }

            // The size pass and the write pass must visit the same type and value, or the
            // allocated buffer will not match what is written.
            TypeSerializationSizeVisitor visitorType = new TypeSerializationSizeVisitor(m_session);
            m_niStdType.AcceptVisitor(visitorType);
            SerializationSizeVisitor visitorData = new SerializationSizeVisitor(m_value, m_session);
            m_niStdType.AcceptVisitor(visitorData);
            uint dataSize = visitorType.GetSize() + visitorData.GetSize();

            m_dataBuffer.Alloc(dataSize);

            ISolvoMexBufferWriter writer = new SolvoMexBufferWriter(m_dataBuffer);
            TypeSerializationVisitor visitorTypeSer = new TypeSerializationVisitor(writer, m_session);
            m_niStdType.AcceptVisitor(visitorTypeSer);
            SerializationVisitor visitorDataSer = new SerializationVisitor(m_value, writer, m_session);
            m_niStdType.AcceptVisitor(visitorDataSer);
        }

        public ResolveBoxedValueTask(IDNCoreSession session) : base(session)
        {
        }
    }
}
