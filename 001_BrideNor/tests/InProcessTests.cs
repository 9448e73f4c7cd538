/*
 * Calls the load and type lookup entry points directly, without the host. An unknown assembly or
 * type name gives null instead of throwing, and converting one- and two-dimensional int arrays to
 * NIStdType and back returns the same Type.
 */
using System;
using System.Reflection;
using BrideNor;
using Xunit;

public class InProcessTests
{
    [Fact]
    public void LoadsAnAssemblyByNameAndFindsATypeInIt()
    {
        LoadAssemblyTask.LoadAssembly("BrideNor.Sample", out Assembly assm);
        LoadAssemblyTask.LoadAssembly("BrideNor.NoSuchAssembly", out Assembly none);
        GetTypeTask.GetType(assm, "BrideNor.Sample.Counter", out Type type);
        GetTypeTask.GetType(assm, "BrideNor.Sample.Missing", out Type missing);

        Assert.Equal("BrideNor.Sample", assm.GetName().Name);
        Assert.Equal("Counter", type.Name);
        Assert.Null(missing);
        Assert.Null(none);
        Assert.Equal(typeof(int[]), DNCoreInteropType.TypeFromNIStdType(DNCoreInteropType.NIStdTypeFromType(typeof(int[]))));
        Assert.Equal(typeof(int[,]), DNCoreInteropType.TypeFromNIStdType(DNCoreInteropType.NIStdTypeFromType(typeof(int[,]))));
    }
}
