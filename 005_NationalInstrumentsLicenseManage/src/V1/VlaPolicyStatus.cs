namespace NationalInstruments.LicenseManagement.NilmCompatibility.V1;

/// <summary>
/// Outcome of a VLA policy value query.
/// </summary>
public enum VlaPolicyStatus
{
    /// <summary>
    /// Do not use. 0 is a sentinel to determine if a value has been set and should not be used.
    /// The compiler will use this value if the field is not set.
    /// </summary>
    [global::Google.Protobuf.Reflection.OriginalName("VLA_POLICY_STATUS_UNSPECIFIED")]
    Unspecified = 0,
    /// <summary>
    /// The policy value was read.
    /// </summary>
    [global::Google.Protobuf.Reflection.OriginalName("VLA_POLICY_STATUS_SUCCESS")]
    Success = 1,
    /// <summary>
    /// VLA policy lookup is not supported in this setup.
    /// </summary>
    [global::Google.Protobuf.Reflection.OriginalName("VLA_POLICY_STATUS_NOT_SUPPORTED")]
    NotSupported = 2,
    /// <summary>
    /// The policy query did not finish in time.
    /// </summary>
    [global::Google.Protobuf.Reflection.OriginalName("VLA_POLICY_STATUS_TIMEOUT")]
    Timeout = 3,
    /// <summary>
    /// Any other failure reading the policy.
    /// </summary>
    [global::Google.Protobuf.Reflection.OriginalName("VLA_POLICY_STATUS_FAILURE")]
    Failure = 4,
}
