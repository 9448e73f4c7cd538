/*
 * Type flag bits from 0x01 to 0x40, each a distinct power of two, so they combine with OR. None is
 * 0. A by-ref enum, for example, is 0x01 | 0x10 = 0x11.
 */
using System;

namespace BrideNor
{
    public static class TypeFlags
    {
        public const Int32 kTypeIsEnum = 0x01;
        public const Int32 kTypeIsArrayOfEnum = 0x02;
        public const Int32 kTypeIsInterface = 0x04;
        public const Int32 kTypeIsArrayOfInterfaces = 0x08;
        public const Int32 kTypeIsByRef = 0x10;
        public const Int32 kTypeIsReturn = 0x20;
        public const Int32 kTypeIsWireOnly = 0x40;

        public const Int32 None = 0;
    }
}
