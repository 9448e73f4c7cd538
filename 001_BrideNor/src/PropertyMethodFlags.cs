/*
 * A single flag bit, 0x08, marking a static member.
 */
using System;

namespace BrideNor
{
    public static class PropertyMethodFlags
    {
        public const Int32 kIsStatic = 0x08;
    }
}
