/*
 * Wraps the native IPC library's heap memory, named shared memory and named event calls in static
 * C# methods. Every wrapper treats a nonzero native return as failure and throws
 * InvalidOperationException carrying the text from GetLastError, so callers never see raw status
 * codes. Shared memory and events are opened by name through a StringBuilder the native side may
 * rewrite, and the resulting name comes back through the ref argument. Each returned handle must
 * later go to the matching Close or Free.
 */
using System.Runtime.InteropServices;

namespace BrideNor
{
    public class IPCCommon
    {
        
        /// <summary>
        /// bufSize is in/out: it goes in as the buffer capacity and comes back as the size the
        /// message needs.
        /// </summary>
        [DllImport("niIPC.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void NIGetLastError(
            [Out][MarshalAs(UnmanagedType.LPStr)] System.Text.StringBuilder buf,
            [In, Out][MarshalAs(UnmanagedType.U4)] ref uint bufSize);


        /// <summary>
        /// Capacity of the name buffer sent to the native side when the caller's name is shorter
        /// than this.
        /// </summary>
        public static readonly uint GUID_LEN = 36;
        
        /// <summary>
        /// Tries a 1023-character buffer first. If the reported size exceeds what fit (the length
        /// plus a terminator), it reallocates to the reported size and asks again; a report of 1500
        /// leads to a second call with capacity 1499.
        /// </summary>
        public static string GetLastError()
        {
            uint bufSize = 1024;
            var buf = new System.Text.StringBuilder((int)bufSize-1);
            NIGetLastError(buf, ref bufSize);
            if(bufSize > buf.Length + 1)
            {
                buf = new System.Text.StringBuilder((int)bufSize-1);
                NIGetLastError(buf, ref bufSize);

            }
            
            return buf.ToString();
        }
    }

    public class HeapMemory
    {
        
        [DllImport("niIPC.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int AllocHeapMemory(
            [In][MarshalAs(UnmanagedType.U4)] uint size, 
            [MarshalAs(UnmanagedType.SysInt)] out System.IntPtr handle);
        
        [DllImport("niIPC.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int FreeHeapMemory(
            [In][MarshalAs(UnmanagedType.SysInt)] System.IntPtr handle);

        /// <summary>
        /// The returned handle becomes the base address that InProcessInteropBuffer hands to
        /// accessors; it must be released with Free.
        /// </summary>
        public static System.IntPtr Alloc(uint size)
        {            
            var err = AllocHeapMemory(size, out var handle);
            if (err != 0)
                throw new System.InvalidOperationException(IPCCommon.GetLastError());
            return handle;
        }

        public static void Free(System.IntPtr handle)
        {
            int err = FreeHeapMemory(handle);
            if (err != 0)
                throw new System.InvalidOperationException(IPCCommon.GetLastError());
        }
    }
    public class SharedMemory
    {
        [DllImport("niIPC.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int OpenOrAllocSharedMemory(
            [In][Out][MarshalAs(UnmanagedType.LPStr)] System.Text.StringBuilder name, 
            [In][MarshalAs(UnmanagedType.U4)] uint size, 
            [MarshalAs(UnmanagedType.SysInt)] out System.IntPtr handle);
        

        [DllImport("niIPC.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int CloseSharedMemory(
            [In][MarshalAs(UnmanagedType.SysInt)] System.IntPtr handle);

        [DllImport("niIPC.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int GetSharedMemoryDataHandle(
            [In][MarshalAs(UnmanagedType.SysInt)] System.IntPtr smHandle, 
            [MarshalAs(UnmanagedType.SysInt)] out System.IntPtr dataHandle);
        /// <summary>
        /// A name shorter than GUID_LEN, nonempty or not, is not passed on. An empty builder of
        /// GUID_LEN capacity is sent instead, and whatever the native call writes into it replaces
        /// name. A longer name is passed as is, and the ref value afterwards shows the name
        /// actually used; OutOfProcessInteropBuffer.Open compares it to detect a different name.
        /// </summary>
        public static System.IntPtr OpenOrAlloc(ref string name, uint size)
        {
            System.Text.StringBuilder sb;            
            if(name.Length < IPCCommon.GUID_LEN)
            {
                sb = new System.Text.StringBuilder((int)IPCCommon.GUID_LEN);
            }
            else
            {
                sb = new System.Text.StringBuilder(name);
            }
            var err = OpenOrAllocSharedMemory(sb, size, out var handle);
            if (err != 0)
                throw new System.InvalidOperationException(IPCCommon.GetLastError());
            name = sb.ToString();
            return handle;
        }
        public static void Close(System.IntPtr handle)
        {
            int err = CloseSharedMemory(handle); 
            if (err != 0)
                throw new System.InvalidOperationException(IPCCommon.GetLastError());
        }
        /// <summary>
        /// Shared memory has two handles. The one from OpenOrAlloc is needed for Close, and the
        /// data handle obtained here is used as the address of the mapped bytes.
        /// </summary>
        public static System.IntPtr GetSharedMemoryDataHandle(System.IntPtr smHandle)
        {
            System.IntPtr handle = System.IntPtr.Zero;
            int err = GetSharedMemoryDataHandle(smHandle, out handle);
            if (err != 0)
                throw new System.InvalidOperationException(IPCCommon.GetLastError());
            
            return handle;
        }
    }

    public class SynchEvent
    {   
        [DllImport("niIPC.dll", CallingConvention = CallingConvention.Cdecl)] 
        private static extern int OpenOrCreateEvent(
            [In][Out][MarshalAs(UnmanagedType.LPStr)] System.Text.StringBuilder name, 
            [MarshalAs (UnmanagedType.SysInt)] out System.IntPtr handle);
              
        [DllImport("niIPC.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int SignalEvent(
            [In][MarshalAs(UnmanagedType.SysInt)] System.IntPtr handle);

        [DllImport("niIPC.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int WaitOnEvent(
            [In][MarshalAs(UnmanagedType.SysInt)] System.IntPtr handle,
            [In][MarshalAs(UnmanagedType.I8)] long timeout);

        [DllImport("niIPC.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int CloseEvent(
            [In][MarshalAs (UnmanagedType.SysInt)] System.IntPtr handle);

        /// <summary>
        /// Same naming rule as SharedMemory.OpenOrAlloc: short names are replaced by the name the
        /// native call writes back.
        /// </summary>
        public static System.IntPtr OpenOrCreate(ref string name)
        {
            System.Text.StringBuilder sb;
            if (name.Length < IPCCommon.GUID_LEN)
            {
                sb = new System.Text.StringBuilder((int)IPCCommon.GUID_LEN);
            }
            else
            {
                sb = new System.Text.StringBuilder(name);
            }
            var err = OpenOrCreateEvent(sb, out var handle );
            if (err != 0)
                throw new System.InvalidOperationException(IPCCommon.GetLastError());
            name = sb.ToString();
            return handle;
        }
        public static void Signal(System.IntPtr handle)
        {
            var err = SignalEvent(handle);
            if(err != 0)
                throw new System.InvalidOperationException(IPCCommon.GetLastError());
        }
        /// <summary>
        /// Any nonzero status from the wait is raised as an exception, so callers can tell failures
        /// apart only by the message.
        /// </summary>
        public static void Wait(System.IntPtr handle, long timeout)
        {
            var err = WaitOnEvent(handle, timeout);
            if (err != 0)
                throw new System.InvalidOperationException(IPCCommon.GetLastError());
        }
        public static void Close(System.IntPtr handle)
        {
            var err = CloseEvent(handle);
            if(err != 0)
                throw new System.InvalidOperationException(IPCCommon.GetLastError());
        }
    }
}
