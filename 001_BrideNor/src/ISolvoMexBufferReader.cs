/*
 * Sequential reads from a shared buffer, each returning the value at the cursor and advancing past
 * it. The string forms read a length prefix before their bytes, and the vector form reads a count
 * before its strings.
 */
using System;
using System.Collections.Generic;

namespace BrideNor
{
    public interface ISolvoMexBufferReader : ISolvoMexBufferAccessor
    {
        byte ReadByte();
        sbyte ReadInt8();
        byte ReadUInt8();
        Int16 ReadInt16();
        UInt16 ReadUInt16();
        Int32 ReadInt32();
        UInt32 ReadUInt32();
        Int64 ReadInt64();
        UInt64 ReadUInt64();
        Single ReadFloat32();
        Double ReadFloat64();
        IntPtr ReadIntPtr();
        string ReadString();
        string ReadUTF8String();
        List<string> ReadUTF8StringVector();
    }
}
