/*
 * Property bits for readable, writable and field-backed, combined with OR.
 */
using System;

namespace BrideNor
{
    public static class PropFlags
    {
        public const Int32 kDNPropRead = 0x01;
        public const Int32 kDNPropWrite = 0x02;
        public const Int32 kPropIsField = 0x04;
    }
}
