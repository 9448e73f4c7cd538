/*
 * Translates between .NET Type objects and NIStdType descriptors. NIStdTypeFromType maps a runtime
 * type to a descriptor, TypeFromNIStdType maps a descriptor back, and NIStdTypeFromID and
 * TypeFromNIStdTypeID work from a bare numeric ID. Primitives, string and DateTime map to fixed
 * standard descriptors, single-level arrays to NIStdArray_t with a rank and an element descriptor,
 * enums to DNCoreEnum_t, and every other type to DNCoreObject_t carrying the Type. The custom IDs
 * are cast into the NIStdType.ID numbering so one switch covers both. GetIndicesRowMajor
 * enumerates every index tuple of an array of any rank.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace BrideNor
{
    /// @ingroup prividor_host
    public abstract class DNCoreInteropType : NICustomType
    {

        /// <summary>
        /// These explicit values share the NIStdType.ID number space through casts in the switches
        /// below. A value must therefore not equal any standard ID, and changing one changes which
        /// descriptor a received ID maps to.
        /// </summary>
        public enum ID : int
        {
            // 0-19 Std
            // see NIStdType

            kDNCoreEntity           = 22,
            kDNCoreObject           = 23,
            kDNCoreAssembly         = 24,
            kDNCoreType             = 25,
            kDNCoreConstructor      = 26,
            kDNCoreMethod           = 27,
            kDNCoreProperty         = 28,
            kDNCoreClass            = 29,
            kDNCoreInterface        = 30,
            kDNCoreDelegate         = 31,
            kDNCoreEnum             = 32
        }

        /// <summary>
        /// Creates a fresh, empty descriptor for an ID. An array descriptor has no rank or element
        /// type yet, and a DNCoreObject_t or DNCoreEnum_t has a null type until SetType is called.
        /// Of the custom IDs, only kDNCoreObject and kDNCoreEnum are handled; every other unlisted
        /// ID throws NotImplementedException.
        /// </summary>
        public static NIStdType NIStdTypeFromID(NIStdType.ID typeID)
        {
            NIStdType retVal;
            switch (typeID)
            {
                case NIStdType.ID.kVoid:
                    retVal = new NIStdVoid_t();
                    break;
                case NIStdType.ID.kInt8:
                    retVal = new NIStdInt8_t();
                    break;
                case NIStdType.ID.kUInt8:
                    retVal = new NIStdUInt8_t();
                    break;
                case NIStdType.ID.kInt16:
                    retVal = new NIStdInt16_t();
                    break;
                case NIStdType.ID.kUInt16:
                    retVal = new NIStdUInt16_t();
                    break;
                case NIStdType.ID.kChar:
                    retVal = new NIStdChar_t();
                    break;
                case NIStdType.ID.kInt32:
                    retVal = new NIStdInt32_t();
                    break;
                case NIStdType.ID.kUInt32:
                    retVal = new NIStdUInt32_t();
                    break;
                case NIStdType.ID.kInt64:
                    retVal = new NIStdInt64_t();
                    break;
                case NIStdType.ID.kUInt64:
                    retVal = new NIStdUInt64_t();
                    break;
                case NIStdType.ID.kFloat32:
                    retVal = new NIStdFloat32_t();
                    break;
                case NIStdType.ID.kFloat64:
                    retVal = new NIStdFloat64_t();
                    break;
                case NIStdType.ID.kBool:
                    retVal = new NIStdBool_t();
                    break;
                case NIStdType.ID.kIntPtr:
                    retVal = new NIStdIntPtr_t();
                    break;
                case NIStdType.ID.kArray:
                    retVal = new NIStdArray_t();
                    break;
                case NIStdType.ID.kString:
                    retVal = new NIStdString_t();
                    break;
                case NIStdType.ID.kDateTime:
                    retVal = new NIStdDateTime_t();
                    break;
                case (NIStdType.ID)DNCoreInteropType.ID.kDNCoreObject:
                    retVal = new DNCoreObject_t();
                    break;
                case (NIStdType.ID)DNCoreInteropType.ID.kDNCoreEnum:
                    retVal = new DNCoreEnum_t();
                    break;
                default:
                    throw new NotImplementedException();
            }

            return retVal;
        }

        /// <summary>
        /// Each test checks for exact type identity, so an enum never matches its underlying
        /// integer type and reaches the IsEnum branch. Decimal, object and other unlisted types
        /// fall through to DNCoreObject_t.
        /// </summary>
        public static NIStdType NIStdTypeFromType(Type type)
        {
            if (typeof(void) == type)
            {
                return new NIStdVoid_t();
            }
            else if (typeof(SByte) == type)
            {
                return new NIStdInt8_t();
            }
            else if (typeof(Byte) == type)
            {
                return new NIStdUInt8_t();
            }
            else if (typeof(Int16) == type)
            {
                return new NIStdInt16_t();
            }
            else if (typeof(UInt16) == type)
            {
                return new NIStdUInt16_t();
            }
            else if (typeof(Char) == type)
            {
                return new NIStdChar_t();
            }
            else if (typeof(Int32) == type)
            {
                return new NIStdInt32_t();
            }
            else if (typeof(UInt32) == type)
            {
                return new NIStdUInt32_t();
            }
            else if (typeof(Int64) == type)
            {
                return new NIStdInt64_t();
            }
            else if (typeof(UInt64) == type)
            {
                return new NIStdUInt64_t();
            }
            else if (typeof(Single) == type)
            {
                return new NIStdFloat32_t();
            }
            else if (typeof(Double) == type)
            {
                return new NIStdFloat64_t();
            }
            else if (typeof(Boolean) == type)
            {
                return new NIStdBool_t();
            }
            else if (typeof(IntPtr) == type)
            {
                return new NIStdIntPtr_t();
            }
            else if (typeof(String) == type)
            {
                return new NIStdString_t();
            }
            else if (typeof(DateTime) == type)
            {
                return new NIStdDateTime_t();
            }
            else if (type.IsArray && !type.GetElementType().IsArray)
            {
                // Only arrays whose elements are not arrays take this branch. For example, int[,]
                // gives rank 2 with an NIStdInt32_t element, while a jagged int[][] skips it and
                // becomes a DNCoreObject_t holding int[][]. The element descriptor comes from a
                // recursive call, so an enum element yields a DNCoreEnum_t.
                NIStdType elemStdType = NIStdTypeFromType(type.GetElementType());
                NIStdArray_t arrayStdType = new NIStdArray_t();
                arrayStdType.SetNumDims((UInt32)type.GetArrayRank());
                arrayStdType.SetElemType(elemStdType);
                return arrayStdType;
            }
            else if (type.IsEnum)
            {
                // Enums get the enum descriptor, which keeps the Type so that GetTypeSize can
                // later read the size of its underlying type.
                DNCoreEnum_t enumStdType = new DNCoreEnum_t();
                enumStdType.SetType(type);
                return enumStdType;
            }
            else
            {
                DNCoreObject_t objectStdType = new DNCoreObject_t();
                objectStdType.SetType(type);
                return objectStdType;
            }
        }

        /// <summary>
        /// Reverses NIStdTypeFromType for the IDs that have a case here; any ID without a case
        /// throws NotImplementedException.
        /// </summary>
        public static Type TypeFromNIStdType(NIStdType stdType)
        {
            NIStdType.ID typeID = stdType.GetID();
            switch (typeID)
            {
                case NIStdType.ID.kVoid:
                    return typeof(void);

                case NIStdType.ID.kInt8:
                    return typeof(SByte);

                case NIStdType.ID.kUInt8:
                    return typeof(Byte);

                case NIStdType.ID.kInt16:
                    return typeof(Int16);

                case NIStdType.ID.kUInt16:
                    return typeof(UInt16);

                case NIStdType.ID.kInt32:
                    return typeof(Int32);

                case NIStdType.ID.kUInt32:
                    return typeof(UInt32);

                case NIStdType.ID.kInt64:
                    return typeof(Int64);

                case NIStdType.ID.kUInt64:
                    return typeof(UInt64);

                case NIStdType.ID.kFloat32:
                    return typeof(Single);

                case NIStdType.ID.kFloat64:
                    return typeof(Double);

                case NIStdType.ID.kChar:
                    return typeof(Char);

                case NIStdType.ID.kBool:
                    return typeof(Boolean);

                case NIStdType.ID.kIntPtr:
                    return typeof(IntPtr);

                case NIStdType.ID.kString:
                    return typeof(String);
                case NIStdType.ID.kDateTime:
                    return typeof(DateTime);

                case NIStdType.ID.kArray:
                    NIStdArray_t arrayStdType = (NIStdArray_t)stdType;
                    // MakeArrayType() yields a zero-based vector such as int[], while
                    // MakeArrayType(1) yields a distinct rank-1 multidimensional type, so rank 1
                    // must use the parameterless form. NumDims 2 with an Int32 element gives
                    // int[,].
                    if (arrayStdType.GetNumDims() > 1)
                        return TypeFromNIStdType(arrayStdType.GetElemType()).MakeArrayType((int)arrayStdType.GetNumDims());
                    return TypeFromNIStdType(arrayStdType.GetElemType()).MakeArrayType();

                case (NIStdType.ID)DNCoreInteropType.ID.kDNCoreObject:
                    // Returns the stored Type, which is null if SetType was never called, as on a
                    // descriptor from NIStdTypeFromID.
                    return ((DNCoreObject_t)stdType).m_type;

                default:
                    throw new NotImplementedException();
            }
        }
        // if this is an array, the UI DLM will callback with the element type
        public static Type TypeFromNIStdTypeID(NIStdType.ID typeID)
        {
            // Maps a bare ID to a Type. kDNCoreObject gives typeof(Object) because an ID carries
            // no concrete type, while kVoid, kIntPtr, kArray and every other unlisted ID throw
            // NotSupportedException.
            Type par_type;
            switch (typeID)
            {
                case NIStdType.ID.kInt8:
                    par_type = typeof(SByte);
                    break;
                case NIStdType.ID.kUInt8:
                    par_type = typeof(Byte);
                    break;
                case NIStdType.ID.kInt16:
                    par_type = typeof(Int16);
                    break;
                case NIStdType.ID.kUInt16:
                    par_type = typeof(UInt16);
                    break;
                case NIStdType.ID.kInt32:
                    par_type = typeof(Int32);
                    break;
                case NIStdType.ID.kUInt32:
                    par_type = typeof(UInt32);
                    break;
                case NIStdType.ID.kInt64:
                    par_type = typeof(Int64);
                    break;
                case NIStdType.ID.kUInt64:
                    par_type = typeof(UInt64);
                    break;
                case NIStdType.ID.kFloat32:
                    par_type = typeof(Single);
                    break;
                case NIStdType.ID.kFloat64:
                    par_type = typeof(Double);
                    break;
                case NIStdType.ID.kChar:
                    par_type = typeof(Char);
                    break;
                case NIStdType.ID.kBool:
                    par_type = typeof(Boolean);
                    break;
                case NIStdType.ID.kString:
                    par_type = typeof(String);
                    break;
                case NIStdType.ID.kDateTime:
                    par_type = typeof(DateTime);
                    break;
                case (NIStdType.ID)DNCoreInteropType.ID.kDNCoreObject:
                    par_type = typeof(Object);
                    break;
                default:
                    throw new System.NotSupportedException("Unsupported element type.");
            }
            return par_type;
        }

        /// <summary>
        /// Yields every index tuple of the array, with the last dimension changing fastest and each
        /// dimension starting at its own lower bound. For a 2x3 zero-based array the order is
        /// [0,0], [0,1], [0,2], [1,0], [1,1], [1,2]. As an iterator, nothing here runs until
        /// enumeration starts.
        /// </summary>
        public static IEnumerable<int[]> GetIndicesRowMajor(Array array)
        {
            // An empty array yields nothing; without this check the start indices would be yielded
            // although no element exists.
            if (array.Length == 0)
                yield break;

            int[] indices = new int[array.Rank];
            for (int i = 0; i < indices.Length; i++)
            {
                indices[i] = array.GetLowerBound(i);
            }

            while (true)
            {
                // A copy is yielded because the indices array keeps changing; yielding the array
                // itself would make every stored tuple show the latest values.
                yield return (int[])indices.Clone();

                // Odometer step: increment the last index, and when it passes its upper bound,
                // reset it and carry into the next index to the left. In a 2x3 array, after [0,2]
                // index 1 becomes 3 and is reset to 0, then index 0 becomes 1, giving [1,0]. After
                // [1,2], index 0 becomes 2, and since it is the first dimension the enumeration
                // ends.
                for (int i = indices.Length - 1; ; i--)
                {
                    indices[i]++;
                    if (indices[i] <= array.GetUpperBound(i))
                        break;

                    if (i == 0)
                        yield break;

                    indices[i] = array.GetLowerBound(i);
                }
            }
        }
    }

	/// @ingroup prividor_host
	public class DNCoreEntity_t : DNCoreInteropType
	{
        /// <summary>
        /// The visitor must be a DNCoreInteropTypeVisitor or the cast throws InvalidCastException;
        /// casting this to NICustomType selects the Visit overload for that type.
        /// </summary>
        public override void AcceptVisitor(INIStdTypeVisitor visitor)
        {
            ((DNCoreInteropTypeVisitor)visitor).Visit((NICustomType)this);
        }

		/// <summary>
		/// Reports the generic custom-type ID; the subclasses below override it with their own IDs.
		/// </summary>
		public override NIStdType.ID GetID()
		{
			return NIStdType.ID.kCustomType;
		}

        /// <summary>
        /// Protected, so only subclasses can create instances.
        /// </summary>
        protected DNCoreEntity_t()
        {
        }
    }

    public class DNCoreObject_t : DNCoreEntity_t
    {
        /// <summary>
        /// These two callbacks and the native session pointer are public and are not set by this
        /// class.
        /// </summary>
        public NativeCallbacks.GetDNCoreObjectCb_t GetDNCoreObjectCb;
        public NativeCallbacks.GetDNCoreObjectPtrCb_t GetDNCoreObjectPtrCb;
        public IntPtr m_pNativeSession;

        /// <summary>
        /// Passing this as DNCoreObject_t selects the Visit overload for that type at compile time,
        /// unlike the base class, which passes NICustomType.
        /// </summary>
        public override void AcceptVisitor(INIStdTypeVisitor visitor)
        {
            ((DNCoreInteropTypeVisitor)visitor).Visit(this);
        }

        public override NIStdType.ID GetID()
        {
            return (NIStdType.ID)DNCoreInteropType.ID.kDNCoreObject;
        }

        public void SetType(Type type)
		{
			m_type = type;
		}

        /// <summary>
        /// A new descriptor carries no type until SetType is called.
        /// </summary>
        public DNCoreObject_t()
		{
			m_type = null;
		}
    }

    public class DNCoreEnum_t : DNCoreObject_t
    {
        /// <summary>
        /// Overridden so the visitor receives this as a DNCoreEnum_t rather than as its base type.
        /// </summary>
        public override void AcceptVisitor(INIStdTypeVisitor visitor)
        {
            ((DNCoreInteropTypeVisitor)visitor).Visit(this);
        }

        public override NIStdType.ID GetID()
        {
            return (NIStdType.ID)DNCoreInteropType.ID.kDNCoreEnum;
        }

        /// <summary>
        /// Returns the byte size of the enum's underlying integer type, so an enum based on byte
        /// gives 1 and one with the default int base gives 4. m_type must be an enum type:
        /// Enum.GetUnderlyingType throws ArgumentNullException for null and ArgumentException for a
        /// non-enum.
        /// </summary>
        public UInt32 GetTypeSize()
        {
            return (UInt32)Marshal.SizeOf(Enum.GetUnderlyingType(m_type));
        }
    }

}
