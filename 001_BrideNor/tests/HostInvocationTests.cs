/*
 * Calls Counter's methods and properties through the shared host and checks the text each call
 * returns, then calls the same task entry points directly in process. A method's result prints as
 * the return value, then count=, then each by-ref or out argument after the call as its position
 * and value. Load must run first in each host test because the calls use the variables it binds.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using BrideNor;
using Xunit;

public class HostInvocationTests
{
    private static void Load()
    {
        Host.Run($"kLoadAssm s: s:{Host.SamplePath} -> asm=p s s");
        Host.Run("kGetType p:$asm s:BrideNor.Sample.Counter -> counter=p u8");
        Host.Run("kGetType p:$asm s:BrideNor.Sample.Color -> color=p u8");
        Host.Run("kGetCtor p:$counter u32:1 i16:16 i32:1 -> ctor=p");
        Host.Run("kInvokeCtor p:$ctor u8:1 s:alpha -> instance=p [ i32 v ]");
    }

    /// <summary>
    /// Binds the found method to meth and invokes it; the default instance 0 serves static methods.
    /// </summary>
    private static string Call(string method, string lookup, string arguments, string instance = "0")
    {
        Host.Run($"kGetMeth p:$counter s:{method} {lookup} -> meth=p u8");
        return Host.Run($"kInvokeMeth p:$meth p:{instance} {arguments} -> v [ i32 v ]");
    }

    [Fact]
    public void MethodsTakeAndReturnEachKindOfValue()
    {
        Load();
        Assert.Equal("5 count=0", Call("Add", "u32:1 i16:5 i32:1", "u8:1 i32:5", "$instance"));
        // The two double parameters select the second Add overload: 1.5 + 2.25 = 3.75.
        Assert.Equal("3.75 count=0", Call("Add", "u32:2 i16:13 i32:1 i16:13 i32:1", "u8:1 f64:1.5 u8:1 f64:2.25", "$instance"));
        // The 64-bit value becomes Join's DateTime and upper is true, so abc becomes ABC, followed
        // by @ and the date.
        Assert.Equal("ABC@2022-09-28 count=0", Call("Join", "u32:3 i16:16 i32:1 i16:2 i32:1 i16:21 i32:1", "u8:1 s:abc u8:1 u8:1 u8:1 i64:638000000000000000"));
        // Sum gets the array 1, 2, 3 and no value for its out count; the list shows position 0 as
        // the array and position 1 as count 3.
        Assert.Equal("6 count=2 0 [3: 1, 2, 3] 1 3", Call("Sum", "u32:2 i16:18 i32:1 i16:5 i32:1 i16:5 i32:2", "u8:1 i32:1 i32:3 i32:1 i32:2 i32:3 u8:0"));
        // Double's by-ref 21 comes back as 42 at position 0, and the return is void.
        Assert.Equal("void count=1 0 42", Call("Double", "u32:1 i16:5 i32:3", "u8:1 i32:21"));
        Assert.Equal("[2x3: 0, 0, 0, 0, 0, 0] count=0", Call("Grid", "u32:2 i16:5 i32:1 i16:5 i32:1", "u8:1 i32:2 u8:1 i32:3"));
        // Next's enum parameter is given by the Color type handle; Green (2) doubles to Blue,
        // printed as its number 4.
        Assert.Equal("4 count=0", Call("Next", "u32:1 i16:32 p:$color i32:1", "u8:1 i32:2"));
        // Counter doesn't override ToString, so Describe appends the full type name.
        Assert.Equal("Counter:BrideNor.Sample.Counter count=0", Call("Describe", "u32:1 i16:23 p:$counter i32:1", "u8:1 p:$instance"));
        // u8:0 passes null for the object.
        Assert.Equal("null count=0", Call("Describe", "u32:1 i16:23 p:$counter i32:1", "u8:0"));
        // A thrown exception comes back as error text with a code and the exception's message.
        Assert.StartsWith("error 12: ", Call("Fail", "u32:0", "", "$instance"));
        Assert.Contains("Counter failed on purpose", Call("Fail", "u32:0", "", "$instance"));
        Assert.Equal("0", Host.Run("kReleaseInstance p:$instance -> i32"));
    }

    [Fact]
    public void PropertiesAndBoxedValues()
    {
        Load();
        Host.Run("kGetProp p:$counter s:Name -> name=p u8");
        Host.Run("kGetProp p:$counter s:Instances -> instances=p u8");
        Assert.Equal("alpha", Host.Run("kInvokePropGet p:$name p:$instance -> v"));
        Assert.Equal("0", Host.Run("kInvokePropSet p:$name p:$instance i16:16 s:beta -> i32"));
        Assert.Equal("beta", Host.Run("kInvokePropGet p:$name p:$instance -> v"));
        // Instances is static, so the instance handle is 0.
        Assert.Equal("0", Host.Run("kInvokePropSet p:$instances p:0 i16:5 i32:7 -> i32"));
        Assert.Equal("7", Host.Run("kInvokePropGet p:$instances p:0 -> v"));
        // Reading an instance property with no instance gives an error instead of a value.
        Assert.StartsWith("error ", Host.Run("kInvokePropGet p:$name p:0 -> v"));

        // An object-typed member holding a boxed int reports the int.
        Host.Run("kGetProp p:$counter s:Tag -> tag=p u8");
        Host.Run("kGetMeth p:$counter s:get_Tag u32:0 -> getTag=p u8");
        Assert.Equal("0", Host.Run("kInvokePropSet p:$tag p:$instance i16:5 i32:7 -> i32"));
        Assert.Equal("7", Host.Run("kInvokePropGet p:$tag p:$instance -> v"));
        Assert.Equal("7 count=0", Host.Run("kInvokeMeth p:$getTag p:$instance -> v [ i32 v ]"));

        Host.Run("kCreateBoxedValue i16:16 s:boxed -> box=p p");
        Assert.Equal("boxed", Host.Run("kResolveBoxedValue p:$box -> v"));
    }

    [Fact]
    public void InProcessEntryPointsGiveTheSameResults()
    {
        LoadAssemblyTask.LoadAssembly("BrideNor.Sample", out Assembly assm);
        GetTypeTask.GetType(assm, "BrideNor.Sample.Counter", out Type type);
        var objectT = new DNCoreObject_t();
        objectT.SetType(typeof(object));
        GetMethodTask.GetMethod(type, "Describe", new NIStdType[] { objectT }, new[] { ParameterFlags.kParamIn }, out MethodInfo describe);
        var ret = new ReturnableSerializedData();
        InvokeMethodTask.InvokeMethod(describe, null, new object[] { "text" }, ret);
        Assert.Equal("String:text", ret.ret);

        GetMethodTask.GetMethod(type, "Nope", new NIStdType[0], new int[0], out MethodInfo missing);
        Assert.Null(missing);

        // An object return goes to the native side through the host's handle callback.
        object passed = null;
        // The callback gives back 77 as the handle, and the marshaler must write it into the slot
        // that pData points at.
        NativeCallbacks.GetDNCoreObjectPtrCb_t callback = (IntPtr session, Type t, object obj, out IntPtr handle) => { passed = obj; handle = 77; return 0; };
        IntPtr slot = Marshal.AllocHGlobal(IntPtr.Size);
        var data = new ReturnableSerializedData { dataT = new DNCoreObject_t(), ret = type, pData = slot, GetDNCoreObjectPtrCb = callback };
        ClientReturnDataMarshaler.GetInstance("").MarshalManagedToNative(data);
        Assert.Same(type, passed);
        Assert.Equal(77, Marshal.ReadIntPtr(slot));
        // The slot came from AllocHGlobal, so FreeHGlobal releases it.
        Marshal.FreeHGlobal(slot);
    }
}
