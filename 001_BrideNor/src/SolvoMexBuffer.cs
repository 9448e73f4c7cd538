/*
 * Holds a raw native handle and byte size for an interop buffer. One subclass is backed by
 * process-local heap memory and one by named shared memory. Alloc and Open reset state through
 * Init before acquiring memory. The shared-memory buffer keeps both the region handle, used to
 * close it, and the data handle that GetHandle returns.
 */
using System;

namespace BrideNor
{    
    public abstract class SolvoMexBuffer
    {
        protected nint m_handle;
        protected uint m_size;

        public abstract void Alloc(uint size);
        public abstract void Free();        
        public nint GetHandle()
        {
            return m_handle;
        }
        public uint GetSize()
        {
            return m_size;
        }
        protected virtual void Init()
        {
            m_handle = nint.Zero;
            m_size = 0;
        }
    }
    public class InProcessInteropBuffer : SolvoMexBuffer
    {
        public override void Alloc(uint size)
        {
            Init();
            m_handle = HeapMemory.Alloc(size);
            m_size = size;
        }
        public override void Free()
        {
            HeapMemory.Free(m_handle);
        }
        /// <summary>
        /// Wraps an existing handle without knowing its size, so m_size stays 0 after Init.
        /// </summary>
        public void Open(nint handle)
        {
            Init();
            m_handle = handle;
        }        
    }
    public class OutOfProcessInteropBuffer : SolvoMexBuffer
    {
        /// <summary>
        /// Init leaves the name empty, so the native side chooses one, which GetName then returns.
        /// </summary>
        public override void Alloc(uint size)
        {
            Init();
            m_smHandle = SharedMemory.OpenOrAlloc(ref m_name, size);
            m_handle = SharedMemory.GetSharedMemoryDataHandle(m_smHandle);
            m_size = size;
        }
        public override void Free()
        {
            Close();
        }

        /// <summary>
        /// If the native side reports a different name, the new handle is closed and
        /// InvalidOperationException is thrown; after success GetName equals name.
        /// </summary>
        public void Open(string name, uint size)
        {
            Init();
            m_name = name;
            m_smHandle = SharedMemory.OpenOrAlloc(ref m_name, size);
            if(m_name.CompareTo(name) != 0)
            {
                SharedMemory.Close(m_smHandle);
                throw new InvalidOperationException("Failed to open SharedMemory of name \"" + name + "\"");
            } 
            m_handle = SharedMemory.GetSharedMemoryDataHandle(m_smHandle);
            m_size = size;
        }
        public void Close()
        {
            SharedMemory.Close(m_smHandle);
        }
        public string GetName()
        {
            return m_name;
        }

        protected override void Init()
        {
            m_name = "";
            base.Init();
        }

        string m_name;        
        protected nint m_smHandle;

    }
}
