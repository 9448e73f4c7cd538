/*
 * Given a reflected Type, as a session handle or in process as the object itself, returns the
 * assembly that defines it and its full name; out of process the assembly travels back as a new
 * session handle.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace BrideNor
{
    public class ReflectTypeTask : DNCoreInteropExecutableTask
    {
        [return: MarshalAs(UnmanagedType.I4)]
        public static int ReflectType([In][MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(BrideNor.DNCoreEntityMarshaler))] Type type,
                                      [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(BrideNor.DNCoreEntityMarshaler))] out Assembly assm,
                                      [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(BrideNor.StringMarshaler))] out string name)
        {
            ReflectTypeTask task = new ReflectTypeTask(InProcessDNCoreSession.GetInstance());
            task.m_type = type;
            task.Execute();

            assm = task.m_assm;
            name = task.m_typeName;

            return 0;
        }

        public ReflectTypeTask(IDNCoreSession session) : base(session)
        {
        }

        public override void DeserializeData()
        {
            ISolvoMexBufferReader reader = new SolvoMexBufferReader(m_dataBuffer);
            // Decodes a handle the session issued earlier; the cast throws if the handle refers to
            // something other than a Type.
            m_type = (Type)m_session.DecodeHandle(reader.ReadIntPtr());
            m_dataBuffer.Close();
        }

        public override void Execute()
        {
            m_assm = m_type.Assembly;
            // FullName is null for some types, such as generic type parameters. There is no
            // try/catch, so any exception here goes to the caller instead of SerializeError.
            m_typeName = m_type.FullName;
        }

        public override void SerializeData()
        {
            UInt32 totalSize = 0;
            // Output layout is a pointer-sized assembly handle then the UTF-8 type name; the
            // handle can be passed on to ReflectAssemblyTask.
            totalSize += (uint)Marshal.SizeOf(typeof(IntPtr));
            totalSize += SolvoMexBufferAccessor.GetSerializedUTF8StrSize(m_typeName);
            m_dataBuffer.Alloc(totalSize);
            SolvoMexBufferWriter writer = new SolvoMexBufferWriter(m_dataBuffer);

            writer.WriteIntPtr(m_session.GetHandle(m_assm));
            writer.WriteUTF8String(m_typeName);
        }

        private Type m_type;
        private Assembly m_assm;
        private string m_typeName;
    }
}
