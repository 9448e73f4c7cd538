namespace NationalInstruments.LicenseManagement.NilmCompatibility.V1;

/// <summary>
/// If you request activation of multiple components, this is the result.
/// </summary>
public enum MultipleActivationResult
{
    /// <summary>
    /// Do not use. 0 is a sentinel to determine if a value has been set and should not be used.
    /// The compiler will use this value if the field is not set.
    /// </summary>
    [global::Google.Protobuf.Reflection.OriginalName("MULTIPLE_ACTIVATION_RESULT_UNSPECIFIED")]
    Unspecified = 0,
    /// <summary>
    /// All activations were requested and successful.
    /// </summary>
    [global::Google.Protobuf.Reflection.OriginalName("MULTIPLE_ACTIVATION_RESULT_SUCCESS")]
    Success = 1,
    /// <summary>
    /// One or more requests was successful and failure result should look up the details.
    /// </summary>
    [global::Google.Protobuf.Reflection.OriginalName("MULTIPLE_ACTIVATION_RESULT_PARTIAL_SUCCESS")]
    PartialSuccess = 2,
    /// <summary>
    /// A decidedly not helpful failure
    /// </summary>
    [global::Google.Protobuf.Reflection.OriginalName("MULTIPLE_ACTIVATION_RESULT_FAILURE")]
    Failure = 3,
    /// <summary>
    /// The server was unreachable.
    /// </summary>
    [global::Google.Protobuf.Reflection.OriginalName("MULTIPLE_ACTIVATION_RESULT_FAILURE_NETWORK")]
    FailureNetwork = 4,
    /// <summary>
    /// The user canceled the process.
    /// </summary>
    [global::Google.Protobuf.Reflection.OriginalName("MULTIPLE_ACTIVATION_RESULT_FAILURE_CANCELED")]
    FailureCanceled = 5,
    /// <summary>
    /// An unknown error occurred.
    /// </summary>
    [global::Google.Protobuf.Reflection.OriginalName("MULTIPLE_ACTIVATION_RESULT_FAILURE_UNKNOWN")]
    FailureUnknown = 6,
}
