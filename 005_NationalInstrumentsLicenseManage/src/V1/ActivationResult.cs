namespace NationalInstruments.LicenseManagement.NilmCompatibility.V1;

/// <summary>
/// Results of a software license activation
/// </summary>
public enum ActivationResult
{
    /// <summary>
    /// Do not use. 0 is a sentinel to determine if a value has been set and should not be used.
    /// The compiler will use this value if the field is not set.
    /// </summary>
    [global::Google.Protobuf.Reflection.OriginalName("ACTIVATION_RESULT_UNSPECIFIED")]
    Unspecified = 0,
    /// <summary>
    /// Activation was successful.
    /// </summary>
    [global::Google.Protobuf.Reflection.OriginalName("ACTIVATION_RESULT_SUCCESS")]
    Success = 1,
    /// <summary>
    /// There was some other failure.
    /// </summary>
    [global::Google.Protobuf.Reflection.OriginalName("ACTIVATION_RESULT_FAILURE")]
    Failure = 2,
    /// <summary>
    /// The system lacks a license file.
    /// </summary>
    [global::Google.Protobuf.Reflection.OriginalName("ACTIVATION_RESULT_FAILURE_LICENSE_FILE_NOT_PRESENT")]
    FailureLicenseFileNotPresent = 3,
    /// <summary>
    /// The user canceled the process.
    /// </summary>
    [global::Google.Protobuf.Reflection.OriginalName("ACTIVATION_RESULT_CANCELED")]
    Canceled = 4,
    /// <summary>
    /// The server reported an error.
    /// </summary>
    [global::Google.Protobuf.Reflection.OriginalName("ACTIVATION_RESULT_SERVER_ERROR")]
    ServerError = 5,
    /// <summary>
    /// The server was unreachable.
    /// </summary>
    [global::Google.Protobuf.Reflection.OriginalName("ACTIVATION_RESULT_NETWORK_CONNECTION_ERROR")]
    NetworkConnectionError = 6,
    /// <summary>
    /// An unknown error occurred.
    /// </summary>
    [global::Google.Protobuf.Reflection.OriginalName("ACTIVATION_RESULT_UNKNOWN_ERROR")]
    UnknownError = 7,
}
