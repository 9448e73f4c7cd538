// Stand-in for the .NET installer that DotnetInstallerRunner runs: it prints its arguments,
// "installs" by leaving a marker file beside itself and exits 0; when the marker is already
// there it exits with a non-zero code of its own.
using System;
using System.IO;

public static class Program
{
  public const int AlreadyInstalled = 3;

  public static int Main(string[] args)
  {
    Console.WriteLine("DotnetInstaller " + string.Join(" ", args));
    string marker = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DotnetInstaller.installed");
    if (File.Exists(marker))
    {
      return AlreadyInstalled;
    }
    File.WriteAllText(marker, string.Join(" ", args));
    return 0;
  }
}
