/*
 * Passes environment queries straight to System.Environment behind IEnvironmentAdapter, so code
 * that takes the interface can be handed another implementation instead.
 */
using System;

namespace NationalInstruments.LicenseManagement.NilmCompatibility
{
  /// <inheritdoc />
  public class EnvironmentAdapter : IEnvironmentAdapter
  {
    /// <inheritdoc />
    public bool Is64BitProcess()
    {
      return Environment.Is64BitProcess;
    }

    /// <inheritdoc />
    public string UserName
    {
      get { return Environment.UserName; }
    }

    /// <inheritdoc />
    public string MachineName
    {
      get { return Environment.MachineName; }
    }
  }
}
