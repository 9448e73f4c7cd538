/*
 * Turns a session handle, or in process the object itself, back into an Assembly and returns its
 * full name and file location.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace BrideNor
{
    public class ReflectAssemblyTask : DNCoreInteropExecutableTask
    {
        [return: MarshalAs(UnmanagedType.I4)]
        public static int ReflectAssembly([In][MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(BrideNor.DNCoreEntityMarshaler))] Assembly assm,
                                          [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(BrideNor.StringMarshaler))] out string name)
        {
            ReflectAssemblyTask task = new ReflectAssemblyTask(InProcessDNCoreSession.GetInstance());
            // The in-process call returns only the name; the location is computed but goes only to
            // the out-of-process output.
            task.m_assm = assm;
            task.Execute();

            name = task.m_name;

            return 0;
        }

        public ReflectAssemblyTask(IDNCoreSession session) : base(session)
        {
        }

        public override void DeserializeData()
        {
            ISolvoMexBufferReader reader = new SolvoMexBufferReader(m_dataBuffer);
            // The handle must be one the session issued for an Assembly, e.g. by LoadAssemblyTask;
            // anything else fails the cast.
            m_assm = (Assembly)m_session.DecodeHandle(reader.ReadIntPtr());
            m_dataBuffer.Close();
        }

        public override void Execute()
        {
            // There is no try/catch, so an exception here reaches the caller rather than
            // SerializeError. Location is an empty string for an assembly loaded from bytes.
            m_name = m_assm.FullName;
            m_path = m_assm.Location;
        }

        public override void SerializeData()
        {
            UInt32 totalSize = 0;
            // Output layout is the UTF-8 full name then the UTF-8 location.
            totalSize += SolvoMexBufferAccessor.GetSerializedUTF8StrSize(m_name);
            totalSize += SolvoMexBufferAccessor.GetSerializedUTF8StrSize(m_path);
            m_dataBuffer.Alloc(totalSize);
            SolvoMexBufferWriter writer = new SolvoMexBufferWriter(m_dataBuffer);

            writer.WriteUTF8String(m_name);
            writer.WriteUTF8String(m_path);
        }

        private Assembly m_assm;
        private string m_name;
        private string m_path;
    }
}
