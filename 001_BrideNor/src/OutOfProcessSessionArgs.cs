/*
 * Value struct of task buffer names and sizes, a host event name and an interop version. As a
 * struct it is copied on assignment and when passed.
 */
using System;

namespace BrideNor
{
    public struct OutOfProcessSessionArgs
    {
        public string TaskBufferName;
        public UInt32 TaskBufferSize;
        public string ManagedToNativeTaskBufferName;
        public UInt32 ManagedToNativeTaskBufferSize;
        public string HostCreatedEventName;
        public UInt32 InteropVersion;
    }
}
