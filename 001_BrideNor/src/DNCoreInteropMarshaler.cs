using System;
using System.Text;
using System.Runtime.InteropServices;



//******************************************************************************
//Define custom marshalers for Interop code.
//Marshaling will occurr in the background during interop
//******************************************************************************
namespace BrideNor
{

    /// <summary>
    /// Cleanup hooks do nothing. The -1 size is the value ICustomMarshaler uses for non-value
    /// types.
    /// </summary>
    public abstract class DNCoreInteropMarshaler : ICustomMarshaler
    {
        public virtual void CleanUpManagedData(Object ManagedObj)
        { }

        public virtual void CleanUpNativeData(IntPtr pNativeData)
        { }

        public virtual int GetNativeDataSize()
        { return -1; }

        public abstract IntPtr MarshalManagedToNative(Object managedObj);

        public abstract Object MarshalNativeToManaged(IntPtr pNativeData);
    }

    //the methodInfo object stores it's properties as unique handles, so this just passes them back and forth
    public class DNCoreEntityMarshaler : DNCoreInteropMarshaler
    {
        private static DNCoreEntityMarshaler s_instance;

        /// <summary>
        /// Objects cross the boundary as session handles, and DecodeHandle maps a handle back to
        /// its object.
        /// </summary>
        public override IntPtr MarshalManagedToNative(Object managedObj)
        {
            return InProcessDNCoreSession.GetInstance().GetHandle(managedObj);
        }

        public override Object MarshalNativeToManaged(IntPtr pNativeData)
        {
            return InProcessDNCoreSession.GetInstance().DecodeHandle(pNativeData);
        }

        /// <summary>
        /// The runtime passes the MarshalAs cookie here; it is ignored and one instance is shared.
        /// </summary>
        public static ICustomMarshaler GetInstance(string pstrCookie)
        {
            if (s_instance == null)
            {
                s_instance = new DNCoreEntityMarshaler();
            }

            return s_instance;
        }
    }

    //the event callbacks need a pointer to an array of pointers to parameters
    public class ParametersMarshaler : DNCoreInteropMarshaler
    {
        private static ParametersMarshaler s_instance;

        /// <summary>
        /// Same handle mapping as DNCoreEntityMarshaler.
        /// </summary>
        public override IntPtr MarshalManagedToNative(Object managedObj)
        {
            return InProcessDNCoreSession.GetInstance().GetHandle(managedObj);
        }

        public override Object MarshalNativeToManaged(IntPtr pNativeData)
        {
            return InProcessDNCoreSession.GetInstance().DecodeHandle(pNativeData);
        }

        public static ICustomMarshaler GetInstance(string pstrCookie)
        {
            if (s_instance == null)
            {
                s_instance = new ParametersMarshaler();
            }

            return s_instance;
        }
    }

    //LabVIEW 2009 doesn't support passing in strings via .NET Reflection (get Method Exception -> corrupted flags). We pass an array of bytes
    //that are first converted into a string for .NET. Return strings as byte arrays in an encoded block.
    public class StringMarshaler : DNCoreInteropMarshaler
    {
        private static StringMarshaler s_instance;

        public override IntPtr MarshalManagedToNative(Object managedObj)
        {
            //this is NOT aligned!!
            string stringArg = (string)managedObj;
            // One byte per character plus the terminator, so "abc" takes 4 bytes. Under ASCII
            // encoding, non-ASCII characters become '?'.
            IntPtr pMem = HeapMemory.Alloc((uint)(stringArg.Length + 1));

            //System.Text.Encoding.ASCII.GetBytes often returns a byte[] that contains at least 1 trailing \0 that we must strip. 
            //Using char[] instead is safer (see http://msdn.microsoft.com/en-us/library/system.text.encoding.asciiencoding.getbytes.aspx for why)
            Marshal.Copy(System.Text.Encoding.ASCII.GetBytes(stringArg.ToCharArray()), 0, pMem, stringArg.Length);
            //nul-terminate string
            Marshal.WriteByte(pMem + stringArg.Length, 0);
            return pMem;
        }

        public override Object MarshalNativeToManaged(IntPtr pNativeData)
        {
            // Reads up to the first zero byte using the system ANSI code page.
            return Marshal.PtrToStringAnsi(pNativeData);
        }

        public static ICustomMarshaler GetInstance(string pstrCookie)
        {
            if (s_instance == null)
            {
                s_instance = new StringMarshaler();
            }

            return s_instance;
        }
    }
    //numeric out values are passed as a pointer to a block that holds the number
    public class NumericMarshaler<T> : DNCoreInteropMarshaler where T : struct
    {
        private static NumericMarshaler<T> s_instance;

        public override IntPtr MarshalManagedToNative(Object managedObj)
        {
            IntPtr pMem = HeapMemory.Alloc((uint)Marshal.SizeOf<T>());
            Marshal.StructureToPtr((T)managedObj, pMem, false);
            return pMem;
        }

        public override Object MarshalNativeToManaged(IntPtr pNativeData)
        {
            return Marshal.PtrToStructure<T>(pNativeData);
        }

        public static ICustomMarshaler GetInstance(string pstrCookie)
        {
            if (s_instance == null)
            {
                s_instance = new NumericMarshaler<T>();
            }

            return s_instance;
        }
    }
}
