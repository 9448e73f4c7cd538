namespace NationalInstruments.LicenseManagement.NilmCompatibility.V1;

/// <summary>
/// The mode which controls whether to begin a demo based on if
/// the demoed component is newer than all included licenses (new version mode).
/// </summary>
public enum DemoStartMode
{
    /// <summary>
    /// Do not use. 0 is a sentinel to determine if a value has been set and should not be used.
    /// The compiler will use this value if the field is not set.
    /// </summary>
    [global::Google.Protobuf.Reflection.OriginalName("DEMO_START_MODE_UNSPECIFIED")]
    Unspecified = 0,
    /// <summary>
    /// Begins a demo whether or not the demoed component is newer than all included licenses.
    /// </summary>
    [global::Google.Protobuf.Reflection.OriginalName("DEMO_START_MODE_BEGIN_ANY_VERSION_DEMO")]
    BeginAnyVersionDemo = 1,
    /// <summary>
    /// Begins a demo only under the same-version rule described on the enum.
    /// </summary>
    [global::Google.Protobuf.Reflection.OriginalName("DEMO_START_MODE_BEGIN_ONLY_SAME_VERSION_DEMO")]
    BeginOnlySameVersionDemo = 2,
    /// <summary>
    /// Never begins a demo; checkout relies on existing licenses only.
    /// </summary>
    [global::Google.Protobuf.Reflection.OriginalName("DEMO_START_MODE_DO_NOT_BEGIN_DEMO")]
    DoNotBeginDemo = 3,
}
