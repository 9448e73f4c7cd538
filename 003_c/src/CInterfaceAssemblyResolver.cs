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
			// Set takes a folder; get returns the full dll path.
			m_path = value + "\\NationalInstruments.LabVIEW250.dll";
		}
	} // Path

	public static System.Reflection.Assembly Resolver(
		object __unnamed000,
		System.ResolveEventArgs args
	) {
		string text1;
		System.Reflection.Assembly assembly = null;
		try {
			text1 = args.Name;
			if (text1 != null && text1.Length != 0) {
				text1 = text1.Trim();
				string text2 = text1.ToLower(System.Globalization.CultureInfo.InvariantCulture);
				string text3 = "nationalinstruments.labview250";
				// Compares only the leading characters, ignoring case, so display names with
				// version and culture suffixes still match.
				if (string.Compare(text2, 0, "nationalinstruments.labview250", 0, text3.Length, true, System.Globalization.CultureInfo.InvariantCulture) == 0) {
					assembly = System.Reflection.Assembly.LoadFrom(m_path);
				}
			}
		} catch (System.Exception) {
			// Any load failure, including an unset Path, yields null.
			assembly = null;
		}
		return assembly;
	}

	static CInterfaceAssemblyResolver() {
		m_path = null;
		m_assemblyName = null;
		System.AppDomain currentDomain = System.AppDomain.CurrentDomain;
		System.ResolveEventHandler handler = new System.ResolveEventHandler(Resolver);
		currentDomain.AssemblyResolve += handler;
	}
}

}
