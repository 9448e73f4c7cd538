/*
 * Custom marshalers that cross the interop boundary as serialized buffers instead of raw values.
 * SerializedDataMarshaler fixes the flow in both directions. Outbound, it sizes the object,
 * allocates an InProcessInteropBuffer of that size, writes into it and hands back its handle.
 * Inbound, it opens the native pointer, reads a value and frees the buffer. Subclasses supply the
 * size, write and read steps for type descriptors, entity handles, length-prefixed arrays, data
 * read through native callback tables, and results written back into native storage. Each
 * GetInstance ignores its cookie and caches the instance it creates in a static field.
 */
using System;
using System.Runtime.InteropServices;

namespace BrideNor
{
    /// <summary>
    /// The size from GetNativeDataSizeImpl must cover every byte MarshalManagedToNativeImpl writes,
    /// since the buffer is allocated at exactly that size before writing starts.
    /// </summary>
    public abstract class SerializedDataMarshaler : DNCoreInteropMarshaler
    {
        public abstract uint GetNativeDataSizeImpl(object managedObj);
        public abstract void MarshalManagedToNativeImpl(object managedObj, ISolvoMexBufferWriter writer);
        public abstract object MarshalNativeToManagedImpl(ISolvoMexBufferReader reader);

        public override IntPtr MarshalManagedToNative(object managedObj)
        {
            InProcessInteropBuffer buffer = new InProcessInteropBuffer();
            buffer.Alloc(GetNativeDataSizeImpl(managedObj));
            ISolvoMexBufferWriter writer = new SolvoMexBufferWriter(buffer);
            MarshalManagedToNativeImpl(managedObj, writer);
            // The buffer is not freed here; its handle goes to the native side while the memory
            // stays allocated.
            return buffer.GetHandle();
        }

        public override object MarshalNativeToManaged(IntPtr pNativeData)
        {
            InProcessInteropBuffer buffer = new InProcessInteropBuffer();
            buffer.Open(pNativeData);
            ISolvoMexBufferReader reader = new SolvoMexBufferReader(buffer);
            var ret = MarshalNativeToManagedImpl(reader);
            // The buffer is freed right after reading, so a read step must copy out everything it
            // needs rather than keep pointers into it.
            buffer.Free();
            return ret;
        }
    }

    public class StdTypeMarshaler : SerializedDataMarshaler
    {
        private static StdTypeMarshaler s_instance;

        /// <summary>
        /// Size and write are two separate visitor passes over the same descriptor, and their
        /// results must match byte for byte.
        /// </summary>
        public override uint GetNativeDataSizeImpl(object managedObj)
        {
            TypeSerializationSizeVisitor visitor = new TypeSerializationSizeVisitor(InProcessDNCoreSession.GetInstance());
            ((NIStdType)managedObj).AcceptVisitor(visitor);
            return visitor.GetSize();
        }

        public override void MarshalManagedToNativeImpl(object managedObj, ISolvoMexBufferWriter writer)
        {
            TypeSerializationVisitor visitor = new TypeSerializationVisitor(writer, InProcessDNCoreSession.GetInstance());
            ((NIStdType)managedObj).AcceptVisitor(visitor);
        }

        public override object MarshalNativeToManagedImpl(ISolvoMexBufferReader reader)
        {
            TypeDeserializationVisitor visitor = new TypeDeserializationVisitor(reader, InProcessDNCoreSession.GetInstance());
            // The read side expects a 16-bit type ID first. It creates the matching descriptor
            // from that ID and lets the visitor read the rest into it.
            NIStdType retT = DNCoreInteropType.NIStdTypeFromID((NIStdType.ID)(reader.ReadInt16()));
            retT.AcceptVisitor(visitor);
            return retT;
        }

        public static ICustomMarshaler GetInstance(string pstrCookie)
        {
            if (s_instance == null)
            {
                s_instance = new StdTypeMarshaler();
            }

            return s_instance;
        }
    }

    public class SerializedEntityMarshaler : SerializedDataMarshaler
    {
        private static SerializedEntityMarshaler s_instance;

        public override uint GetNativeDataSizeImpl(object managedObj)
        {
            // An entity travels as one handle, so its size is pointer-sized: 8 bytes in a 64-bit
            // process, 4 in a 32-bit one.
            return (uint)(Marshal.SizeOf(typeof(IntPtr)));
        }

