/*
 * Writes values in sequence into a SolvoMexBuffer, mirroring SolvoMexBufferReader. Each method
 * stores at the base address plus m_cur, then advances the cursor by the value's width. The string
 * writers put an Int32 length before the bytes; for any non-negative length these are the same
 * four bytes the reader takes as UInt32.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace BrideNor
{
    public class SolvoMexBufferWriter : SolvoMexBufferAccessor, ISolvoMexBufferWriter
    {
        public void WriteByte(byte data)
        {
            Marshal.WriteByte(m_buf.GetHandle() + (int)m_cur, data);
            SkipBytes(1);
        }

        public void WriteInt8(sbyte data)
        {
            // Types without a Marshal.Write overload (sbyte, the unsigned integers and the floats)
            // go through StructureToPtr. False means nothing at the target is freed first.
            Marshal.StructureToPtr(data, m_buf.GetHandle() + (int)m_cur, false);
            Skip8();
        }


        public void WriteUInt8(byte data)
        {
            Marshal.WriteByte(m_buf.GetHandle() + (int)m_cur, data);
            Skip8();
        }


        public void WriteInt16(Int16 data)
        {
            Marshal.WriteInt16(m_buf.GetHandle() + (int)m_cur, data);
            Skip16();
        }


        public void WriteUInt16(UInt16 data)
        {
            Marshal.StructureToPtr(data, m_buf.GetHandle() + (int)m_cur, false);
            Skip16();
        }


        public void WriteInt32(Int32 data)
        {
            Marshal.WriteInt32(m_buf.GetHandle() + (int)m_cur, data);
            Skip32();
        }


        public void WriteUInt32(UInt32 data)
        {
            Marshal.StructureToPtr(data, m_buf.GetHandle() + (int)m_cur, false);
            Skip32();
        }


        public void WriteInt64(Int64 data)
        {
            Marshal.WriteInt64(m_buf.GetHandle() + (int)m_cur, data);
            Skip64();
        }


        public void WriteUInt64(UInt64 data)
        {
            Marshal.StructureToPtr(data, m_buf.GetHandle() + (int)m_cur, false);
            Skip64();
        }


        public void WriteFloat32(Single data)
        {
            Marshal.StructureToPtr(data, m_buf.GetHandle() + (int)m_cur, false);
            Skip32();
        }

        public void WriteFloat64(Double data)
        {
            Marshal.StructureToPtr(data, m_buf.GetHandle() + (int)m_cur, false);
            Skip64();
        }

        public void WriteIntPtr(IntPtr data)
        {
            Marshal.WriteIntPtr(m_buf.GetHandle() + (int)m_cur, data);
            SkipPtr();
        }

        public void WriteString(string str)
        {
            // A null string writes nothing, not even a length, and leaves the cursor where it was.
            // An empty string writes a zero length and no bytes.
            if (str == null)
                return;

            // Encoding.ASCII gives one byte per char, replacing non-ASCII chars with '?', so
            // str.Length equals the byte count used below.
            byte[] bytes = Encoding.ASCII.GetBytes(str.ToCharArray());

            WriteInt32(str.Length);

            Marshal.Copy(bytes, 0 , m_buf.GetHandle() + (int)m_cur, str.Length);
            SkipBytes((UInt32)str.Length);

        }

        public void WriteEncodedString(byte[] bytes)
        {
            if (bytes == null)
                return;

            WriteInt32(bytes.Length);
            Marshal.Copy(bytes, 0, m_buf.GetHandle() + (int)m_cur, bytes.Length);
            SkipBytes((UInt32)bytes.Length);
        }

        public void WriteUTF8String(string str)
        {
            if (str == null)
                return;

            // A UTF-8 byte count can exceed the character count, so the prefix and the copy use
            // bytes.Length: "né" writes length 3.
            byte[] bytes = Encoding.UTF8.GetBytes(str);

            WriteInt32(bytes.Length);

            Marshal.Copy(bytes, 0, m_buf.GetHandle() + (int)m_cur, bytes.Length);
            SkipBytes((UInt32)bytes.Length);

        }

        public SolvoMexBufferWriter(SolvoMexBuffer buffer)
            : base(buffer)
        {
        }
    }
}
