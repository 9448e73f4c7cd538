/*
 * Holds one Cdecl delegate that reports a native string handle's length through outLen and returns
 * a UInt32 status.
 */
using System;
using System.Runtime.InteropServices;

namespace BrideNor
{
    public class ClientStringSDI
    {
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate UInt32 GetLengthFn_t(
                IntPtr pStr,
                out UInt32 outLen
                );
        public GetLengthFn_t GetLength;
    }

}
