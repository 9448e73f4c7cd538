using Google.Protobuf;
using Google.Protobuf.WellKnownTypes;
using NationalInstruments.LicenseManagement.NilmCompatibility.V1;
using Xunit;

public class GeneratedContractTests
{
    [Fact]
    public void CheckoutResultSurvivesABinaryRoundTripAndUsesTheExistingDescriptor()
    {
        var result = new CheckoutResult
        {
            CheckoutData = new CheckoutData { RequestName = "Feature", Version = "1.0", RequestType = RequestType.Component },
            Status = CheckoutStatus.Failure,
            WhenDoesSuccessExpire = Timestamp.FromDateTime(new System.DateTime(2030, 1, 2, 0, 0, 0, System.DateTimeKind.Utc)),
            FailureMessage = "refused",
        };
        result.ComplianceData.Add(new LicenseComplianceData { ComponentName = "Component", ComponentVersion = "2.0" });

        var copy = CheckoutResult.Parser.ParseFrom(result.ToByteArray());

        Assert.Equal(result, copy);
        Assert.Equal(CheckoutStatus.Failure, copy.Status);
        Assert.Same(NilmCompatibilityServiceReflection.Descriptor, CheckoutResult.Descriptor.File);
    }
}
