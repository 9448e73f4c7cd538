namespace NationalInstruments.LicenseManagement.NilmCompatibility.V1;

/// <summary>
/// Request type to be used in checkout/anticipate request
/// </summary>
public enum RequestType
{
    /// <summary>
    /// Do not use. 0 is a sentinel to determine if a value has been set and should not be used.
    /// The compiler will use this value if the field is not set.
    /// </summary>
    [global::Google.Protobuf.Reflection.OriginalName("REQUEST_TYPE_UNSPECIFIED")]
    Unspecified = 0,
    /// <summary>
    /// Specifies to look up the license for a component.
    /// </summary>
    [global::Google.Protobuf.Reflection.OriginalName("REQUEST_TYPE_COMPONENT")]
    Component = 1,
    /// <summary>
    /// Specifies to look up the license for a package.
    /// </summary>
    [global::Google.Protobuf.Reflection.OriginalName("REQUEST_TYPE_PACKAGE")]
    Package = 2,
    /// <summary>
    /// Specifies to look up the license for a family.
    /// </summary>
    [global::Google.Protobuf.Reflection.OriginalName("REQUEST_TYPE_FAMILY")]
    Family = 3,
}
