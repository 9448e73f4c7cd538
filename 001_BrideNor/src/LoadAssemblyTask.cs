/*
 * Loads an assembly through AssemblyLoader by name, plus a path when out of process. In process it
 * hands back the loaded object; out of process it returns a session handle plus the assembly's
 * resolved name and location.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace BrideNor
{
    public class LoadAssemblyTask : DNCoreInteropExecutableTask
    {
        [return: MarshalAs(UnmanagedType.I4)]
        public static int LoadAssembly([In][MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(BrideNor.StringMarshaler))] string name,
                                       [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(BrideNor.DNCoreEntityMarshaler))] out Assembly assm)
        {
            LoadAssemblyTask task = new LoadAssemblyTask(InProcessDNCoreSession.GetInstance());
            // Only the name is set here; the path stays null for the in-process call.
            task.m_assmName = name;

            task.Execute();

            assm = task.m_assm;

            return 0;
        }

        public LoadAssemblyTask(IDNCoreSession session) : base(session)
        {
        }

        public override void DeserializeData()
        {
            ISolvoMexBufferReader reader = new SolvoMexBufferReader(m_dataBuffer);
            m_assmName = reader.ReadUTF8String();
            // Input layout is the UTF-8 name then the UTF-8 path.
            m_assmPath = reader.ReadUTF8String();
            m_dataBuffer.Close();
        }

        public override void Execute()
        {
            try
            {
                m_assm = AssemblyLoader.LoadAssembly(m_assmName, m_assmPath, out m_assmLoadErrors);

                // On success the requested name and path are replaced by the loaded assembly's
                // full name and location, so the caller sees what was actually loaded.
                if (m_assm != null)
                {
                    m_assmName = m_assm.FullName;
                    m_assmPath = m_assm.Location;
                }
            }
            catch (Exception e)
            {
                // m_assm stays null when loading throws, so SerializeData then writes a zero
                // handle.
                SerializeError(e, ExceptionToError.GetErrorFromException(e));
            }
        }

        public override void SerializeData()
        {
            UInt32 totalSize = 0;
            // Output layout is a pointer-sized handle (8 bytes in a 64-bit process), then the name
            // and path strings. The handle comes from the session so later tasks can turn it back
            // into this Assembly with DecodeHandle.
            totalSize += (uint)Marshal.SizeOf(typeof(IntPtr));
            totalSize += SolvoMexBufferAccessor.GetSerializedUTF8StrSize(m_assmName);
            totalSize += SolvoMexBufferAccessor.GetSerializedUTF8StrSize(m_assmPath);

            m_dataBuffer.Alloc(totalSize);
            SolvoMexBufferWriter writer = new SolvoMexBufferWriter(m_dataBuffer);
            if (m_assm != null)
            {
                writer.WriteIntPtr(m_session.GetHandle(m_assm));
            }
            else
            {
                writer.WriteIntPtr(IntPtr.Zero);
            }
            writer.WriteUTF8String(m_assmName);
            writer.WriteUTF8String(m_assmPath);
        }

        private string m_assmName;
        private string m_assmPath;
        private string m_assmLoadErrors;
        private Assembly m_assm;
    }
}
