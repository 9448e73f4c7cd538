/*
 * Reads one value from a buffer reader according to the interop type that accepts this visitor,
 * and leaves the result for GetData. Each Visit overload consumes the bytes that the matching
 * SerializationVisitor overload writes, in the same order, so the reader must be positioned at the
 * start of the value. Arrays recurse by creating a new visitor per element; all of these visitors
 * share the same reader, so the elements are consumed one after another. Object values are
 * resolved through the session, and clusters throw.
 */
using System;

namespace BrideNor
{
    public class DeserializationVisitor: DNCoreInteropTypeVisitor
    {
        /// <summary>
        /// Holds the last value read. It stays null until a Visit sets it, and the void overload
        /// never sets it.
        /// </summary>
        protected object m_data;

        protected ISolvoMexBufferReader m_dataBufferReader;

        public override void Visit(NIStdVoid_t stdVoidT)
        {
            // no-op
        }

        public override void Visit(NIStdInt8_t stdInt8T)
        {
            m_data = m_dataBufferReader.ReadInt8();
        }

        public override void Visit(NIStdUInt8_t stdUInt8T)
        {
            m_data = m_dataBufferReader.ReadUInt8();
        }

        public override void Visit(NIStdInt16_t stdInt16T)
        {
            m_data = m_dataBufferReader.ReadInt16();
        }

        public override void Visit(NIStdUInt16_t stdUInt16T)
        {
            m_data = m_dataBufferReader.ReadUInt16();
        }

        public override void Visit(NIStdChar_t stdCharT)
        {
            // A character travels as its 16-bit code unit: 'A' is read as 65 and cast back to a
            // char.
            m_data = ((char)m_dataBufferReader.ReadUInt16());
        }

        public override void Visit(NIStdInt32_t stdInt32T)
        {
            m_data = m_dataBufferReader.ReadInt32();
        }

        public override void Visit(NIStdUInt32_t stdUInt32T)
        {
            m_data = m_dataBufferReader.ReadUInt32();
        }

        public override void Visit(NIStdInt64_t stdInt64T)
        {
            m_data = m_dataBufferReader.ReadInt64();
        }

        public override void Visit(NIStdUInt64_t stdUInt64T)
        {
            m_data = m_dataBufferReader.ReadUInt64();
        }

        public override void Visit(NIStdFloat32_t stdFloat32T)
        {
            m_data = m_dataBufferReader.ReadFloat32();
        }

        public override void Visit(NIStdFloat64_t stdFloat64T)
        {
            m_data = m_dataBufferReader.ReadFloat64();
        }

        public override void Visit(NIStdBool_t stdBoolT)
        {
            byte value = m_dataBufferReader.ReadByte();
            // Only the byte 1 gives true; 0 and any other value, such as 2, give false.
            if (value == 1)
            {
                m_data = true;
            } else
            {
                m_data = false;
            }
        }

        public override void Visit(NIStdIntPtr_t stdIntPtrT)
        {
            m_data = m_dataBufferReader.ReadIntPtr();
        }

        public override void Visit(NIStdArray_t stdArrayT)
        {
            // The layout is the rank as an Int32, then one Int32 length per dimension, then the
            // elements. A 3 by 4 array reads 2, 3, 4 and then 12 elements. A null array written by
            // SerializationVisitor arrives with zero lengths and yields an empty array.
            int arrayRank = m_dataBufferReader.ReadInt32();
            int[] arrayDimLens = new int[arrayRank];
            for (int i = 0; i < arrayRank; i++)
            {
                arrayDimLens[i] = m_dataBufferReader.ReadInt32();
            }

            var valueArr = Array.CreateInstance(stdArrayT.GetElemType().GetType(), arrayDimLens);

            var elementType = stdArrayT.GetElemType();
            // Each element gets a fresh visitor, so one element's m_data cannot carry over into
            // the next. All of them share m_dataBufferReader, so the index order here must match
            // the order in which the elements were written.
            foreach (var index in DNCoreInteropType.GetIndicesRowMajor(valueArr))
            {
                var arrayValueVisitor = new DeserializationVisitor(m_dataBufferReader, m_session);
                elementType.AcceptVisitor(arrayValueVisitor);
                valueArr.SetValue(arrayValueVisitor.GetData(), index);
            }

            m_data = valueArr;
        }

