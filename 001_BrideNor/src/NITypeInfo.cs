/*
 * Plain property bags describing types and members for interop. TypeInfo describes a type, and
 * ParamInfo, MethInfo, EventInfoStruct and PropInfo describe members built on it. EnumInfo lists
 * an enum's names and values. They hold no logic and check nothing, so counts and array lengths
 * agree only if whoever fills them keeps them so.
 */
using System;
using System.Reflection;

namespace BrideNor
{
    public class EnumInfo
    {
        public String typeName { get; set; }
        public int numEnums { get; set; }

        /// <summary>
        /// Parallel arrays: entry i of nameArray names the value at entry i of valueArray. numEnums
        /// is a separate count and is not tied to their lengths.
        /// </summary>
        public String[] nameArray { get; set; }
        public Int64[] valueArray { get; set; }

        public UInt32 typeSize { get; set; }    // 1, 2, 4 or 8

    }

    public class TypeInfo
    {
        public int Flags { get; set; }
        public string TypeName { get; set; }
        public string TypeFQN { get; set; }
        public string TypeAssembly { get; set; } // The name of the loaded assembly e.g., "Newtonsoft.Json"
        public string TypeAssemblyPath { get; set; } // The path on-disc to the assembly
        public string ElementTypeName { get; set; }
        public string ElementTypeAssembly { get; set; }
        /// <summary>
        /// Array rank of the described type; ElementTypeName and ElementTypeAssembly name its
        /// element type.
        /// </summary>
        public int ArrDim { get; set; }
        public NIStdType Type { get; set; }
        public EnumInfo EnumInfo { get; set; }
    }

    public class ParamInfo
    {
        public int Flags { get; set; }
        public string ParamName { get; set; }
        public TypeInfo ParamType { get; set; }
    }

    public class MethInfo
    {
        public int Flags { get; set; }
        /// <summary>
        /// NumParams and NumOptionalParams are stored apart from ParamList and are not checked
        /// against its length.
        /// </summary>
        public int NumParams { get; set; }
        public int NumOptionalParams { get; set; }
        public string MethHelp { get; set; }
        public string MethName { get; set; }
        public ParamInfo[] ParamList { get; set; }
    }

    public class EventInfoStruct
    {
        public int Flags { get; set; }
        public int NumParams { get; set; }
        public int NumOptionalParams { get; set; }
        public string EventHelp { get; set; }
        public string EventName { get; set; }
        public ParamInfo[] ParamList { get; set; }
    }

    public class PropInfo
    {
        public int Flags { get; set; }
        public string PropName { get; set; }
        public TypeInfo PropType { get; set; }
    }
}
