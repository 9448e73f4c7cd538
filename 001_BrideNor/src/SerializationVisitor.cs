/*
 * Writes one value into a buffer writer according to the interop type that accepts this visitor.
 * It is the write side of DeserializationVisitor, and SerializationSizeVisitor counts the bytes it
 * writes. Scalars are unboxed from m_data and written at a fixed width, and strings go through
 * WriteUTF8String. Arrays write a rank and a length header, then create a new visitor per element
 * that shares the writer. Objects become pointers: from a session callback in process, otherwise
 * from GetEphemeralHandle.
 */
using System;

namespace BrideNor
{
    public class SerializationVisitor: DNCoreInteropTypeVisitor
    {
        /// <summary>
        /// The boxed value to write. The casts below unbox it, so it must hold exactly the matching
        /// type; for example, a boxed int passed for an Int64 type throws InvalidCastException.
        /// </summary>
        protected object m_data;
        private ISolvoMexBufferWriter m_dataBufferWriter;

        public override void Visit(NIStdVoid_t stdVoidT)
        {
            // no operation
        }

        public override void Visit(NIStdInt8_t stdInt8T)
        {
            m_dataBufferWriter.WriteInt8(((sbyte)m_data));
        }

        public override void Visit(NIStdUInt8_t stdUInt8T)
        {
            m_dataBufferWriter.WriteUInt8(((byte)m_data));
        }

        public override void Visit(NIStdInt16_t stdInt16T)
        {
            m_dataBufferWriter.WriteInt16(((short)m_data));
        }

        public override void Visit(NIStdUInt16_t stdUInt16T)
        {
            m_dataBufferWriter.WriteUInt16(((ushort)m_data));
        }

        public override void Visit(NIStdChar_t stdCharT)
        {
            // Written as the char's 16-bit code unit, which DeserializationVisitor casts back to a
            // char.
            m_dataBufferWriter.WriteUInt16(((char)m_data));
        }

        public override void Visit(NIStdInt32_t stdInt32T)
        {
            m_dataBufferWriter.WriteInt32(((int)m_data));
        }

        public override void Visit(NIStdUInt32_t stdUInt32T)
        {
            m_dataBufferWriter.WriteUInt32(((uint)m_data));
        }

        public override void Visit(NIStdInt64_t stdInt64T)
        {
            m_dataBufferWriter.WriteInt64(((long)m_data));
        }

        public override void Visit(NIStdUInt64_t stdUInt64T)
        {
            m_dataBufferWriter.WriteUInt64(((ulong)m_data));
        }

        public override void Visit(NIStdFloat32_t stdFloat32T)
        {
            m_dataBufferWriter.WriteFloat32(((float)m_data));
        }

        public override void Visit(NIStdFloat64_t stdFloat64T)
        {
            m_dataBufferWriter.WriteFloat64(((double)m_data));
        }

        public override void Visit(NIStdBool_t stdBoolT)
        {
            var boolValue = (bool)m_data;
            if (boolValue)
            {
                // LVBoolean values are stored on the low bit
                m_dataBufferWriter.WriteByte(0x01);
            }
            else
            {
                m_dataBufferWriter.WriteByte(0x00);
            }
        }

        public override void Visit(NIStdIntPtr_t stdIntPtrT)
        {
            m_dataBufferWriter.WriteIntPtr(((IntPtr)m_data));
        }

        public override void Visit(NIStdArray_t stdArrayT)
        {
            Array? arrayData = m_data as Array;
            // A null array is written as an empty array of the declared rank. A 2-D type writes 2,
            // 0, 0 and no elements, so the reader gets an empty array.
            if (arrayData is null)
            {
                uint numDims = stdArrayT.GetNumDims();
                m_dataBufferWriter.WriteInt32((int)numDims);
                for (int i = 0; i < numDims; i++)
                {
                    m_dataBufferWriter.WriteInt32(0);
                }
                return;
            }

            int numDimensions = arrayData.Rank;
            // write array rank
            m_dataBufferWriter.WriteInt32(numDimensions);
            // write array dimension lengths
            for (int i = 0; i < numDimensions; i++)
            {
                m_dataBufferWriter.WriteInt32(arrayData.GetLength(i));
            }

            NIStdType elementType = stdArrayT.GetElemType();
            // A foreach over an Array changes the last index fastest, so a 2 by 2 array is written
            // in the order [0,0], [0,1], [1,0], [1,1].
            if (elementType.GetID() == NIStdType.ID.kString)
            {
                foreach (var value in arrayData)
                {
                    // Null string elements are written as empty strings, matching the size that
                    // SerializationSizeVisitor counted for them.
                    var typeVisitor = new SerializationVisitor(((string?)value ?? ""), m_dataBufferWriter, m_session);
                    elementType.AcceptVisitor(typeVisitor);
                }
            } else
            {
                foreach (var value in arrayData)
                {
                    var typeVisitor = new SerializationVisitor(value, m_dataBufferWriter, m_session);
                    elementType.AcceptVisitor(typeVisitor);
                }
            }

        }

