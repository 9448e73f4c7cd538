using System;
using System.IO;
using NationalInstruments.DotnetInstallers;
using Xunit;

public class DotnetInstallerRunnerTests
{
  [Fact]
  public void RunsTheInstallerBesideItAndReturnsItsExitCode()
  {
    string marker = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DotnetInstaller.installed");
    File.Delete(marker);
    try
    {
      Assert.Equal(0, DotnetInstallerRunner.Main(new[] { "DotnetInstaller.exe" }));
      Assert.Equal("/install /quiet /norestart", File.ReadAllText(marker));
      Assert.Equal(3, DotnetInstallerRunner.Main(new[] { "DotnetInstaller.exe" }));
    }
    finally
    {
      File.Delete(marker);
    }
  }

  [Fact]
  public void WrongArgumentCountGivesMinusOneWithTheUsage()
  {
    TextWriter original = Console.Out;
    StringWriter output = new StringWriter();
    Console.SetOut(output);
    try
    {
      Assert.Equal(-1, DotnetInstallerRunner.Main(new string[0]));
      Assert.Equal(-1, DotnetInstallerRunner.Main(new[] { "a", "b" }));
    }
    finally
    {
      Console.SetOut(original);
    }
    Assert.Contains("Please provide a single argument", output.ToString());
  }
}