        public override void MarshalManagedToNativeImpl(object managedObj, ISolvoMexBufferWriter writer)
        {
            // The object is swapped for a session handle here and looked up again from that handle
            // when read back.
            writer.WriteIntPtr(InProcessDNCoreSession.GetInstance().GetHandle(managedObj));
        }

        public override object MarshalNativeToManagedImpl(ISolvoMexBufferReader reader)
        {
            return InProcessDNCoreSession.GetInstance().DecodeHandle(reader.ReadIntPtr());
        }

        public static ICustomMarshaler GetInstance(string pstrCookie)
        {
            if (s_instance == null)
            {
                s_instance = new SerializedEntityMarshaler();
            }

            return s_instance;
        }
    }

    /// <summary>
    /// Arrays are written as a 32-bit count followed by each element in order, using the element
    /// marshaler chosen for T in the constructor.
    /// </summary>
    public class SerializedArrayMarshaler<T> : SerializedDataMarshaler
    {
        private static SerializedArrayMarshaler<T> s_instance;

        private SerializedDataMarshaler m_elemMarshaler;

        public override uint GetNativeDataSizeImpl(object managedObj)
        {
            T[] array = (T[])managedObj;
            uint size = 0;
            foreach (T elem in array)
            {
                size += m_elemMarshaler.GetNativeDataSizeImpl(elem);

            }
            // For three entity elements in a 64-bit process this gives 4 + 3 × 8 = 28 bytes.
            return sizeof(uint) + size;
        }

        public override void MarshalManagedToNativeImpl(object managedObj, ISolvoMexBufferWriter writer)
        {
            T[] array = (T[])managedObj;
            writer.WriteInt32(array.Length);

            foreach (T elem in array)
            {
                m_elemMarshaler.MarshalManagedToNativeImpl(elem, writer);
            }
        }

        public override object MarshalNativeToManagedImpl(ISolvoMexBufferReader reader)
        {
            // The count read first sizes the result, then exactly that many elements are read in
            // order.
            uint arrayLen = (uint)reader.ReadInt32();
            T[] array = new T[arrayLen];
            for (uint elemIdx = 0; elemIdx < arrayLen; ++elemIdx)
            {
                array[elemIdx] = (T)m_elemMarshaler.MarshalNativeToManagedImpl(reader);
            }
            return array;
        }

        public static ICustomMarshaler GetInstance(string pstrCookie)
        {
            if (s_instance == null)
            {
                s_instance = new SerializedArrayMarshaler<T>();
            }

            return s_instance;
        }

        /// <summary>
        /// T is matched exactly, so MemberInfo subtypes such as MethodInfo, and any other T, throw
        /// NotImplementedException on the first GetInstance. For T = object, the element marshaler
        /// is a forward marshaler, so only the read direction works.
        /// </summary>
        private SerializedArrayMarshaler()
        {
            if (typeof(NIStdType) == typeof(T))
            {
                m_elemMarshaler = (SerializedDataMarshaler)StdTypeMarshaler.GetInstance("");
            }
            else if (typeof(System.Reflection.MemberInfo) == typeof(T))
            {
                m_elemMarshaler = (SerializedDataMarshaler)SerializedEntityMarshaler.GetInstance("");
            }
            else if (typeof(Object) == typeof(T))
            {
                m_elemMarshaler = (SerializedDataMarshaler)ClientForwardDataMarshaler.GetInstance("");
            }
            else
            {
                throw new NotImplementedException();
            }
        }
    }

    /// <summary>
    /// Forward marshalers are read-only. Every managed-to-native entry point throws
    /// NotImplementedException, and only MarshalNativeToManaged is usable.
    /// </summary>
    public abstract class SerializedForwardDataMarshaler : SerializedDataMarshaler
    {
        public sealed override int GetNativeDataSize()
        {
            throw new NotImplementedException();
        }

        public sealed override IntPtr MarshalManagedToNative(Object managedObj)
        {
            throw new NotImplementedException();
        }

        public sealed override uint GetNativeDataSizeImpl(object managedObj)
        {
            throw new NotImplementedException();
        }

        public sealed override void MarshalManagedToNativeImpl(object managedObj, ISolvoMexBufferWriter writer)
        {
            throw new NotImplementedException();
        }
    }

    public class ClientForwardDataMarshaler : SerializedForwardDataMarshaler
    {
        private static ClientForwardDataMarshaler s_instance;

