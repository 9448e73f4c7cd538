/*
 * Sequential writes into a shared buffer, each storing the value at the cursor and advancing past
 * it. WriteString and WriteUTF8String differ in encoding, and WriteEncodedString takes bytes the
 * caller has already encoded. In SolvoMexBufferWriter all three put a 32-bit length before the
 * bytes.
 */
using System;

namespace BrideNor
{
    public interface ISolvoMexBufferWriter : ISolvoMexBufferAccessor
    {
        void WriteByte(byte data);
        void WriteInt8(sbyte data);
        void WriteUInt8(byte data);
        void WriteInt16(Int16 data);
        void WriteUInt16(UInt16 data);
        void WriteInt32(Int32 data);
        void WriteUInt32(UInt32 data);
        void WriteInt64(Int64 data);
        void WriteUInt64(UInt64 data);
        void WriteFloat32(Single data);
        void WriteFloat64(Double data);
        void WriteIntPtr(IntPtr data);
        void WriteString(string data);
        void WriteEncodedString(byte[] data);
        void WriteUTF8String(string data);
    }
}
