namespace NationalInstruments.LicenseManagement.NilmCompatibility.V1;

/// <summary>
/// Results of a license checkout request
/// </summary>
public enum CheckoutStatus
{
    /// <summary>
    /// Do not use. 0 is a sentinel to determine if a value has been set and should not be used.
    /// The compiler will use this value if the field is not set.
    /// </summary>
    [global::Google.Protobuf.Reflection.OriginalName("CHECKOUT_STATUS_UNSPECIFIED")]
    Unspecified = 0,
    /// <summary>
    /// Not a demo and found valid license for all request name found in the checkout failure details
    /// </summary>
    [global::Google.Protobuf.Reflection.OriginalName("CHECKOUT_STATUS_SUCCESS")]
    Success = 1,
    /// <summary>
    /// All the demoable product are in demo mode, but has more time left in the demo period
    /// </summary>
    [global::Google.Protobuf.Reflection.OriginalName("CHECKOUT_STATUS_FULL_DEMO_SUCCESS")]
    FullDemoSuccess = 2,
    /// <summary>
    /// All the demoable product are in demo mode, but has reached the limitation
    /// </summary>
    [global::Google.Protobuf.Reflection.OriginalName("CHECKOUT_STATUS_DEMO_SUCCESS")]
    DemoSuccess = 3,
    /// <summary>
    /// Unable to start demo for all the demoable products, and unable to find valid license for at least one product name in the checkout failure details
    /// </summary>
    [global::Google.Protobuf.Reflection.OriginalName("CHECKOUT_STATUS_FAILURE")]
    Failure = 4,
}
