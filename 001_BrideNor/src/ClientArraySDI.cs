/*
 * Holds three Cdecl delegates for native functions that act on an array handle; each takes the
 * handle first, returns a UInt32 status and gives any result through an out parameter.
 */
using System;
using System.Runtime.InteropServices;

namespace BrideNor
{
    public class ClientArraySDI
    {
        /// <summary>
        /// Cdecl matches native stack cleanup, so each delegate can be marshaled to or from a
        /// native function pointer.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate UInt32 GetElementPtrFn_t(
                IntPtr pArr,
                UInt32 index,
                out IntPtr outPElem
                );
        public GetElementPtrFn_t GetElementPtr;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate UInt32 GetLengthFn_t(
                IntPtr pArr,
                out UInt32 outLen
                );
        public GetLengthFn_t GetLength;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate UInt32 ResizeFn_t(
                IntPtr pArr,
                UInt32 len
                );
        public ResizeFn_t Resize;
    }
}
