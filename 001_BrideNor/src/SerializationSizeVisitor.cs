/*
 * Computes how many bytes SerializationVisitor writes for a value of the visited interop type.
 * Fixed-width types add a constant; strings add a 4-byte length plus their UTF-8 byte count;
 * arrays add a header plus their elements. Every Visit on an instance adds to m_size, and GetSize
 * returns that running total.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace BrideNor
{
    public class SerializationSizeVisitor : DNCoreInteropTypeVisitor
    {
        protected uint m_size;
        protected object m_data;

        public override void Visit(NIStdVoid_t stdVoidT)
        {
            // 0 bytes
        }

        public override void Visit(NIStdInt8_t stdInt8T)
        {
            m_size += 1;
        }

        public override void Visit(NIStdUInt8_t stdUInt8T)
        {
            m_size += 1;
        }

        public override void Visit(NIStdInt16_t stdInt16T)
        {
            m_size += 2; // sizeof(short);
        }

        public override void Visit(NIStdUInt16_t stdUInt16T)
        {
            m_size += 2;  // sizeof(short);
        }

        public override void Visit(NIStdChar_t stdCharT)
        {
            m_size += 2; // sizeof(short);
        }

        public override void Visit(NIStdInt32_t stdInt32T)
        {
            m_size += 4; // sizeof(int);
        }

        public override void Visit(NIStdUInt32_t stdUInt32T)
        {
            m_size += 4; // sizeof(uint32_t);
        }

        public override void Visit(NIStdInt64_t stdInt64T)
        {
            m_size += 8; // sizeof(int64_t);
        }

        public override void Visit(NIStdUInt64_t stdUInt64T)
        {
            m_size += 8; // sizeof(uint64_t);
        }

        public override void Visit(NIStdFloat32_t stdFloat32T)
        {
            m_size += 4; // sizeof(float);
        }

        public override void Visit(NIStdFloat64_t stdFloat64T)
        {
            m_size += 8; // sizeof(double);
        }

        public override void Visit(NIStdBool_t stdBoolT)
        {
            m_size += 1; // sizeof(bool);
        }

        public override void Visit(NIStdIntPtr_t stdIntPtrT)
        {
            m_size += (uint)Marshal.SizeOf(typeof(IntPtr)); // sizeof(intptr_t);
        }

        public override void Visit(NIStdArray_t stdArrayT)
        {
            Array? arrayData = m_data as Array;
            if (arrayData is null)
            {
                uint numDims = stdArrayT.GetNumDims();
                // A null array is written as its rank plus one zero length per dimension, so a 2-D
                // null array counts 4 * (2 + 1) = 12 bytes.
                m_size += 4 * (numDims + 1); // sizeof(uint32_t) * (numDims + 1);
                return;
            }

            int numDimensions = arrayData.Rank;
            m_size += (uint)(sizeof(int) * (numDimensions + 1));

            NIStdType elementType = stdArrayT.GetElemType();
            // The product of all dimension lengths: a 3 by 4 array gives 12.
            int totalElements = Enumerable.Range(0, numDimensions).Select(arrayData.GetLength).ToArray().Aggregate(1, (a, b) => a * b);
            if (elementType.GetID() == NIStdType.ID.kString)
            {
                // Strings vary in length, so each element is measured on its own, and a null
                // element counts as an empty string of 4 bytes.
                foreach (var value in arrayData)
                {
                    var typeVisitor = new SerializationSizeVisitor(((string?)value ?? ""), m_session);
                    elementType.AcceptVisitor(typeVisitor);
                    m_size += typeVisitor.GetSize();
                }
            }
            else
            {
                // Measures one element and multiplies, which fits element types whose size does
                // not depend on the value. A 3 by 4 Int32 array gives 12 header bytes plus 12 * 4,
                // for 60 in total.
                var typeVisitor = new SerializationSizeVisitor(m_data, m_session);
                elementType.AcceptVisitor(typeVisitor);
                m_size += (uint)(totalElements * typeVisitor.GetSize());
            }
        }

        public override void Visit(NIStdString_t stdStringT)
        {
            // uses 4 bytes to store size of string
            m_size += 4;
            // For example, "héllo" adds 4 + 6 = 10 bytes, because é takes two bytes in UTF-8.
            m_data ??= ""; // generate an empty string to account for when a null is passed in and used as an output
            // size of underlying utf8-encoded string
            m_size += (uint)Encoding.UTF8.GetByteCount((string)m_data);
        }

        public override void Visit(NIStdDateTime_t stdDateTimeT)
        {
            m_size += 8; // sizeof(DateTime);
        }

        public override void Visit(NIStdCluster_t stdClusterT)
        {
            throw new NotImplementedException();
        }

        public override void Visit(DNCoreObject_t dnCoreObjT)
        {
            m_size += (uint)Marshal.SizeOf(typeof(IntPtr)); // sizeof(intptr_t);
        }

        public override void Visit(DNCoreEnum_t dnCoreEnumT)
        {
            // Uses the enum's declared size, which the switch in SerializationVisitor also uses to
            // choose the write width.
            m_size += dnCoreEnumT.GetTypeSize();
        }

        public uint GetSize()
        {
            return m_size;
        }

        public SerializationSizeVisitor(object data, IDNCoreSession session): base(session)
        {
            m_size = 0;
            m_data = data;
        }
    }
}
