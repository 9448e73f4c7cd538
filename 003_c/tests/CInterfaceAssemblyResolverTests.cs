/*
 * Checks that the resolver serves NationalInstruments.LabVIEW250 from its Path folder and answers
 * null for that name when no path is set and for other names.
 */
using System;
using System.IO;
using System.Reflection;
using c;
using Xunit;

public class CInterfaceAssemblyResolverTests
{
  private static readonly string StandInFolder = Path.GetFullPath(Path.Combine(
    AppDomain.CurrentDomain.BaseDirectory, "../../../../../stubs/NationalInstruments.LabVIEW250/bin/Debug/net48"));

  [Fact]
  public void ServedNameResolvesFromPathAndOthersGiveNull()
  {
    // Clearing the private m_path through reflection puts the resolver back in its no-path state,
    // where even the served name gives null.
    typeof(CInterfaceAssemblyResolver).GetField("m_path", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
    Assert.Null(CInterfaceAssemblyResolver.Resolver(null, new ResolveEventArgs("NationalInstruments.LabVIEW250")));

    CInterfaceAssemblyResolver.Path = StandInFolder;
    // A lower-case name with a version still resolves, so the name match ignores case.
    Assembly served = Assembly.Load("nationalinstruments.labview250, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null");
    Assert.Equal("NationalInstruments.LabVIEW250", served.GetName().Name);
    Assert.Equal(StandInFolder, Path.GetDirectoryName(served.Location.Replace('\\', '/')));
    Assert.Null(CInterfaceAssemblyResolver.Resolver(null, new ResolveEventArgs("NationalInstruments.Other")));
  }
}
