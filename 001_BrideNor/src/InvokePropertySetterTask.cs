/*
 * Writes a value to a property or field of an object. Native code can call InvokePropertySetter
 * directly, or a serialized request can drive the task. On the request path, the member and
 * instance handles are decoded, then a type ID and a value are read with the type and data
 * visitors. Execute sends the value to PropertyInfo.SetValue or FieldInfo.SetValue. SerializeData
 * replies with a single zero Int32 whether or not the set succeeded.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace BrideNor
{
    public class InvokePropertySetterTask : DNCoreInteropExecutableTask
    {
        MemberInfo m_prop;
        Object m_instance;
        Object m_value;

        /// <summary>
        /// Native entry point: the custom marshalers turn the arguments into the member, the target
        /// object and the value. The task runs in the in-process session and passes any failure to
        /// SerializeError, so the method returns 0 in every case.
        /// </summary>
        [return: MarshalAs(UnmanagedType.I4)]
        static public Int32 InvokePropertySetter([In][MarshalAs(UnmanagedType.CustomMarshaler,
            MarshalType = "BrideNor.DNCoreEntityMarshaler")] PropertyInfo prop,
            [In][MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "BrideNor.DNCoreEntityMarshaler")] Object instance,
            [In][MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "BrideNor.ClientForwardDataMarshaler")] Object value)
        {
            InvokePropertySetterTask task = new InvokePropertySetterTask(InProcessDNCoreSession.GetInstance())
            {
                m_prop = prop,
                m_instance = instance,
                m_value = value,
            };

            task.Execute();
            return 0;
        }

        public override void DeserializeData()
        {
            ISolvoMexBufferReader reader = new SolvoMexBufferReader(m_dataBuffer);
            // The reader order is fixed: member handle, instance handle, then the Int16 type ID,
            // the type data and the value data.
            m_prop = (MemberInfo)m_session.DecodeHandle(reader.ReadIntPtr());
            m_instance = m_session.DecodeHandle(reader.ReadIntPtr());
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
                // For an instance member, a null target is reported as a NullReferenceException
                // before reflection is reached. Static members accept a null instance.
                if (!DNCoreUtils.IsStatic(m_prop) && m_instance == null)
                {
                    throw new NullReferenceException("(System.NullReferenceException: Object reference not set to an instance of an object)");
                }
                // Any member that is not a PropertyInfo is cast to FieldInfo. Another member kind
                // throws InvalidCastException, which the catch reports.
                if (m_prop is PropertyInfo)
                {
                    ((PropertyInfo)m_prop).SetValue(m_instance, m_value);
                }
                else
                {
                    ((FieldInfo)m_prop).SetValue(m_instance, m_value);
                }
            }
            catch (Exception ex)
            {
                SerializeError(ex, ExceptionToError.GetErrorFromException(ex));
            }
        }

        public override void SerializeData()
        {
            // The reply is 4 bytes holding 0.
            m_dataBuffer.Alloc((uint)Marshal.SizeOf(typeof(Int32)));
            ISolvoMexBufferWriter errorDataWriter = new SolvoMexBufferWriter(m_dataBuffer);
            errorDataWriter.WriteInt32(0); //No Error
        }

        public InvokePropertySetterTask(IDNCoreSession session) : base(session)
        {
        }
    }
}