        /// <summary>
        /// Expected layout: a type descriptor, then a pointer to a native buffer holding the value.
        /// The descriptor reads that buffer through a DeserializationVisitor.
        /// </summary>
        public override object MarshalNativeToManagedImpl(ISolvoMexBufferReader reader)
        {
            //Read in type being forwarded data
            NIStdType dataT = (NIStdType)((StdTypeMarshaler)StdTypeMarshaler.GetInstance("")).MarshalNativeToManagedImpl(reader);

            // read in native buffer and invoke IData::Accept
            InProcessInteropBuffer buffer = new InProcessInteropBuffer();
            buffer.Open(reader.ReadIntPtr());

            DeserializationVisitor visitor = new DeserializationVisitor(new SolvoMexBufferReader(buffer), InProcessDNCoreSession.GetInstance());
            dataT.AcceptVisitor(visitor);
            return visitor.GetData();
        }

        public static ICustomMarshaler GetInstance(string pstrCookie)
        {
            if (s_instance == null)
            {
                s_instance = new ClientForwardDataMarshaler();
            }

            return s_instance;
        }
    }

    public class ClientArraySDIMarshaler : SerializedForwardDataMarshaler
    {
        private static ClientArraySDIMarshaler s_instance;

        /// <summary>
        /// Reads three function pointers in fixed order (element pointer, length, resize) and wraps
        /// each as a delegate; the native writer must use the same order.
        /// </summary>
        public override object MarshalNativeToManagedImpl(ISolvoMexBufferReader reader)
        {
            ClientArraySDI array = new ClientArraySDI();

            array.GetElementPtr = (ClientArraySDI.GetElementPtrFn_t)(Marshal.GetDelegateForFunctionPointer(reader.ReadIntPtr(), typeof(ClientArraySDI.GetElementPtrFn_t)));
            array.GetLength = (ClientArraySDI.GetLengthFn_t)(Marshal.GetDelegateForFunctionPointer(reader.ReadIntPtr(), typeof(ClientArraySDI.GetLengthFn_t)));
            array.Resize = (ClientArraySDI.ResizeFn_t)(Marshal.GetDelegateForFunctionPointer(reader.ReadIntPtr(), typeof(ClientArraySDI.ResizeFn_t)));

            return array;
        }

        public static ICustomMarshaler GetInstance(string pstrCookie)
        {
            if (s_instance == null)
            {
                s_instance = new ClientArraySDIMarshaler();
            }

            return s_instance;
        }
    }

    public class ClientStringSDIMarshaler : SerializedForwardDataMarshaler
    {
        private static ClientStringSDIMarshaler s_instance;

        public override object MarshalNativeToManagedImpl(ISolvoMexBufferReader reader)
        {
            ClientStringSDI stringObj = new ClientStringSDI();

            // The string callback table holds a single entry, the length function.
            stringObj.GetLength = (ClientStringSDI.GetLengthFn_t)(Marshal.GetDelegateForFunctionPointer(reader.ReadIntPtr(), typeof(ClientStringSDI.GetLengthFn_t)));

            return stringObj;
        }

        public static ICustomMarshaler GetInstance(string pstrCookie)
        {
            if (s_instance == null)
            {
                s_instance = new ClientStringSDIMarshaler();
            }

            return s_instance;
        }
    }

    public class ClientForwardStringMarshaler : SerializedForwardDataMarshaler
    {
        private static ClientForwardStringMarshaler s_instance;

        /// <summary>
        /// Expected layout: a string descriptor, the string pointer, then the one-entry string
        /// callback table. The descriptor must be consumed so the reader reaches the pointer behind
        /// it.
        /// </summary>
        public override object MarshalNativeToManagedImpl(ISolvoMexBufferReader reader)
        {
            InProcessDNCoreSession session = InProcessDNCoreSession.GetInstance();

            StdTypeMarshaler typeMarshaler = (StdTypeMarshaler)StdTypeMarshaler.GetInstance("");
            ClientStringSDIMarshaler stringSDIMarshaler = (ClientStringSDIMarshaler)ClientStringSDIMarshaler.GetInstance("");


            NIStdString_t stringT = (NIStdString_t)typeMarshaler.MarshalNativeToManagedImpl(reader);
            IntPtr pStr = reader.ReadIntPtr();

            ClientStringSDI stringSDI = (ClientStringSDI)stringSDIMarshaler.MarshalNativeToManagedImpl(reader);

            uint len;
            stringSDI.GetLength(pStr, out len);

            // The native length decides how many bytes are read, so no terminating zero is needed:
            // a length of 5 reads exactly five bytes as ANSI text.
            return Marshal.PtrToStringAnsi(pStr, (int)len);
        }

