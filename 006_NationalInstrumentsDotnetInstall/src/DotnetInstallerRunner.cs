/*
 * Runs a .NET installer executable found beside this program, silently and without restarting, and
 * passes its exit code back as this program's own. Main checks for exactly one argument, then
 * RunInstallerExe resolves the path, starts the installer and waits for it. Main maps the
 * already-installed code to success and turns bad arguments or any exception into -1. One Logger
 * records every message.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace NationalInstruments.DotnetInstallers
{
  public static class DotnetInstallerRunner
  {
    private const string InstallerArguments = "/install /quiet /norestart";
    private const int Success = 0;
    /// <summary>
    /// Main treats this installer exit code as success, so running again after a finished install
    /// still reports 0.
    /// </summary>
    private const int ProductAlreadyInstalledError = 1638;

    public static int Main(string[] args)
    {
      Logger logger = new Logger();
      
      if (args.Length != 1)
      {
        logger.Log("Error: Please provide a single argument (the file name of the .NET installer executable).");
        return -1;
      }
      
      try
      {
        int returnCode = RunInstallerExe(args[0], logger);
        
        if (returnCode == ProductAlreadyInstalledError)
        {
          logger.Log("This version of .NET is already installed.");
          return Success;
        }
        return returnCode;
      }
      catch (Exception e)
      {
        logger.Log("An exception occurred: " + e.Message);
        return -1;
      }
    }

    private static int RunInstallerExe(string fileName, Logger logger)
    {
      int returnCode = Success;
      string fullPath = CreateFullPathFromCurrentLocation(fileName);
      using (Process process = Process.Start(fullPath, InstallerArguments))
      {
        // If Process.Start returns null, returnCode stays at Success (0).
        if (process != null)
        {
          logger.Log("Running " + fullPath + " " + InstallerArguments + "...");
          // 3600000 ms is one hour; a timeout throws, and Main reports -1.
          if (!process.WaitForExit(3600000))
          {
            throw new TimeoutException("The installer did not complete in the expected time.");
          }
          returnCode = process.ExitCode;
          logger.Log(string.Format("The installer exited with code {0}.", returnCode));
        }
      }
      return returnCode;
    }

    private static string CreateFullPathFromCurrentLocation(string fileName)
    {
      // The name is resolved against this assembly's folder, not the working directory.
      return Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), fileName);
    }
  }
}
