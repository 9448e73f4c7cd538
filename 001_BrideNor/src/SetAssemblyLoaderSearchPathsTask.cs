/*
 * Replaces AssemblyLoader's search paths with a list received from the native side and makes sure
 * the runtime's own directory is included; it has only the out-of-process methods.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace BrideNor
{
    public class SetAssemblyLoaderSearchPathsTask : DNCoreInteropExecutableTask
    {
        private List<string> m_paths;

        public SetAssemblyLoaderSearchPathsTask(IDNCoreSession session) : base(session)
        {
            ;
        }

        public override void DeserializeData()
        {
            ISolvoMexBufferReader reader = new SolvoMexBufferReader(m_dataBuffer);
            // Input layout is a 32-bit count then that many UTF-8 strings; after Execute, a count
            // of 0 leaves the list holding only the runtime directory.
            uint pathCount = reader.ReadUInt32();
            m_paths = new List<string>();
            for (uint i = 0; i < pathCount; i++)
            {
                m_paths.Add(reader.ReadUTF8String());
            }
            m_dataBuffer.Close();
        }

        public override void Execute()
        {
            // If the directory the CLR is running from isn't in the search path already,
            // add it.
            string clrPath = System.Runtime.InteropServices.RuntimeEnvironment.GetRuntimeDirectory();
            // This is an exact, case-sensitive string match, so the same directory written
            // differently, e.g. without its trailing separator, is added a second time.
            if (m_paths.Find(x => x == clrPath) == null)
            {
                m_paths.Add(clrPath);
            }
            // Replaces the shared list used by every later load.
            AssemblyLoader.SearchPaths = m_paths;
        }

        public override void SerializeData()
        {
            // don't go anywhere, send a dummy int
            m_dataBuffer.Alloc(sizeof(int));
            SolvoMexBufferWriter writer = new SolvoMexBufferWriter(m_dataBuffer);
            writer.WriteInt32(0);
        }
    }
}
