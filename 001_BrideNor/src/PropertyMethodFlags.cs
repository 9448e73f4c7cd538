global using MethFlags = BrideNor.PropertyMethodFlags;
using System;

namespace BrideNor
{
    public static class PropertyMethodFlags
    {
        public const Int32 kIsStatic = 0x08;
        public const Int32 IS_STATIC = kIsStatic;
    }
}
