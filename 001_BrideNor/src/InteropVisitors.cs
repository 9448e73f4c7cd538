/*
 * Defines native callback delegate signatures and two visitors over interop type descriptors. The
 * abstract base visitor holds a session and forwards handle lookups to it, and each subclass
 * overrides one Visit per descriptor kind. The size visitor totals the bytes a descriptor occupies
 * when serialized, measuring array element types with a fresh nested visitor. The deserialization
 * visitor reads the data that follows a type's ID from a buffer reader and fills in arrays,
 * objects and enums. It reads and wires native callback pointers only when the session is exactly
 * InProcessDNCoreSession.
 */
using System;
using System.Runtime.InteropServices;


namespace BrideNor
{
    //This class constitutes C#'s version of the native callbacks table.
    public class NativeCallbacks
    {
        /// <summary>
        /// Cdecl delegate for a native function that takes a native object pointer and hands back
        /// the matching managed object through DNCoreEntityMarshaler, returning a uint.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate uint GetDNCoreObjectCb_t([In, MarshalAs(UnmanagedType.SysInt)] IntPtr pIDNCoreObject,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(DNCoreEntityMarshaler))] out object obj);

        /// <summary>
        /// Reverse direction: given a session pointer, a type and an object, both marshaled by
        /// DNCoreEntityMarshaler, it yields a native object pointer through the out parameter.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate uint GetDNCoreObjectPtrCb_t([In, MarshalAs(UnmanagedType.SysInt)] IntPtr pSession,
            [In, MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(DNCoreEntityMarshaler))] Type type,
            [In, MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(DNCoreEntityMarshaler))] object obj,
            [MarshalAs(UnmanagedType.SysInt)] out IntPtr pIDNCoreObject);
    }

    public abstract class DNCoreInteropTypeVisitor: INIStdTypeVisitor
    {
        /// <summary>
        /// Set once by the constructor; every handle helper below goes through it.
        /// </summary>
        protected IDNCoreSession m_session;

        /// <summary>
        /// Not virtual, so subclasses cannot override it, and visiting a custom type always throws.
        /// </summary>
        public void Visit(NICustomType customType)
        {
            throw new NotImplementedException();
        }

        public abstract void Visit(NIStdVoid_t stdVoidT);
        public abstract void Visit(NIStdInt8_t stdInt8T);
        public abstract void Visit(NIStdUInt8_t stdUInt8T);
        public abstract void Visit(NIStdInt16_t stdInt16T);
        public abstract void Visit(NIStdUInt16_t stdUInt16T);
        public abstract void Visit(NIStdChar_t stdCharT);
        public abstract void Visit(NIStdInt32_t stdInt32T);
        public abstract void Visit(NIStdUInt32_t stdUInt32T);
        public abstract void Visit(NIStdInt64_t stdInt64T);
        public abstract void Visit(NIStdUInt64_t stdUInt64T);
        public abstract void Visit(NIStdFloat32_t stdFloat32T);
        public abstract void Visit(NIStdFloat64_t stdFloat64T);
        public abstract void Visit(NIStdBool_t stdBoolT);
        public abstract void Visit(NIStdIntPtr_t stdIntPtrT);
        public abstract void Visit(NIStdArray_t stdArrayT);
        public abstract void Visit(NIStdString_t stdStringT);
        public abstract void Visit(NIStdDateTime_t stdDateTimeT);
        public abstract void Visit(NIStdCluster_t stdClusterT);
        public abstract void Visit(DNCoreObject_t dnCoreObjT);
        public abstract void Visit(DNCoreEnum_t dnCoreEnumT);

        public DNCoreInteropTypeVisitor(IDNCoreSession session)
        {
            m_session = session;
        }

        protected IntPtr GetHandle(Object obj)
        {
            return m_session.GetHandle(obj);
        }

        /// <summary>
        /// Forwards to the session's GetEphemeralHandle; how that handle's lifetime differs from
        /// GetHandle's is up to the session.
        /// </summary>
        protected IntPtr GetEphemeralHandle(Object obj)
        {
            return m_session.GetEphemeralHandle(obj);
        }

        protected Object DecodeHandle(IntPtr handle)
        {
            return m_session.DecodeHandle(handle);
        }
    }

    /// <summary>
    /// m_size starts at zero and only grows, so reusing one instance for a second descriptor adds
    /// to the earlier total.
    /// </summary>
    public class TypeSerializationSizeVisitor: DNCoreInteropTypeVisitor
    {
        protected UInt32 m_size;

        /// <summary>
        /// Each scalar, string and DateTime descriptor contributes only its 2-byte type ID.
        /// </summary>
        public override void Visit(NIStdVoid_t stdVoidT)
        {
            m_size += sizeof(UInt16);
        }

        public override void Visit(NIStdInt8_t stdInt8T)
        {
            m_size += sizeof(UInt16);
        }

        public override void Visit(NIStdUInt8_t stdUInt8T)
        {
            m_size += sizeof(UInt16);
        }

        public override void Visit(NIStdInt16_t stdInt16T)
        {
            m_size += sizeof(UInt16);
        }

        public override void Visit(NIStdUInt16_t stdUInt16T)
        {
            m_size += sizeof(UInt16);
        }

        public override void Visit(NIStdChar_t stdCharT)
        {
            m_size += sizeof(UInt16);
        }

        public override void Visit(NIStdInt32_t stdInt32T)
        {
            m_size += sizeof(UInt16);
        }

        public override void Visit(NIStdUInt32_t stdUInt32T)
        {
            m_size += sizeof(UInt16);
        }

        public override void Visit(NIStdInt64_t stdInt64T)
        {
            m_size += sizeof(UInt16);
        }

        public override void Visit(NIStdUInt64_t stdUInt64T)
        {
            m_size += sizeof(UInt16);
        }

        public override void Visit(NIStdFloat32_t stdFloat32T)
        {
            m_size += sizeof(UInt16);
        }

        public override void Visit(NIStdFloat64_t stdFloat64T)
        {
            m_size += sizeof(UInt16);
        }

        public override void Visit(NIStdBool_t stdBoolT)
        {
            m_size += sizeof(UInt16);
        }

        public override void Visit(NIStdIntPtr_t stdIntPtrT)
        {
            m_size += sizeof(UInt16);
        }

        public override void Visit(NIStdArray_t stdArrayT)
        {
            //Fixed size part: NIStdType.ID, UInt32 num-dims
            m_size += sizeof(UInt16);
            // Example: an array of Int32 totals 2 (ID) + 4 (dims) + 2 (element ID) = 8 bytes.
            m_size += sizeof(UInt32);

            //Add size of elem type
            TypeSerializationSizeVisitor ssVisitor = new TypeSerializationSizeVisitor(m_session);
            // A separate visitor keeps the element's size apart from this total; for an array of
            // arrays of Int32 the result is 2 + 4 + (2 + 4 + 2) = 14.
            stdArrayT.GetElemType().AcceptVisitor(ssVisitor);
            m_size += ssVisitor.GetSize();
        }

        public override void Visit(NIStdString_t stdStringT)
        {
            m_size += sizeof(UInt16);
        }

        public override void Visit(NIStdDateTime_t stdDateTimeT)
        {
            m_size += sizeof(UInt16);
        }

        public override void Visit(NIStdCluster_t stdClusterT)
        {
            throw new NotImplementedException();
        }

        public override void Visit(DNCoreObject_t dnCoreObjT)
        {
            // Fixed part size: NIStdType.ID, IntPtr.
            m_size += sizeof(UInt16);
            // The pointer width follows the process, so an object descriptor is 10 bytes in a
            // 64-bit process and 6 in a 32-bit one.
            m_size += (UInt32)Marshal.SizeOf(typeof(IntPtr));
        }

        public override void Visit(DNCoreEnum_t dnCoreEnumT)
        {
            // Fixed part size: NIStdType.ID, IntPtr type handle, UInt32 elem size.
            m_size += sizeof(UInt16);
            m_size += (UInt32)Marshal.SizeOf(typeof(IntPtr));
            // On 64-bit this gives 2 + 8 + 4 = 14 bytes.
            m_size += sizeof(UInt32);
        }

        public TypeSerializationSizeVisitor(IDNCoreSession session): base(session)
        {
        }

        public UInt32 GetSize()
        {
            return m_size;
        }
    }

    /// <summary>
    /// Each Visit reads only the data that follows a type's ID, so the reader must already sit just
    /// past that ID, as the array case shows when it reads an element ID and then visits the
    /// element.
    /// </summary>
    public class TypeDeserializationVisitor: DNCoreInteropTypeVisitor
    {
        protected ISolvoMexBufferReader m_dataBufferReader;

        /// <summary>
        /// Types without extra data leave the reader where it is.
        /// </summary>
        public override void Visit(NIStdVoid_t stdVoidT)
        {
            // void types need no action.
        }

        public override void Visit(NIStdInt8_t stdInt8T)
        {
            // basic types need no action.
        }

        public override void Visit(NIStdUInt8_t stdUInt8T)
        {
            // basic types need no action.
        }

        public override void Visit(NIStdInt16_t stdInt16T)
        {
            // basic types need no action.
        }

        public override void Visit(NIStdUInt16_t stdUInt16T)
        {
            // basic types need no action.
        }

        public override void Visit(NIStdChar_t stdCharT)
        {
            // basic types need no action.
        }

        public override void Visit(NIStdInt32_t stdInt32T)
        {
            // basic types need no action.
        }

        public override void Visit(NIStdUInt32_t stdUInt32T)
        {
            // basic types need no action.
        }

        public override void Visit(NIStdInt64_t stdInt64T)
        {
            // basic types need no action.
        }

        public override void Visit(NIStdUInt64_t stdUInt64T)
        {
            // basic types need no action.
        }

        public override void Visit(NIStdFloat32_t stdFloat32T)
        {
            // basic types need no action.
        }

        public override void Visit(NIStdFloat64_t stdFloat64T)
        {
            // basic types need no action.
        }

        public override void Visit(NIStdBool_t stdBoolT)
        {
            // basic types need no action.
        }

        public override void Visit(NIStdIntPtr_t stdIntPtrT)
        {
            // basic types need no action.
        }

        public override void Visit(NIStdString_t stdStringT)
        {
            // basic types need no action.
        }

        public override void Visit(NIStdDateTime_t stdDateTimeT)
        {
            // basic types need no action.
        }

        public override void Visit(NIStdArray_t stdArrayT)
        {
            // Read fixed data part
            UInt32 numDims = m_dataBufferReader.ReadUInt32();
            // The element ID is stored as a 16-bit value and cast to NIStdType.ID before being
            // turned into a descriptor.
            NIStdType elemType = DNCoreInteropType.NIStdTypeFromID((NIStdType.ID)m_dataBufferReader.ReadInt16());

            //Visit the elem type
            elemType.AcceptVisitor(this);

            // Update NIStdArray data.
            stdArrayT.SetNumDims(numDims);
            // Reads follow a fixed order: dimension count, element ID, the element's own data, and
            // then, in-process only, a callback pointer. Visiting the element first consumes its
            // data so that the pointer read lands in the right place.
            stdArrayT.SetElemType(elemType);
            
            //Callbacks are unavailable over the Interop so we only propagate the entry point for in-process calls.
            if (typeof(InProcessDNCoreSession) == m_session.GetType())
            {
                // The exact-type check means the pointer is read only for an
                // InProcessDNCoreSession. Other sessions leave the reader unmoved, so the stream
                // must carry this pointer exactly in the in-process case.
                // GetDelegateForFunctionPointer throws ArgumentNullException for a zero pointer.
                stdArrayT.GetDNCoreObjectCb = Marshal.GetDelegateForFunctionPointer<NativeCallbacks.GetDNCoreObjectCb_t>(m_dataBufferReader.ReadIntPtr());
            }
        }

        public override void Visit(NIStdCluster_t stdClusterT)
        {
            // Clusters are not supported when deserializing either.
            throw new NotImplementedException();
        }

        public override void Visit(DNCoreObject_t dnCoreObjT)
        {
            //Update type handle
            dnCoreObjT.SetType((Type)DecodeHandle(m_dataBufferReader.ReadIntPtr()));

            //Callbacks are unavailable over the Interop so we only propagate the entry point for in-process calls.
            if (typeof(InProcessDNCoreSession) == m_session.GetType())
            {
                // Same in-process-only pointer rule as for arrays; here it follows the type
                // handle.
                dnCoreObjT.GetDNCoreObjectCb = Marshal.GetDelegateForFunctionPointer<NativeCallbacks.GetDNCoreObjectCb_t>(m_dataBufferReader.ReadIntPtr());
            }
        }

        /// <summary>
        /// An enum carries only a type handle in the stream, with no callback pointer.
        /// </summary>
        public override void Visit(DNCoreEnum_t dnCoreEnumT)
        {
            //Update type handle
            dnCoreEnumT.SetType((Type)DecodeHandle(m_dataBufferReader.ReadIntPtr()));
        }

        /// <summary>
        /// The reader is shared with the element visits, because arrays pass this same instance to
        /// their element type.
        /// </summary>
        public TypeDeserializationVisitor(ISolvoMexBufferReader dataBufferReader, IDNCoreSession session): base(session)
        {
            m_dataBufferReader = dataBufferReader;
        }
    }
}
