/*
 * Writes each message to a timestamped log file in the temp folder, then to the console.
 */
using System;
using System.IO;

namespace NationalInstruments.DotnetInstallers
{
  public class Logger
  {
    private readonly string _logPath;

    public Logger()
    {
      // The timestamp goes down to seconds, so Loggers created in the same second share one file.
      string timeStamp = DateTime.Now.ToString("yyyyMMddHHmmss");
      string logFileName = "acme-DotnetInstallerRunner_" + timeStamp + ".log";
      _logPath = Path.Combine(Path.GetTempPath(), logFileName);
    }
    
    public void Log(string message)
    {
      using (TextWriter tw = File.AppendText(_logPath))
      {
        tw.WriteLine(message);
      }
      Console.WriteLine(message);
    }
  }
}
