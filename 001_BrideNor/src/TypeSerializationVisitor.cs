/*
 * Writes a type descriptor rather than a value. Each primitive writes its ID as an Int16, and
 * composite types append more fields. An array writes its ID and dimension count, then revisits
 * its element type with this same visitor, so nested types come out as one sequence with the outer
 * type first. Object and enum types are identified by a session handle for the object their
 * GetType returns.
 */
using System;

namespace BrideNor
{
    public class TypeSerializationVisitor: DNCoreInteropTypeVisitor
    {
        protected ISolvoMexBufferWriter m_dataBufferWriter;

        public override void Visit(NIStdVoid_t stdVoidT)
        {
            m_dataBufferWriter.WriteInt16((short)NIStdType.ID.kVoid);
        }

        public override void Visit(NIStdInt8_t stdInt8T)
        {
            m_dataBufferWriter.WriteInt16((short)NIStdType.ID.kInt8);
        }

        public override void Visit(NIStdUInt8_t stdUInt8T)
        {
            m_dataBufferWriter.WriteInt16((short)NIStdType.ID.kUInt8);
        }

        public override void Visit(NIStdInt16_t stdInt16T)
        {
            m_dataBufferWriter.WriteInt16((short)NIStdType.ID.kInt16);
        }

        public override void Visit(NIStdUInt16_t stdUInt16T)
        {
            m_dataBufferWriter.WriteInt16((short)NIStdType.ID.kUInt16);
        }

        public override void Visit(NIStdChar_t stdCharT)
        {
            m_dataBufferWriter.WriteInt16((short)NIStdType.ID.kChar);
        }

        public override void Visit(NIStdInt32_t stdInt32T)
        {
            m_dataBufferWriter.WriteInt16((short)NIStdType.ID.kInt32);
        }

        public override void Visit(NIStdUInt32_t stdUInt32T)
        {
            m_dataBufferWriter.WriteInt16((short)NIStdType.ID.kUInt32);
        }

        public override void Visit(NIStdInt64_t stdInt64T)
        {
            m_dataBufferWriter.WriteInt16((short)NIStdType.ID.kInt64);
        }

        public override void Visit(NIStdUInt64_t stdUInt64T)
        {
            m_dataBufferWriter.WriteInt16((short)NIStdType.ID.kUInt64);
        }

        public override void Visit(NIStdFloat32_t stdFloat32T)
        {
            m_dataBufferWriter.WriteInt16((short)NIStdType.ID.kFloat32);
        }

        public override void Visit(NIStdFloat64_t stdFloat64T)
        {
            m_dataBufferWriter.WriteInt16((short)NIStdType.ID.kFloat64);
        }

        public override void Visit(NIStdBool_t stdBoolT)
        {
            m_dataBufferWriter.WriteInt16((short)NIStdType.ID.kBool);
        }

        public override void Visit(NIStdIntPtr_t stdIntPtrT)
        {
            m_dataBufferWriter.WriteInt16((short)NIStdType.ID.kIntPtr);
        }

        public override void Visit(NIStdArray_t stdArrayT)
        {
            m_dataBufferWriter.WriteInt16((short)NIStdType.ID.kArray);
            m_dataBufferWriter.WriteInt32(((int)stdArrayT.GetNumDims()));
            // Reusing this visitor makes the element descriptor follow directly. A 2-D Int32 array
            // gives kArray (2 bytes), 2 (4 bytes) and kInt32 (2 bytes), 8 bytes in all.
            stdArrayT.GetElemType().AcceptVisitor(this);
        }

        public override void Visit(NIStdString_t stdStringT)
        {
            m_dataBufferWriter.WriteInt16((short)NIStdType.ID.kString);
        }

        public override void Visit(NIStdDateTime_t stdDateTimeT)
        {
            m_dataBufferWriter.WriteInt16((short)NIStdType.ID.kDateTime);
        }

        public override void Visit(NIStdCluster_t stdClusterT)
        {
            throw new NotImplementedException();
        }

        public override void Visit(DNCoreObject_t dnCoreObjT)
        {
            // Object and enum IDs come from DNCoreInteropType.ID rather than NIStdType.ID.
            m_dataBufferWriter.WriteInt16((short)DNCoreInteropType.ID.kDNCoreObject);
            // GetHandle caches the handle in the session, so the same type object yields the same
            // pointer on every call until ReleaseHandle frees it.
            m_dataBufferWriter.WriteIntPtr(m_session.GetHandle(dnCoreObjT.GetType()));
        }

        public override void Visit(DNCoreEnum_t dnCoreEnumT)
        {
            m_dataBufferWriter.WriteInt16((short)DNCoreInteropType.ID.kDNCoreEnum);
            m_dataBufferWriter.WriteIntPtr(m_session.GetHandle(dnCoreEnumT.GetType()));
            // This size is the same value that the value visitors switch on to read or write 1, 2,
            // 4 or 8 bytes.
            m_dataBufferWriter.WriteUInt32(dnCoreEnumT.GetTypeSize());
        }

        public TypeSerializationVisitor(ISolvoMexBufferWriter dataBufferWriter, IDNCoreSession session): base(session)
        {
            m_dataBufferWriter = dataBufferWriter;
        }
    }
}