        public override void Visit(NIStdString_t stdStringT)
        {
            m_data ??= ""; // generate an empty string to account for when a null is passed in and used as an output
            m_dataBufferWriter.WriteUTF8String((string)m_data);
        }

        public override void Visit(NIStdDateTime_t stdDateTimeT)
        {
            var dateTimeData = ((System.DateTime)m_data);
            // The Int64 written is the UTC tick count. DeserializationVisitor rebuilds a UTC
            // DateTime from it and converts that to local time.
            var nanoSecondsSinceEpoch = dateTimeData.ToUniversalTime().Ticks;
            m_dataBufferWriter.WriteInt64(nanoSecondsSinceEpoch);
        }

        public override void Visit(NIStdCluster_t stdClusterT)
        {
            throw new NotImplementedException();
        }

        public override void Visit(DNCoreObject_t dnCoreObjT)
        {
            // An exact runtime type match. In process, the type's callback turns the object into a
            // pointer using the native session.
            if (typeof(InProcessDNCoreSession) == m_session.GetType())
            {
                IntPtr handlePtr;
                dnCoreObjT.GetDNCoreObjectPtrCb(dnCoreObjT.m_pNativeSession, m_data.GetType(),
                                            m_data, out handlePtr);
                m_dataBufferWriter.WriteIntPtr(handlePtr);
            }
            else
            {
                // On other sessions the pointer comes from GetEphemeralHandle, and
                // DeserializationVisitor turns such pointers back into objects with DecodeHandle.
                m_dataBufferWriter.WriteIntPtr(GetEphemeralHandle(m_data));
            }
        }

        public override void Visit(DNCoreEnum_t dnCoreEnum)
        {
            var typeInfo = Enum.GetUnderlyingType(dnCoreEnum.GetType());
            // The width and signedness come from the enum's declared size and underlying type,
            // mirroring DeserializationVisitor. Sizes other than 1, 2, 4 or 8 throw.
            switch(dnCoreEnum.GetTypeSize())
            {
                case 8:
                    if (typeInfo == typeof(ulong))
                    {
                        m_dataBufferWriter.WriteUInt64(((ulong)m_data));
                    }
                    else
                    {
                        m_dataBufferWriter.WriteInt64(((long)m_data));
                    }
                break;
                case 4:
                    if (typeInfo == typeof(uint))
                    {
                        m_dataBufferWriter.WriteUInt32(((uint)m_data));
                    }
                    else
                    {
                        m_dataBufferWriter.WriteInt32(((int)m_data));
                    }
                break;
                case 2:
                    if (typeInfo == typeof(ushort))
                    {
                        m_dataBufferWriter.WriteUInt16(((ushort)m_data));
                    }
                    else
                    {
                        m_dataBufferWriter.WriteInt16(((short)m_data));
                    }
                break;
                case 1:
                    if (typeInfo == typeof(byte))
                    {
                        m_dataBufferWriter.WriteByte(((byte)m_data));
                    }
                    else
                    {
                        m_dataBufferWriter.WriteInt8(((sbyte)m_data));
                    }
                break;
                default:
                    throw new NotImplementedException("Unsupported enum size");
            }

        }

        public SerializationVisitor(object data, ISolvoMexBufferWriter dataBufferWriter, IDNCoreSession session): base(session)
        {
            m_data = data;
            m_dataBufferWriter = dataBufferWriter;
        }
    }
}
