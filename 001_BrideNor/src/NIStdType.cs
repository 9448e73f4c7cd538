/*
 * Describes the primitive and composite value types that cross the interop boundary as small
 * descriptor objects. Each concrete descriptor reports its ID and the .NET Type it maps to, and
 * dispatches itself to an INIStdTypeVisitor, so callers can branch by kind without type tests. An
 * array holds one element descriptor and a dimension count, from which its .NET array type is
 * built. A cluster holds an ordered list of element descriptors.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace BrideNor
{
    public abstract class NIStdType
    {
        /// <summary>
        /// Explicit codes for each kind. kInvalid is 0, so default(ID) and an unassigned ID field
        /// both read as invalid.
        /// </summary>
        public enum ID
        {
            kInvalid = 0,
            kVoid = 1,
            kBool = 2,
            kInt8 = 3,
            kInt16 = 4,
            kInt32 = 5,
            kInt64 = 6,
            kUInt8 = 7,
            kUInt16 = 8,
            kChar = 9,
            kUInt32 = 10,
            kUInt64 = 11,
            kFloat32 = 12,
            kFloat64 = 13,
            kIntPtr = 14,
            kUIntPtr = 15,
            kString = 16,
            kBlob = 17,
            kArray = 18,
            kStruct = 19,
            kCluster = 20,
            kDateTime = 21,
            kCustomType = 22
        }

        public abstract ID GetID();

        /// <summary>
        /// Double dispatch: each override calls visitor.Visit(this), and because this is statically
        /// the subclass there, the compiler picks the matching overload.
        /// </summary>
        public abstract void AcceptVisitor(INIStdTypeVisitor visitor);

        /// <summary>
        /// Declared without new or override, so it hides object.GetType. Called through an
        /// NIStdType reference it returns m_type, the mapped .NET type, not the descriptor's own
        /// class. Called through an object reference it still returns the descriptor's runtime
        /// class.
        /// </summary>
        public Type GetType()
        {
            return m_type;
        }

        /// <summary>
        /// The .NET type a value of this kind maps to, set by each constructor. It stays null for
        /// NIStdArray_t until SetElemType runs, and NIStdStruct_t never sets it.
        /// </summary>
        protected Type m_type;
    }

    /// <summary>
    /// Maps to System.Void, for a value that carries no data.
    /// </summary>
    public class NIStdVoid_t : NIStdType
    {
        public NIStdVoid_t()
        {
            m_type = typeof(void);
        }

        public override void AcceptVisitor(INIStdTypeVisitor visitor)
        {
            visitor.Visit(this);
        }

        public override ID GetID()
        {
            return ID.kVoid;
        }
    }

    /// <summary>
    /// Signed 8-bit maps to sbyte and unsigned 8-bit to Byte. The other integer descriptors follow
    /// the same pattern at their own widths.
    /// </summary>
    public class NIStdInt8_t : NIStdType
    {
        public NIStdInt8_t()
        {
            m_type = typeof(sbyte);
        }

        public override void AcceptVisitor(INIStdTypeVisitor visitor)
        {
            visitor.Visit(this);
        }

        public override ID GetID()
        {
            return ID.kInt8;
        }
    }

    public class NIStdUInt8_t : NIStdType
    {
        public NIStdUInt8_t()
        {
            m_type = typeof(Byte);
        }

        public override void AcceptVisitor(INIStdTypeVisitor visitor)
        {
            visitor.Visit(this);
        }

        public override ID GetID()
        {
            return ID.kUInt8;
        }
    }

    public class NIStdInt16_t : NIStdType
    {
        public NIStdInt16_t()
        {
            m_type = typeof(Int16);
        }

        public override void AcceptVisitor(INIStdTypeVisitor visitor)
        {
            visitor.Visit(this);
        }

        public override ID GetID()
        {
            return ID.kInt16;
        }
    }

    public class NIStdUInt16_t : NIStdType
    {
        public NIStdUInt16_t()
        {
            m_type = typeof(UInt16);
        }

        public override void AcceptVisitor(INIStdTypeVisitor visitor)
        {
            visitor.Visit(this);
        }

        public override ID GetID()
        {
            return ID.kUInt16;
        }
    }

    /// <summary>
    /// Maps to the 16-bit UTF-16 System.Char, with its own code kChar rather than sharing kUInt16.
    /// </summary>
    public class NIStdChar_t : NIStdType
    {
        public NIStdChar_t()
        {
            m_type = typeof(Char);
        }

        public override void AcceptVisitor(INIStdTypeVisitor visitor)
        {
            visitor.Visit(this);
        }

        public override ID GetID()
        {
            return ID.kChar;
        }
    }

    public class NIStdInt32_t : NIStdType
    {
        public NIStdInt32_t()
        {
            m_type = typeof(Int32);
        }

        public override void AcceptVisitor(INIStdTypeVisitor visitor)
        {
            visitor.Visit(this);
        }

        public override ID GetID()
        {
            return ID.kInt32;
        }
    }

    public class NIStdUInt32_t : NIStdType
    {
        public NIStdUInt32_t()
        {
            m_type = typeof(UInt32);
        }

        public override void AcceptVisitor(INIStdTypeVisitor visitor)
        {
            visitor.Visit(this);
        }

        public override ID GetID()
        {
            return ID.kUInt32;
        }
    }

    public class NIStdInt64_t : NIStdType
    {
        public NIStdInt64_t()
        {
            m_type = typeof(Int64);
        }

        public override void AcceptVisitor(INIStdTypeVisitor visitor)
        {
            visitor.Visit(this);
        }

        public override ID GetID()
        {
            return ID.kInt64;
        }
    }

    public class NIStdUInt64_t : NIStdType
    {
        public NIStdUInt64_t()
        {
            m_type = typeof(UInt64);
        }

        public override void AcceptVisitor(INIStdTypeVisitor visitor)
        {
            visitor.Visit(this);
        }

        public override ID GetID()
        {
            return ID.kUInt64;
        }
    }

    /// <summary>
    /// Single and Double map to IEEE 754 32-bit and 64-bit floats.
    /// </summary>
    public class NIStdFloat32_t : NIStdType
    {
        public NIStdFloat32_t()
        {
            m_type = typeof(Single);
        }

        public override void AcceptVisitor(INIStdTypeVisitor visitor)
        {
            visitor.Visit(this);
        }

        public override ID GetID()
        {
            return ID.kFloat32;
        }
    }

    public class NIStdFloat64_t : NIStdType
    {
        public NIStdFloat64_t()
        {
            m_type = typeof(Double);
        }

        public override void AcceptVisitor(INIStdTypeVisitor visitor)
        {
            visitor.Visit(this);
        }

        public override ID GetID()
        {
            return ID.kFloat64;
        }
    }

    public class NIStdBool_t : NIStdType
    {
        public NIStdBool_t()
        {
            m_type = typeof(bool);
        }

        public override void AcceptVisitor(INIStdTypeVisitor visitor)
        {
            visitor.Visit(this);
        }

        public override ID GetID()
        {
            return ID.kBool;
        }
    }

    /// <summary>
    /// Maps to IntPtr, whose width follows the process: 4 bytes in a 32-bit process, 8 in a 64-bit
    /// one.
    /// </summary>
    public class NIStdIntPtr_t : NIStdType
    {
        public NIStdIntPtr_t()
        {
            m_type = typeof(IntPtr);
        }

        public override void AcceptVisitor(INIStdTypeVisitor visitor)
        {
            visitor.Visit(this);
        }

        public override ID GetID()
        {
            return ID.kIntPtr;
        }
    }

    public class NIStdString_t : NIStdType
    {
        public NIStdString_t()
        {
            m_type = typeof(String);
        }

        public override void AcceptVisitor(INIStdTypeVisitor visitor)
        {
            visitor.Visit(this);
        }

        public override ID GetID()
        {
            return ID.kString;
        }
    }

    /// <summary>
    /// Array descriptor whose .NET type is derived from an element descriptor and a rank. Call
    /// SetNumDims before SetElemType: SetElemType reads m_numDims once to build m_type, and a later
    /// SetNumDims does not rebuild it.
    /// </summary>
    public class NIStdArray_t : NIStdType
    {
        public NIStdArray_t()
        {
            // No array type can be built until the element type is known, so m_type stays null
            // until SetElemType.
            m_type = null;
        }

        public override void AcceptVisitor(INIStdTypeVisitor visitor)
        {
            visitor.Visit(this);
        }

        public override ID GetID()
        {
            return ID.kArray;
        }

        public NIStdType GetElemType()
        {
            return m_elemType;
        }

        public UInt32 GetNumDims()
        {
            return m_numDims;
        }

        public void SetElemType(NIStdType elemType)
        {
            m_elemType = elemType;
            // A rank above 1 builds a multidimensional array, and 0 or 1 builds a one-dimensional
            // vector. With an Int32 element, 2 dims gives int[,] and 1 or 0 dims gives int[]. The
            // element descriptor's GetType must already return a type here, so a nested array
            // descriptor needs its own SetElemType called first.
            if(m_numDims > 1)
                m_type = m_elemType.GetType().MakeArrayType((int)m_numDims);
            else
                m_type = m_elemType.GetType().MakeArrayType();
        }

        public void SetNumDims(UInt32 numDims)
        {
            m_numDims = numDims;
        }


        protected NIStdType m_elemType;
        protected UInt32 m_numDims;

        public NativeCallbacks.GetDNCoreObjectCb_t GetDNCoreObjectCb;
        public NativeCallbacks.GetDNCoreObjectPtrCb_t GetDNCoreObjectPtrCb;
        public IntPtr m_pSession;
    }

    /// <summary>
    /// Struct descriptor with ID kStruct but no mapped type, since m_type stays null, and no
    /// visitor support.
    /// </summary>
    public class NIStdStruct_t : NIStdType
    {
        public NIStdStruct_t()
        {
        }

        public override void AcceptVisitor(INIStdTypeVisitor visitor)
        {
            // INIStdTypeVisitor has no struct overload, so visiting a struct descriptor always
            // throws here.
            throw new NotSupportedException();
        }

        public override ID GetID()
        {
            return ID.kStruct;
        }
    }


    /// <summary>
    /// Cluster descriptor: an ordered group of element descriptors mapped to OrderedDictionary,
    /// whose entries keep insertion order and can be reached by key or by index.
    /// </summary>
    public class NIStdCluster_t : NIStdType
    {
        /// <summary>
        /// Chains to the parameterless constructor first so m_type is set, then stores the element
        /// list.
        /// </summary>
        public NIStdCluster_t(NIStdType[] elemTypes)
            : this()
        {
            SetElemTypes(elemTypes);
        }
        public NIStdCluster_t()
        {
            m_type = typeof(OrderedDictionary);
        }

        public override void AcceptVisitor(INIStdTypeVisitor visitor)
        {
            visitor.Visit(this);
        }

        public override ID GetID()
        {
            return ID.kCluster;
        }

        public NIStdType[] GetElemTypes()
        {
            return m_elemTypes;
        }

        public void SetElemTypes(NIStdType[] elemTypes)
        {
            // Stores the caller's array reference, not a copy, so later changes to that array show
            // through GetElemTypes. Null is stored as is.
            m_elemTypes = elemTypes;
        }


        protected NIStdType[] m_elemTypes;
    }

    public class NIStdDateTime_t : NIStdType
    {
        public NIStdDateTime_t()
        {
            m_type = typeof(DateTime);
        }

        public override void AcceptVisitor(INIStdTypeVisitor visitor)
        {
            visitor.Visit(this);
        }

        public override ID GetID()
        {
            return ID.kDateTime;
        }

    }

    /// <summary>
    /// Abstract base for user-defined kinds. Subclasses supply GetID and AcceptVisitor, and a
    /// visitor.Visit(this) inside a subclass resolves to the NICustomType overload.
    /// </summary>
    public abstract class NICustomType : NIStdType
    {
    }

}
