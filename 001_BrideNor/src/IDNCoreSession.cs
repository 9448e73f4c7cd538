/*
 * Contract for a session that maps objects to IntPtr handles and back and releases those handles.
 * It also keeps one delegate per event ID string and carries an interop version number.
 */
using System;

namespace BrideNor
{
    public interface IDNCoreSession
    {
        IntPtr GetHandle(object obj);
        IntPtr GetEphemeralHandle(object obj);
        object DecodeHandle(IntPtr handle);
        void ReleaseHandle(IntPtr handle);
        Delegate GetDelegateForEventID(String eventID);
        void SetDelegateForEventID(String eventID, Delegate del);
        void ClearDelegateForEventID(String eventID);
        UInt32 InteropVersion { get; set; }
    };
}
