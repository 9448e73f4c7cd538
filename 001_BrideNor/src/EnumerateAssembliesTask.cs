/*
 * Lists the .dll files in the loader's search folders that yield an assembly name, and replies
 * with each one's full name and path. DeserializeData closes the buffer without reading from it
 * and copies the search folders from AssemblyLoader. Execute scans the top level of each folder
 * and collects AssemblyDef pairs. SerializeData first sizes the reply, then writes a count
 * followed by a name string and a path string for each assembly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security;

namespace BrideNor
{
    /// <summary>
    /// Pairs an assembly's full display name with the file it was read from;
    /// GetReferencedAssembliesTask uses it for its reply too.
    /// </summary>
    internal struct AssemblyDef
    {
        public string fqAssemblyName;
        public string assemblyPath;

        public AssemblyDef(string fqAssemblyName, string assemblyPath)
        {
            this.fqAssemblyName = fqAssemblyName;
            this.assemblyPath = assemblyPath;
        }
    }

    public class EnumerateAssembliesTask : DNCoreInteropExecutableTask
    {
        private List<string> m_searchFolderPaths = new List<string>();
        private List<AssemblyDef> m_assemblyDefs = new List<AssemblyDef>();

        public override void DeserializeData()
        {
            m_dataBuffer.Close();
            //Get the Search Path
            m_searchFolderPaths = AssemblyLoader.SearchPaths;
        }

        /// <summary>
        /// Returns true when AssemblyName.GetAssemblyName can read a name from the file. Any
        /// exception, such as one for a DLL with no assembly metadata, makes it return false and
        /// leaves fqAssemblyName null.
        /// </summary>
        private bool IsDotNetCoreAssembly(string assemblyPath, out string fqAssemblyName)
        {
            fqAssemblyName = null;
            try
            {
                AssemblyName assemblyName = AssemblyName.GetAssemblyName(assemblyPath);
                fqAssemblyName = assemblyName.FullName;
                return true;
            }
            catch (Exception)
            {
            }

            return false;
        }

        public override void Execute()
        {
            try
            {
                // An exception from any folder, such as a missing directory, stops the whole scan,
                // and assemblies found before it stay in m_assemblyDefs.
                foreach (string path in m_searchFolderPaths)
                {
                    // Search current folder for managed assemblies
                    string[] fileEntries = Directory.GetFiles(path, "*.dll");
                    foreach (string fileName in fileEntries)
                    {
                        string fqAssemblyName;
                        if (IsDotNetCoreAssembly(fileName, out fqAssemblyName))
                        {
                            m_assemblyDefs.Add(new AssemblyDef(fqAssemblyName, fileName));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                SerializeError(ex, ExceptionToError.GetErrorFromException(ex));
            }
        }

        public override void SerializeData()
        {
            //Assemblies count
            uint dataSize = 0;
            // The buffer is sized exactly before writing: 4 bytes for the count plus the
            // serialized size of each name and path. With two assemblies that is 4 plus four
            // string sizes.
            dataSize += (uint)Marshal.SizeOf(typeof(Int32));
            for (int i = 0; i < m_assemblyDefs.Count; i++)
            {
                //assembly name len
                dataSize += SolvoMexBufferAccessor.GetSerializedUTF8StrSize(m_assemblyDefs[i].fqAssemblyName);

                //assembly fileName len
                dataSize += SolvoMexBufferAccessor.GetSerializedUTF8StrSize(m_assemblyDefs[i].assemblyPath);
            }
            m_dataBuffer.Alloc(dataSize);
            ISolvoMexBufferWriter writer = new SolvoMexBufferWriter(m_dataBuffer);
            // The write order must match the sizing pass above: the count first, then a name
            // followed by its path for each entry.
            writer.WriteInt32(m_assemblyDefs.Count());
            for (int i = 0; i < m_assemblyDefs.Count; i++)
            {
                // write assembly name;
                writer.WriteUTF8String(m_assemblyDefs[i].fqAssemblyName);
                // write assembly fileName;
                writer.WriteUTF8String(m_assemblyDefs[i].assemblyPath);
            }
        }

        public EnumerateAssembliesTask(IDNCoreSession session) : base(session)
        {
        }
    }
}
