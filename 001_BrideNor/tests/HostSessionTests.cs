/*
 * Holds the shared host that the other host tests use, and tests the session itself: its alive
 * counter, ending its loops, runtime information and loading assemblies by name and by path. Host
 * creates one NativeHost lazily on first use and passes each command line to it.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

// One session serves the tests through the stand-in host; callbacks need the first one, so the
// tests take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class Host
{
    private static readonly Lazy<NativeHost> s_shared = new(() => new NativeHost());

    public static NativeHost Shared => s_shared.Value;

    public static readonly string SampleFolder = AppContext.BaseDirectory.TrimEnd('/');

    public static readonly string SamplePath = Path.Combine(SampleFolder, "BrideNor.Sample.dll");

    public static string Run(string line) => Shared.Run(line);
}

public class HostSessionTests
{
    [Fact]
    public void ASessionReportsAliveUntilItsExecutorLeavesItsLoop()
    {
        // This separate host can be destroyed without touching the shared one, and its counter
        // must keep rising while it runs.
        var host = new NativeHost(new[] { "10" });
        long first = host.AliveCounter;
        Thread.Sleep(200);
        Assert.True(host.AliveCounter > first);

        Assert.Equal("ok", host.Run("kDestroyHost"));
        long stopped = host.AliveCounter;
        Thread.Sleep(100);
        // After kDestroyHost the counter stays where it was.
        Assert.Equal(stopped, host.AliveCounter);
    }

    [Fact]
    public void DestroyNativeExecLoopEndsTheHostServiceLoop()
    {
        Assert.Equal("ok", Host.Run("kDestroyNativeExecLoop"));
        Assert.True(SpinWait.SpinUntil(() => !Host.Shared.ServiceRunning, 5000));
        // Restarting the service leaves the shared host usable for the tests that follow.
        Host.Shared.StartService();
    }

    [Fact]
    public void RuntimeVersionAndPath()
    {
        Assert.Equal(Environment.Version.ToString(), Host.Run("kGetRuntimeVersion -> s"));
        // The runtime path is the folder of the core library, with a trailing slash.
        Assert.Equal(Path.GetDirectoryName(typeof(object).Assembly.Location) + "/", Host.Run("kGetRuntimePath -> s"));
    }

    [Fact]
    public void AssembliesLoadByNameThroughTheSearchPathsAndByPath()
    {
        Assert.Equal("0", Host.Run($"kSetAssemblyLoaderSearchPaths u32:1 s:{Host.SampleFolder} -> i32"));
        string byName = Host.Run("kLoadAssm s:BrideNor.Sample s: -> byName=p s s");
        string byPath = Host.Run($"kLoadAssm s: s:{Host.SamplePath} -> byPath=p s s");
        string byFileName = Host.Run("kLoadAssm s: s:/elsewhere/BrideNor.Sample.dll -> p s s");

        Assert.EndsWith("PublicKeyToken=null " + Host.SamplePath, byName);
        // "byName=" is 7 characters, so [7..] takes the handle from the first word; loading by
        // path must give the same handle.
        Assert.Equal(byName.Split(' ')[0][7..], Host.Shared.Variables["byPath"]);
        // A path in a folder that doesn't exist still reports the sample's real location.
        Assert.EndsWith(" " + Host.SamplePath, byFileName);
        Assert.NotEqual("0", Host.Shared.Variables["byName"]);
        Assert.StartsWith("BrideNor.Sample, Version=1.0.0.0", Host.Run("kReflectAssm p:$byName -> s s"));
        Assert.Contains("BrideNor.Sample, Version=1.0.0.0", Host.Run("kEnumerateAssemblies -> [ s s ]"));
        Assert.Contains("System.Runtime, Version=", Host.Run($"kGetReferencedAssemblies s: s:{Host.SamplePath} -> [ s s ]"));
        Assert.Contains("System.Runtime, Version=", Host.Run("kGetReferencedAssemblies s:BrideNor.Sample s: -> [ s s ]"));
    }

    [Fact]
    public void IsDotNetAssemblyAndTheErrorForATextFile()
    {
        Assert.Equal("BrideNor.Sample, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null 1", Host.Run($"kIsDotNetAssm s:{Host.SamplePath} -> s u8"));

        string text = Path.Combine(Path.GetTempPath(), "not-an-assembly.txt");
        File.WriteAllText(text, "plain text");
        // A plain text file gives error text instead of a name and a flag.
        Assert.StartsWith("error 2: ", Host.Run($"kIsDotNetAssm s:{text} -> s u8"));
        File.Delete(text);
    }
}
