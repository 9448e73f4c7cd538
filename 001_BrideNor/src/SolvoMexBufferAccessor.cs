/*
 * Base for code that reads or writes a SolvoMexBuffer through a byte cursor, m_cur, which starts
 * at 0 and is only moved forward here. Static helpers give the serialized size of strings and byte
 * arrays: a four-byte length prefix plus the payload, with null counting as zero bytes.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace BrideNor
{
    public abstract class SolvoMexBufferAccessor : ISolvoMexBufferAccessor
    {
        public void SkipBytes(uint num)
        {
            m_cur += num;
        }
        /// <summary>
        /// Pointer width depends on the process: 4 bytes in a 32-bit process, 8 in a 64-bit one.
        /// </summary>
        public void SkipPtr()
        {
            m_cur += (uint)Marshal.SizeOf(typeof(IntPtr));
        }
        public void Skip8()
        {
            m_cur++;
        }
        public void Skip16()
        {
            m_cur += 2;
        }
        public void Skip32()
        {
            m_cur += 4;
        }
        public void Skip64()
        {
            m_cur += 8;
        }
        /// <summary>
        /// Reads the four-byte length at the cursor from native memory, then skips the prefix and
        /// that many bytes; a length of 5 moves the cursor by 9.
        /// </summary>
        public void SkipString()
        {
            uint size = (uint)Marshal.PtrToStructure(m_buf.GetHandle() + (int) m_cur, typeof(uint));
            Skip32();
            SkipBytes(size);
        }
        /// <summary>
        /// Counts characters, not encoded bytes: for "é" this gives 5, where
        /// GetSerializedUTF8StrSize gives 6.
        /// </summary>
        public static uint GetSerializedStringSize(string str)
        {
            return str == null ? 0 : (uint)(sizeof(uint) + str.Length);
        }
        public static uint GetSerializedEncodedStrSize(byte[] bytes)
        {
            return bytes == null ? 0 : (uint)(sizeof(uint) + bytes.Length);
        }



        public static uint GetSerializedUTF8StrSize(string str)
        {
            return str == null ? 0 : (uint)(sizeof(uint) + Encoding.UTF8.GetByteCount(str));
        }
        protected SolvoMexBufferAccessor(SolvoMexBuffer buf) 
        { 
            m_buf = buf;
            m_cur = 0;
        }
        protected SolvoMexBuffer m_buf;
        protected uint m_cur;    
    }

    
}
