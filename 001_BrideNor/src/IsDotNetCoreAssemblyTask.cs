/*
 * Reports whether a file path names a managed assembly and, if so, its full display name, using
 * AssemblyName.GetAssemblyName, which reads the file's metadata without loading it into the
 * process. The static entry point runs the check in process for a native caller through custom
 * marshalers. The instance methods serve the out-of-process path, reading the path from the data
 * buffer and writing the name and a flag back.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace BrideNor
{
    public class IsDotNetCoreAssemblyTask : DNCoreInteropExecutableTask
    {
        [return: MarshalAs(UnmanagedType.I4)]
        public static int IsDotNetCoreAssembly([In][MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(BrideNor.StringMarshaler))] string path,
                                               [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(BrideNor.DNCoreEntityMarshaler))] out string assm,
                                               [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(BrideNor.NumericMarshaler<byte>))] out byte isAssm)
        {
            IsDotNetCoreAssemblyTask task = new IsDotNetCoreAssemblyTask(InProcessDNCoreSession.GetInstance());
            task.m_assmPath = path;

            task.Execute();

            assm = task.m_assm;
            isAssm = task.m_isAssm;

            // Always 0; in process, failure reaches the caller only as isAssm 0 and a null name,
            // since the error buffer is null there and SerializeError just logs.
            return 0;
        }

        public IsDotNetCoreAssemblyTask(IDNCoreSession session) : base(session)
        {
        }

        public override void DeserializeData()
        {
            ISolvoMexBufferReader reader = new SolvoMexBufferReader(m_dataBuffer);
            m_assmPath = reader.ReadUTF8String();
            // Closes the input view; SerializeData later allocates the same buffer object for the
            // output.
            m_dataBuffer.Close();
        }

        public override void Execute()
        {
            try
            {
                AssemblyName name = AssemblyName.GetAssemblyName(m_assmPath);
                m_assm = name.FullName;
                m_isAssm = 1;
            }
            catch (Exception e)
            {
                // A file that is not an assembly typically throws BadImageFormatException, which
                // ExceptionToError turns into kBadImageFormat; a missing file gives
                // kFileNotFoundError.
                m_assm = null;
                m_isAssm = 0;
                SerializeError(e, ExceptionToError.GetErrorFromException(e));
            }
        }

        public override void SerializeData()
        {
            SolvoMexBufferWriter writer = new SolvoMexBufferWriter(m_dataBuffer);
            UInt32 totalSize = 0;
            string actualM_assm = (m_assm != null) ? m_assm : "";
            // The flag comes from whether a name exists rather than from m_isAssm, and a null name
            // is sent as an empty string; the layout is the UTF-8 name then one byte.
            byte actualM_isAssm = (byte)((m_assm != null) ? 1 : 0);
            totalSize += SolvoMexBufferAccessor.GetSerializedUTF8StrSize(actualM_assm);
            totalSize += (uint)Marshal.SizeOf(typeof(byte));

            m_dataBuffer.Alloc(totalSize);
            writer.WriteUTF8String(actualM_assm);
            writer.WriteByte(actualM_isAssm);
        }

        private string m_assmPath;
        private string m_assm;
        private byte m_isAssm;
    }
}
