using System;
using System.IO;
using System.Reflection;

// Sets the resolver's Path to the folder given as the argument, then loads the assembly it serves
// by name and asks for one it doesn't serve.
public static class Program
{
  public static int Main(string[] args)
  {
    c.CInterfaceAssemblyResolver.Path = Path.GetFullPath(args[0]);
    Assembly served = Assembly.Load("NationalInstruments.LabVIEW250");
    Console.WriteLine(served.FullName);
    Console.WriteLine(served.Location);
    Assembly other = c.CInterfaceAssemblyResolver.Resolver(null, new ResolveEventArgs("Some.Other.Assembly"));
    Console.WriteLine(other == null ? "Some.Other.Assembly: not resolved" : other.Location);
    return 0;
  }
}
