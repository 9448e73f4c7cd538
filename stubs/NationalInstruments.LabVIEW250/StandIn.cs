// Stand-in for the product's NationalInstruments.LabVIEW250 assembly, which can't be had here:
// an empty library of that name, for c's CInterfaceAssemblyResolver to find.
namespace NationalInstruments.LabVIEW250
{
  internal static class StandIn
  {
  }
}
