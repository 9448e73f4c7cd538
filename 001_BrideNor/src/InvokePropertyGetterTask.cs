using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace BrideNor
{
    /// <summary>
    /// Reads a property or a field for the native side; m_prop holds either a PropertyInfo or a
    /// FieldInfo.
    /// </summary>
    public class InvokePropertyGetterTask : DNCoreInteropExecutableTask
    {
        MemberInfo m_prop;
        Object m_instance;
        NIStdType m_retT;
        Object m_ret;

        // This method is used for calling the "get" method on either a property or field and returning the result.
        [return: MarshalAs(UnmanagedType.I4)]
        static public Int32 InvokePropertyGetter([In][MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "BrideNor.DNCoreEntityMarshaler")] PropertyInfo prop,
            [In][MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "BrideNor.DNCoreEntityMarshaler")] Object instance,
            [In, Out][MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "BrideNor.ClientReturnDataMarshaler")] ReturnableSerializedData retData)
        {
            InvokePropertyGetterTask task = new InvokePropertyGetterTask(InProcessDNCoreSession.GetInstance())
            {
                m_prop = prop,
                m_instance = instance,
            };

            task.Execute();
            retData.ret = task.m_ret;
            retData.dataT = task.m_retT;
            // Always 0; errors go through SerializeError and leave retData with null value and
            // type.
            return 0;
        }

        public override void DeserializeData()
        {
            ISolvoMexBufferReader reader = new SolvoMexBufferReader(m_dataBuffer);
            // Handle order is member first, then instance, matching the native writer.
            m_prop = (MemberInfo)m_session.DecodeHandle(reader.ReadIntPtr());
            m_instance = m_session.DecodeHandle(reader.ReadIntPtr());
            m_dataBuffer.Close();
        }

        public override void Execute()
        {
            try
            {
                // A null instance for a non-static member is reported as a NullReferenceException
                // rather than the TargetException reflection would throw.
                if (!DNCoreUtils.IsStatic(m_prop) && m_instance == null)
                {
                    throw new NullReferenceException("(System.NullReferenceException: Object reference not set to an instance of an object)");
                }
                // Any MemberInfo that is not a PropertyInfo is cast to FieldInfo; other member
                // kinds fail here and land in the catch.
                m_ret = m_prop is PropertyInfo ? ((PropertyInfo)m_prop).GetValue(m_instance, null) : ((FieldInfo)m_prop).GetValue(m_instance);
                Type t = m_prop is PropertyInfo ? ((PropertyInfo)m_prop).PropertyType : ((FieldInfo)m_prop).FieldType;
                if (t.IsByRef)
                {
                    t = t.GetElementType();
                }
                // The runtime type of the value is preferred; a null value falls back to the
                // declared member type.
                Type dataT = m_ret?.GetType() ?? t;
                if (dataT.IsByRef)
                {
                    dataT = dataT.GetElementType();
                }
                // Sometimes a void method returns an empty array because of the .net reflection bug. So both
                // Property type is T[] and m_ret type is T[] then set m_retT as T[] type
                if (t.IsArray && dataT.IsArray && t.IsAssignableFrom(dataT))
                {
                    dataT = t;
                }
                else if (!t.IsValueType && !dataT.IsValueType && t.IsAssignableFrom(dataT))
                {
                    // A reference-typed member reports its declared type when a reference-typed
                    // value fits it, so a Stream property holding a FileStream reports Stream,
                    // while an object property holding a boxed int reports int.
                    dataT = t;
                }
                m_retT = DNCoreInteropType.NIStdTypeFromType(dataT);
            }
            catch (Exception ex)
            {
                m_ret = null;
                m_retT = null;
                SerializeError(ex, ExceptionToError.GetErrorFromException(ex));
            }
        }

        public override void SerializeData()
        {
            TypeSerializationSizeVisitor visitorTypeRet = new TypeSerializationSizeVisitor(m_session);
            m_retT.AcceptVisitor(visitorTypeRet);
            SerializationSizeVisitor visitorDataRet = new SerializationSizeVisitor(m_ret, m_session);
            m_retT.AcceptVisitor(visitorDataRet);
            uint dataSize = visitorTypeRet.GetSize() + visitorDataRet.GetSize();
            // The size pass and the write pass use the same type and data, so the allocation is
            // exact.
            m_dataBuffer.Alloc(dataSize);

            ISolvoMexBufferWriter writerRet = new SolvoMexBufferWriter(m_dataBuffer);
            TypeSerializationVisitor visitorTypeWriter = new TypeSerializationVisitor(writerRet, m_session);
            m_retT.AcceptVisitor(visitorTypeWriter);
            SerializationVisitor visitorDataWriter = new SerializationVisitor(m_ret, writerRet, m_session);
            m_retT.AcceptVisitor(visitorDataWriter);
        }

        public InvokePropertyGetterTask(IDNCoreSession session) : base(session)
        {
        }
    }
}
