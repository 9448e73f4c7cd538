/*
 * Reads values in sequence from a SolvoMexBuffer. Each method reads at the buffer's base address
 * plus the cursor m_cur, then advances the cursor by the value's width through the inherited Skip
 * methods, so calls must follow the exact order the writer used. Strings are stored as a 32-bit
 * length followed by that many bytes. A string vector is a 32-bit count followed by that many such
 * strings.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;

namespace BrideNor
{
    public class SolvoMexBufferReader : SolvoMexBufferAccessor, ISolvoMexBufferReader
    {
        public byte ReadByte()
        {
            byte data = Marshal.ReadByte(m_buf.GetHandle() + (int)m_cur);
            SkipBytes(1);
            return data;
        }

        public sbyte ReadInt8()
        {
            sbyte data = (sbyte)Marshal.ReadByte(m_buf.GetHandle() + (int)m_cur);
            Skip8();
            return data;
        }

        public byte ReadUInt8()
        {
            byte data = Marshal.ReadByte(m_buf.GetHandle() + (int)m_cur);
            Skip8();
            return data;
        }

        public Int16 ReadInt16()
        {
            Int16 data = Marshal.ReadInt16(m_buf.GetHandle() + (int)m_cur);
            Skip16();
            return data;
        }


        public UInt16 ReadUInt16()
        {
            // Marshal has no unsigned or floating-point readers, so UInt16, UInt32, UInt64, Single
            // and Double are read with PtrToStructure and unboxed.
            UInt16 data = (UInt16)Marshal.PtrToStructure(m_buf.GetHandle() + (int)m_cur, typeof(UInt16));
            Skip16();
            return data;
        }


        public Int32 ReadInt32()
        {
            Int32 data = Marshal.ReadInt32(m_buf.GetHandle() + (int)m_cur);
            Skip32();
            return data;
        }


        public UInt32 ReadUInt32()
        {
            UInt32 data = (UInt32)Marshal.PtrToStructure(m_buf.GetHandle() + (int)m_cur, typeof(UInt32));
            Skip32();
            return data;
        }


        public Int64 ReadInt64()
        {
            Int64 data =Marshal.ReadInt64(m_buf.GetHandle() + (int)m_cur);
            Skip64();
            return data;
        }


        public UInt64 ReadUInt64()
        {
            UInt64 data = (UInt64)Marshal.PtrToStructure(m_buf.GetHandle() + (int)m_cur, typeof(UInt64));
            Skip64();
            return data;
        }


        public Single ReadFloat32()
        {
            Single data = (Single)Marshal.PtrToStructure(m_buf.GetHandle() + (int)m_cur, typeof(Single));
            Skip32();
            return data;
        }

        public Double ReadFloat64()
        {
            Double data = (Double)Marshal.PtrToStructure(m_buf.GetHandle() + (int)m_cur, typeof(Double));
            Skip64();
            return data;
        }

        public IntPtr ReadIntPtr()
        {
            IntPtr data = Marshal.ReadIntPtr(m_buf.GetHandle() + (int)m_cur);
            SkipPtr();
            return data;
        }

        public string ReadString()
        {
            // The length counts bytes, not characters, and reading it already moves the cursor
            // past it. For "abc" the prefix 3 is read, three bytes are decoded, and the cursor
            // ends 7 bytes further on.
            UInt32 len = ReadUInt32();
            string str = Marshal.PtrToStringAnsi(m_buf.GetHandle() + (int)m_cur, (int)len);
            SkipBytes(len);
            return str;
        }

        public string ReadUTF8String()
        {
            UInt32 len = ReadUInt32();
            // Same layout as ReadString but decoded as UTF-8, so a two-byte character such as é
            // counts 2 toward len.
            string str = Marshal.PtrToStringUTF8(m_buf.GetHandle() + (int)m_cur, (int)len);
            SkipBytes(len);
            return str;
        }

        public List<string> ReadUTF8StringVector()
        {
            // A count of 0 gives an empty list; each element carries its own length prefix.
            UInt32 num = ReadUInt32();
            List<string> list = new List<string>();
            for (int i = 0; i < num; ++i)
            {
                list.Add(ReadUTF8String());
            }
            return list;
        }
        public SolvoMexBufferReader(SolvoMexBuffer buffer)
            : base(buffer)
        {

        }
    }
}