        public static ICustomMarshaler GetInstance(string pstrCookie)
        {
            if (s_instance == null)
            {
                s_instance = new ClientForwardStringMarshaler();
            }

            return s_instance;
        }
    }

    public class ClientForwardArrayMarshaler : SerializedForwardDataMarshaler
    {
        private static ClientForwardArrayMarshaler s_instance;

        /// <summary>
        /// Expected layout: an array descriptor, the array pointer, then the three-entry array
        /// callback table. The elements are not in the stream; each one is fetched through the
        /// table.
        /// </summary>
        public override object MarshalNativeToManagedImpl(ISolvoMexBufferReader reader)
        {
            IDNCoreSession session = InProcessDNCoreSession.GetInstance();

            StdTypeMarshaler typeMarshaler = (StdTypeMarshaler)StdTypeMarshaler.GetInstance("");
            ClientArraySDIMarshaler arraySDIMarshaler = (ClientArraySDIMarshaler)ClientArraySDIMarshaler.GetInstance("");


            NIStdArray_t arrayType = (NIStdArray_t)typeMarshaler.MarshalNativeToManagedImpl(reader);
            IntPtr pArray = reader.ReadIntPtr();

            ClientArraySDI arraySDI = (ClientArraySDI)arraySDIMarshaler.MarshalNativeToManagedImpl(reader);


            NIStdType elemType = arrayType.GetElemType();
            uint length;
            arraySDI.GetLength(pArray, out length);

            Array data = Array.CreateInstance(elemType.GetType(), length);

            InProcessInteropBuffer buffer = new InProcessInteropBuffer();

            for (uint elemIdx = 0; elemIdx < length; elemIdx++)
            {
                IntPtr pElem;
                arraySDI.GetElementPtr(pArray, elemIdx, out pElem);
                // One buffer object is reopened on each element's pointer. A fresh reader and
                // visitor per element start every read at that element's own data.
                buffer.Open(pElem);
                DeserializationVisitor visitor = new DeserializationVisitor(new SolvoMexBufferReader(buffer), session);
                elemType.AcceptVisitor(visitor);
                data.SetValue(visitor.GetData(), elemIdx);

            }

            return data;
        }

        public static ICustomMarshaler GetInstance(string pstrCookie)
        {
            if (s_instance == null)
            {
                s_instance = new ClientForwardArrayMarshaler();
            }

            return s_instance;
        }
    }

    /// <summary>
    /// Return marshalers only write back. Sizing and writing into a new buffer throw
    /// NotImplementedException; subclasses instead override MarshalManagedToNative to write into
    /// native storage.
    /// </summary>
    public abstract class SerializedReturnDataMarshaler : SerializedDataMarshaler
    {
        public sealed override uint GetNativeDataSizeImpl(object managedObj)
        {
            throw new NotImplementedException();
        }

        public sealed override void MarshalManagedToNativeImpl(object managedObj, ISolvoMexBufferWriter writer)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Carries state from the read step to the write step. The read side fills pData, the callback
    /// table, GetDNCoreObjectPtrCb and pNativeSession. dataT and ret have to be set before the
    /// object is passed back to be written.
    /// </summary>
    public class ReturnableSerializedData
    {
        public NIStdType dataT;
        public IntPtr pData;
        public ClientArraySDI clientArraySDI;
        public object ret;
        public NativeCallbacks.GetDNCoreObjectPtrCb_t GetDNCoreObjectPtrCb;
        public IntPtr pNativeSession;
    }

    public class ClientReturnDataMarshaler : SerializedReturnDataMarshaler
    {
        private static ClientReturnDataMarshaler s_instance;

        public override IntPtr MarshalManagedToNative(Object managedObj)
        {
            ReturnableSerializedData data = (ReturnableSerializedData)managedObj;

            // Exact type check: only a DNCoreObject_t descriptor is given the callback and native
            // session, before it serializes the result.
            if (typeof(DNCoreObject_t) == ((object)data.dataT).GetType())
            {
                ((DNCoreObject_t)data.dataT).GetDNCoreObjectPtrCb = data.GetDNCoreObjectPtrCb;
                ((DNCoreObject_t)data.dataT).m_pNativeSession = data.pNativeSession;
            }

            InProcessInteropBuffer buffer = new InProcessInteropBuffer();
            // The result is serialized straight into the native storage at pData. No buffer is
            // allocated, and IntPtr.Zero is returned.
            buffer.Open(data.pData);
            SolvoMexBufferWriter writer = new SolvoMexBufferWriter(buffer);

            SerializationVisitor visitor = new SerializationVisitor(data.ret, writer, InProcessDNCoreSession.GetInstance());

            data.dataT.AcceptVisitor(visitor);

            return IntPtr.Zero;
        }

