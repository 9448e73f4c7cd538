/*
 * Loads one assembly named in the request and replies with the full name and location of each
 * assembly it references. DeserializeData reads a name string and a path string. Execute loads the
 * assembly, then loads each reference through a temporary AssemblyLoader whose dependent search
 * path is the main assembly's folder. SerializeData writes a count followed by name/path pairs, in
 * the same layout EnumerateAssembliesTask uses.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace BrideNor
{
    public class GetReferencedAssembliesTask : DNCoreInteropExecutableTask
    {
        private List<AssemblyDef> m_assemblyDefs = new List<AssemblyDef>();
        private String m_assmName;
        private String m_assmPath;

        public override void DeserializeData()
        {
            ISolvoMexBufferReader reader = new SolvoMexBufferReader(m_dataBuffer);
            m_assmName = reader.ReadUTF8String();
            m_assmPath = reader.ReadUTF8String();
            m_dataBuffer.Close();
        }

        public override void Execute()
        {
            try
            {
                String assemblyFilePath;
                Assembly assm = AssemblyLoader.LoadAssembly(m_assmName, m_assmPath, out assemblyFilePath, null);
                if (assm != null)
                {
                    AssemblyName[] assemblies = assm.GetReferencedAssemblies();
                    using (AssemblyLoader assemblyLoader = new AssemblyLoader())
                    {
                        // Adding the main assembly's directory lets references that sit beside it
                        // be found; the loader is disposed when the loop ends.
                        assemblyLoader.DependentSearchPaths.Add(Path.GetDirectoryName(assm.Location));

                        for (int i = 0; i < assemblies.Length; i++)
                        {
                            Assembly referedAssm = AssemblyLoader.LoadAssembly(assemblies[i].FullName, null, out assemblyFilePath, assemblyLoader);
                            // One unresolved reference ends the task with a file-not-found error,
                            // and the references after it are not tried.
                            if (referedAssm == null)
                            {
                                this.SerializeError(new FileNotFoundException(), PriviDorInternalError.kFileNotFoundError);
                                return;
                            }

                            m_assemblyDefs.Add(new AssemblyDef(referedAssm.FullName, referedAssm.Location));
                        }
                    }
                }
                else
                {
                    // When the requested assembly cannot be loaded, the task reports
                    // file-not-found instead of an empty list.
                    this.SerializeError(new FileNotFoundException(), PriviDorInternalError.kFileNotFoundError);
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
            // Reply size is 4 bytes for the count plus the serialized size of each name and path;
            // it must match the writes below.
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
            writer.WriteInt32(m_assemblyDefs.Count);
            for (int i = 0; i < m_assemblyDefs.Count; i++)
            {
                // write assembly name;
                writer.WriteUTF8String(m_assemblyDefs[i].fqAssemblyName);
                // write assembly fileName;
                writer.WriteUTF8String(m_assemblyDefs[i].assemblyPath);
            }
        }

        public GetReferencedAssembliesTask(IDNCoreSession session) : base(session)
        {
        }
    }
}
