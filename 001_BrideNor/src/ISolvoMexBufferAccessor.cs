/*
 * Cursor moves shared by the buffer reader and writer: skipping a byte count, a pointer, a 16, 32
 * or 64-bit value, or a string.
 */
using System;

namespace BrideNor
{
    public interface ISolvoMexBufferAccessor
    {
        void SkipBytes(UInt32 num);
        void SkipPtr();
        void Skip16();
        void Skip32();
        void Skip64();
        void SkipString();
    }
}