        /// <summary>
        /// Expected layout: the storage pointer, the object-pointer callback, then the native
        /// session pointer.
        /// </summary>
        public override object MarshalNativeToManagedImpl(ISolvoMexBufferReader reader)
        {
            return new ReturnableSerializedData
            {
                pData = reader.ReadIntPtr(),
                GetDNCoreObjectPtrCb = (NativeCallbacks.GetDNCoreObjectPtrCb_t)(Marshal.GetDelegateForFunctionPointer(reader.ReadIntPtr(), typeof(NativeCallbacks.GetDNCoreObjectPtrCb_t))),
                pNativeSession = reader.ReadIntPtr()
            };
        }

        public static ICustomMarshaler GetInstance(string pstrCookie)
        {
            if (s_instance == null)
            {
                s_instance = new ClientReturnDataMarshaler();
            }

            return s_instance;
        }
    }

    public class ClientReturnArrayMarshaler : SerializedReturnDataMarshaler
    {
        private static ClientReturnArrayMarshaler s_instance;

        /// <summary>
        /// Sizes the native array first. A managed result of 3 elements makes Resize(pData, 3),
        /// then elements 0 to 2 are each located with GetElementPtr and written there.
        /// </summary>
        public override IntPtr MarshalManagedToNative(Object managedObj)
        {
            IDNCoreSession session = InProcessDNCoreSession.GetInstance();
            //NOTE: BIG ASSUMPTION THAT Managed Array is C-like array, that is there are no holes
            //We only handle single dim arrays as well.

            ReturnableSerializedData data = (ReturnableSerializedData)managedObj;
            uint size = (uint)(((System.Array)data.ret).Length);
            //Resize to hold size elements
            data.clientArraySDI.Resize(data.pData, size);

            InProcessInteropBuffer buffer = new InProcessInteropBuffer();

            NIStdArray_t arrayT = (NIStdArray_t)data.dataT;

            NIStdType elemT = arrayT.GetElemType();
            // Only the element descriptor gets the callback and session, since every element is
            // serialized through it.
            if (typeof(DNCoreObject_t) == ((object)elemT).GetType())
            {
                ((DNCoreObject_t)elemT).GetDNCoreObjectPtrCb = data.GetDNCoreObjectPtrCb;
                ((DNCoreObject_t)elemT).m_pNativeSession = data.pNativeSession;
            }

            for (uint elemIdx = 0; elemIdx < size; ++elemIdx)
            {
                IntPtr pData;
                data.clientArraySDI.GetElementPtr(data.pData, elemIdx, out pData);
                buffer.Open(pData);
                SolvoMexBufferWriter writer = new SolvoMexBufferWriter(buffer);
                SerializationVisitor visitor = new SerializationVisitor(((System.Array)data.ret).GetValue((long)elemIdx), writer, session);

                elemT.AcceptVisitor(visitor);
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// Expected layout: the storage pointer, the three array callback pointers, the
        /// object-pointer callback, then the session pointer; six pointers in all.
        /// </summary>
        public override object MarshalNativeToManagedImpl(ISolvoMexBufferReader reader)
        {
            ClientArraySDIMarshaler arraySDIMarshaler = (ClientArraySDIMarshaler)ClientArraySDIMarshaler.GetInstance("");

            return new ReturnableSerializedData
            {
                pData = reader.ReadIntPtr(),
                clientArraySDI = (ClientArraySDI)arraySDIMarshaler.MarshalNativeToManagedImpl(reader),
                GetDNCoreObjectPtrCb = (NativeCallbacks.GetDNCoreObjectPtrCb_t)(Marshal.GetDelegateForFunctionPointer(reader.ReadIntPtr(), typeof(NativeCallbacks.GetDNCoreObjectPtrCb_t))),
                pNativeSession = reader.ReadIntPtr()
            };
        }

        public static ICustomMarshaler GetInstance(string pstrCookie)
        {
            if (s_instance == null)
            {
                s_instance = new ClientReturnArrayMarshaler();
            }

            return s_instance;
        }
    }
}
