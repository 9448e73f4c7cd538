/*
 * Maps managed objects to pointer-sized GCHandles and back, and keeps a table of delegates keyed
 * by event ID. GetHandle allocates one handle per object and caches it in m_knownHandles, while
 * GetEphemeralHandle allocates a new, uncached handle on every call. ReleaseHandle frees either
 * kind: it removes a cached handle from the table before freeing it, and frees an uncached one
 * directly. DecodeHandle turns a handle from either path back into its object until that handle is
 * freed.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Runtime.InteropServices;

namespace BrideNor
{
    public abstract class DNCoreSession : IDNCoreSession
    {
        protected ConcurrentDictionary<string, Delegate> DelegateForGivenID;
        /// <summary>
        /// Keyed by object equality, so objects that compare equal share one handle. The Lazy
        /// wrapper means a handle is allocated only for the entry that GetOrAdd actually stores.
        /// </summary>
        protected ConcurrentDictionary<object, Lazy<IntPtr>> m_knownHandles;
        public uint InteropVersion { get; set; } = 0;

        public object? DecodeHandle(IntPtr handle)
        {
            // GCHandle.FromIntPtr rejects a zero pointer, so zero is mapped to null first.
            if (handle == IntPtr.Zero)
            {
                return null;
            }
            GCHandle gc = GCHandle.FromIntPtr(handle);
            return gc.Target;
        }

        public IntPtr GetHandle(object? obj)
        {
            if (obj is null)
            {
                return IntPtr.Zero;
            }

            // GetOrAdd may run the factory more than once under contention, but only the stored
            // Lazy is ever evaluated, so the object gets a single GCHandle.
            var handle = m_knownHandles.GetOrAdd(obj, key =>
                new Lazy<IntPtr>(() => ReserveHandle(obj)));

            return handle.Value;
        }

        /// <summary>
        /// Not cached: two calls for the same object give two distinct handles, and each must be
        /// passed to ReleaseHandle on its own to be freed.
        /// </summary>
        public IntPtr GetEphemeralHandle(object? obj)
        {
            if (obj is null)
            {
                return IntPtr.Zero;
            }
            return ReserveHandle(obj);
        }

        private IntPtr ReserveHandle(object obj)
        {
            var gcHandle = GCHandle.Alloc(obj);
            return GCHandle.ToIntPtr(gcHandle);
        }

        public void ReleaseHandle(IntPtr handle)
        {
            if (handle == IntPtr.Zero)
            {
                return;
            }
            // We store data as the Lazy<IntPtr> value, so lookup with that
            var handleLookupKV = m_knownHandles.FirstOrDefault(kvp => kvp.Value.IsValueCreated && kvp.Value.Value.Equals(handle));
            // A linear scan over all entries that skips any Lazy not yet evaluated, so the search
            // never allocates. A default pair with a null key means the handle was not cached, for
            // example one from GetEphemeralHandle.
            if (handleLookupKV.Key is null)
            {
                try
                {
                    if (handle != IntPtr.Zero)
                    {
                        GCHandle gcHandle = GCHandle.FromIntPtr(handle);
                        if (gcHandle.IsAllocated)
                        {
                            gcHandle.Free();
                        }
                    }
                }
                catch (InvalidOperationException)
                {
                    // A handle that was already freed or was never valid ends up here and is only
                    // logged.
                    Logger.Instance.DebugInfo($"[ReleaseHandle]: Attempted to free invalid/double-freed handle: {handle}");
                }
                catch (Exception ex)
                {
                    Logger.Instance.DebugInfo($"[ReleaseHandle] Failed to free handle {handle}: {ex.Message}");
                }
            }
            else
            {
                // TryRemove data tracking on our ConcurrentDictionary, bypassing the user-defined key
                if (m_knownHandles.TryRemove(handleLookupKV))
                {
                    // Only the caller whose TryRemove succeeded gets here, so two concurrent
                    // releases of the same cached handle free it once.
                    GCHandle gcHandle = GCHandle.FromIntPtr(handle);
                    gcHandle.Free();
                }
            }
        }

        public Delegate? GetDelegateForEventID(string eventID)
        {
            if (DelegateForGivenID.TryGetValue(eventID, out Delegate? del))
            {
                return del;
            }
            
            return null;
        }

        public void ClearDelegateForEventID(string eventID)
        {
            DelegateForGivenID.TryRemove(eventID, out Delegate? _);
        }

        /// <summary>
        /// Overwrites any delegate already registered for the ID. ClearDelegateForEventID does
        /// nothing when the ID is absent.
        /// </summary>
        public void SetDelegateForEventID(string eventID, Delegate del)
        {
            DelegateForGivenID[eventID] = del;
        }

        protected DNCoreSession()
        {
            m_knownHandles = new ConcurrentDictionary<object, Lazy<IntPtr>>();
            DelegateForGivenID = new ConcurrentDictionary<string, Delegate>();
        }
    }
}