        public override void Visit(NIStdString_t stdStringT)
        {
            m_data = m_dataBufferReader.ReadUTF8String();
        }

        public override void Visit(NIStdDateTime_t stdDateTimeT)
        {
            // The Int64 is used as the tick count of a UTC DateTime, matching the
            // ToUniversalTime().Ticks that SerializationVisitor writes. The result is then
            // converted to local time.
            long nanoSecondsSinceEpoch = m_dataBufferReader.ReadInt64();
            m_data = new DateTime(nanoSecondsSinceEpoch, DateTimeKind.Utc).ToLocalTime();

        }

        public override void Visit(NIStdCluster_t stdClusterT)
        {
            throw new NotImplementedException();
        }

        public override void Visit(DNCoreObject_t dnCoreObjT)
        {
            // An exact type check: only a session whose runtime type is InProcessDNCoreSession,
            // not a subclass, resolves the pointer through the type's callback. Other sessions
            // decode the pointer with DecodeHandle.
            if (typeof(InProcessDNCoreSession) == m_session.GetType())
            {
                IntPtr handlePtr = m_dataBufferReader.ReadIntPtr();
                dnCoreObjT.GetDNCoreObjectCb(handlePtr, out m_data);
            }
            else
            {
                IntPtr handle = m_dataBufferReader.ReadIntPtr();
                m_data = DecodeHandle(handle);
            }
        }

        public override void Visit(DNCoreEnum_t dnCoreEnumT)
        {
            // The type size selects the read width and the underlying type selects signedness,
            // then Enum.ToObject boxes the number as the enum type. For example, size 2 with an
            // underlying ushort reads a UInt16, and size 2 with any other underlying type reads an
            // Int16. Sizes other than 1, 2, 4 or 8 throw.
            var typeInfo = Enum.GetUnderlyingType(dnCoreEnumT.GetType());
            switch(dnCoreEnumT.GetTypeSize())
            {
                case 8:
                    if (typeInfo == typeof(ulong))
                    {
                        m_data = Enum.ToObject(dnCoreEnumT.GetType(), m_dataBufferReader.ReadUInt64());
                    }
                    else
                    {
                        m_data = Enum.ToObject(dnCoreEnumT.GetType(), m_dataBufferReader.ReadInt64());
                    }
                break;
                case 4:
                    if (typeInfo == typeof(uint))
                    {
                        m_data = Enum.ToObject(dnCoreEnumT.GetType(), m_dataBufferReader.ReadUInt32());
                    }
                    else
                    {
                        m_data = Enum.ToObject(dnCoreEnumT.GetType(), m_dataBufferReader.ReadInt32());
                    }
                break;
                case 2:
                    if (typeInfo == typeof(ushort))
                    {
                        m_data = Enum.ToObject(dnCoreEnumT.GetType(), m_dataBufferReader.ReadUInt16());
                    }
                    else
                    {
                        m_data = Enum.ToObject(dnCoreEnumT.GetType(), m_dataBufferReader.ReadInt16());
                    }
                break;
                case 1:
                    if (typeInfo == typeof(byte))
                    {
                        m_data = Enum.ToObject(dnCoreEnumT.GetType(), m_dataBufferReader.ReadUInt8());
                    }
                    else
                    {
                        m_data = Enum.ToObject(dnCoreEnumT.GetType(), m_dataBufferReader.ReadInt8());
                    }
                break;
                default:
                    throw new NotImplementedException("Unsupported enum size");
            }

        }

        /// <summary>
        /// Returns null if called before any Visit or after visiting void.
        /// </summary>
        public object GetData()
        {
            return m_data;
        }

        public DeserializationVisitor(ISolvoMexBufferReader dataBufferReader, IDNCoreSession session): base(session)
        {
            m_dataBufferReader = dataBufferReader;
        }
    }
}
