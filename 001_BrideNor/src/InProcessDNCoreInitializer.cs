/*
 * Native entry point that starts the managed side of the interop. It copies the buffer and event
 * names out of the host's InitArgs, then, on a thread-pool task, opens an
 * OutOfProcessDNCoreSession, runs ExecLoop until it returns, and closes it. Initialize itself
 * returns to the host at once.
 */
namespace BrideNor
{
    using System;
    using System.Runtime.InteropServices;
    using System.Threading.Tasks;

    public class InProcessDNCoreInitializer
    {
        /// <summary>
        /// Field order and types must match the structure the native host passes by pointer.
        /// </summary>
        public struct InitArgs
        {
            public unsafe char* TaskBufferName;
            public uint TaskBufferSize;
            public unsafe char* ManagedToNativeTaskBufferName;
            public uint ManagedToNativeTaskBufferSize;
            public unsafe char* HostCreatedEventName;
            public uint InteropVersion;

        }
        [UnmanagedCallersOnly]
        public static unsafe void Initialize(InitArgs* args)
        {
            // Everything is copied out on the calling thread, so the background task never reads
            // args after Initialize has returned.
            string nativeToManagedTaskBufferName = Marshal.PtrToStringUTF8((IntPtr)args->TaskBufferName);
            uint nativeToManagedTaskBufferSize = args->TaskBufferSize;
            string managedToNativeTaskBufferName = Marshal.PtrToStringUTF8((IntPtr)args->ManagedToNativeTaskBufferName);
            uint managedToNativeTaskBufferSize = args->ManagedToNativeTaskBufferSize;
            string hostCreatedEventName = Marshal.PtrToStringUTF8((IntPtr)args->HostCreatedEventName);
            uint interopVersion = args->InteropVersion;
            // The task is not awaited; if OpenSession or ExecLoop throws, CloseSession does not
            // run.
            _ = Task.Run(() =>
            {
                OutOfProcessDNCoreSession session = new OutOfProcessDNCoreSession();
                session.OpenSession(new OutOfProcessSessionArgs
                {
                    TaskBufferName = nativeToManagedTaskBufferName,
                    TaskBufferSize = nativeToManagedTaskBufferSize,
                    ManagedToNativeTaskBufferName = managedToNativeTaskBufferName,
                    ManagedToNativeTaskBufferSize = managedToNativeTaskBufferSize,
                    HostCreatedEventName = hostCreatedEventName,
                    InteropVersion = interopVersion
                });

                session.ExecLoop();
                session.CloseSession();
            });

        }
    }
}
