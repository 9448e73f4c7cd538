/*
 * Serves one assembly to the runtime when normal resolution fails: the static constructor hooks
 * AssemblyResolve, and the handler loads the file at Path for matching names.
 */
namespace c {
using System.Windows.Forms;

internal sealed class CInterfaceAssemblyResolver {
	private static string m_path;
	private static System.Reflection.AssemblyName m_assemblyName;

	public static string Path {
		get {
			return m_path;
		}
		set {
			// Callers pass a folder, and the getter returns the full file path.
			m_path = value + "\\NationalInstruments.LabVIEW250.dll";
		}
	} // Path

	public static System.Reflection.Assembly Resolver(
		object sender,
		System.ResolveEventArgs args
	) {
		string assemblyName;
		System.Reflection.Assembly assembly = null;
		try {
			assemblyName = args.Name;
			if (assemblyName != null && assemblyName.Length != 0) {
				assemblyName = assemblyName.Trim();
				string lowerName = assemblyName.ToLower(System.Globalization.CultureInfo.InvariantCulture);
				string servedName = "nationalinstruments.labview250";
				// Case-insensitive prefix test, so display names that carry version and culture
				// parts still match.
				if (string.Compare(lowerName, 0, servedName, 0, servedName.Length, true, System.Globalization.CultureInfo.InvariantCulture) == 0) {
					assembly = System.Reflection.Assembly.LoadFrom(m_path);
				}
			}
		} catch (System.Exception) {
			// Failures, such as Path never being set, resolve to null.
			assembly = null;
		}
		return assembly;
	}

	static CInterfaceAssemblyResolver() {
		m_path = null;
		m_assemblyName = null;
		System.AppDomain.CurrentDomain.AssemblyResolve += Resolver;
	}
}

}
