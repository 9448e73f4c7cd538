/*
 * Defines the license service's server calls in pairs: each operation has a blocking form
 * returning its response message and an Async form returning an IGrpcAsyncUnaryCallAdapter, which
 * the caller awaits for that same response type. The request and response types are the V1
 * protobuf messages. ILicenseClient declares mostly the same operations but changes several return
 * types, giving back a string session ID, ICheckoutResults, a tuple or nothing.
 * ICheckoutResultsFactory.Create receives this adapter together with a results ID.
 */
using Grpc.Net.Client;
using NationalInstruments.LicenseManagement.NilmCompatibility.V1;

namespace NationalInstruments.LicenseManagement.NilmCompatibility
{
    internal interface INilmCompatibilityServiceClientAdapter
    {
        /// <summary>
        /// ILicenseClient.ShutdownServer returns void, so this response does not reach its callers.
        /// </summary>
        ShutdownResponse Shutdown(ShutdownRequest shutdownRequest);
        IGrpcAsyncUnaryCallAdapter<ShutdownResponse> ShutdownAsync(ShutdownRequest request);
        /// <summary>
        /// ILicenseClient.CreateSession returns a string session ID where this returns the whole
        /// response message.
        /// </summary>
        CreateSessionResponse CreateSession(CreateSessionRequest request);
        IGrpcAsyncUnaryCallAdapter<CreateSessionResponse> CreateSessionAsync(CreateSessionRequest request);
        DeleteSessionResponse DeleteSession(DeleteSessionRequest request);
        IGrpcAsyncUnaryCallAdapter<DeleteSessionResponse> DeleteSessionAsync(DeleteSessionRequest request);
        /// <summary>
        /// ILicenseClient.Checkout returns ICheckoutResults instead, and
        /// ICheckoutResultsFactory.Create builds those from this adapter and a results ID.
        /// </summary>
        CheckoutResponse Checkout(CheckoutRequest request);
        IGrpcAsyncUnaryCallAdapter<CheckoutResponse> CheckoutAsync(CheckoutRequest request);
        /// <summary>
        /// This server-product variant has its own request and response types, unlike the serial
        /// number pair further down.
        /// </summary>
        CheckoutUsingServerProductResponse CheckoutUsingServerProduct(
            CheckoutUsingServerProductRequest request);
        IGrpcAsyncUnaryCallAdapter<CheckoutUsingServerProductResponse> CheckoutUsingServerProductAsync(
            CheckoutUsingServerProductRequest request);
        CheckinResponse Checkin(CheckinRequest checkinRequest);
        IGrpcAsyncUnaryCallAdapter<CheckinResponse> CheckinAsync(CheckinRequest checkinRequest);
        CheckinUsingServerProductResponse CheckinUsingServerProduct(CheckinUsingServerProductRequest request);
        IGrpcAsyncUnaryCallAdapter<CheckinUsingServerProductResponse> CheckinUsingServerProductAsync(
            CheckinUsingServerProductRequest request);
        IsBlockedGuestResponse IsBlockedGuest(IsBlockedGuestRequest request);
        IGrpcAsyncUnaryCallAdapter<IsBlockedGuestResponse> IsBlockedGuestAsync(IsBlockedGuestRequest request);
        GetVlaPolicyValueResponse GetVlaPolicyValue(GetVlaPolicyValueRequest request);
        IGrpcAsyncUnaryCallAdapter<GetVlaPolicyValueResponse> GetVlaPolicyValueAsync(
            GetVlaPolicyValueRequest request);
        /// <summary>
        /// Unlike most operations here, ILicenseClient declares no method of this name.
        /// </summary>
        GetCheckoutResultResponse GetCheckoutResult(GetCheckoutResultRequest request);
        IGrpcAsyncUnaryCallAdapter<GetCheckoutResultResponse> GetCheckoutResultAsync(
            GetCheckoutResultRequest request);
        GetLicenseFileDirectoryResponse GetLicenseFileDirectory(GetLicenseFileDirectoryRequest request);
        IGrpcAsyncUnaryCallAdapter<GetLicenseFileDirectoryResponse> GetLicenseFileDirectoryAsync(
            GetLicenseFileDirectoryRequest request);
        GetCurrentUserInfoResponse GetCurrentUserInfo(GetCurrentUserInfoRequest request);
        IGrpcAsyncUnaryCallAdapter<GetCurrentUserInfoResponse> GetCurrentUserInfoAsync(
            GetCurrentUserInfoRequest request);
        /// <summary>
        /// ILicenseClient's wizard methods return a tuple of ICheckoutResults and WizardResponse
        /// rather than this single response.
        /// </summary>
        StartLicensingWizardResponse StartLicensingWizard(StartLicensingWizardRequest request);
        IGrpcAsyncUnaryCallAdapter<StartLicensingWizardResponse> StartLicensingWizardAsync(
            StartLicensingWizardRequest request);
        GetPackageInfoForComponentResponse GetPackageInfoForComponent(GetPackageInfoForComponentRequest request);
        IGrpcAsyncUnaryCallAdapter<GetPackageInfoForComponentResponse> GetPackageInfoForComponentAsync(
            GetPackageInfoForComponentRequest request);
        GetSerialNumberResponse GetSerialNumber(GetSerialNumberRequest request);
        IGrpcAsyncUnaryCallAdapter<GetSerialNumberResponse> GetSerialNumberAsync(
            GetSerialNumberRequest request);
        /// <summary>
        /// This takes and returns the same types as GetSerialNumber, so only the method chosen
        /// distinguishes the two calls.
        /// </summary>
        GetSerialNumberResponse GetSerialNumberForServerCheckout(GetSerialNumberRequest request);
        IGrpcAsyncUnaryCallAdapter<GetSerialNumberResponse> GetSerialNumberForServerCheckoutAsync(
            GetSerialNumberRequest request);
        GetEntitlementLineIdResponse GetEntitlementLineId(GetEntitlementLineIdRequest request);
        IGrpcAsyncUnaryCallAdapter<GetEntitlementLineIdResponse> GetEntitlementLineIdAsync(
            GetEntitlementLineIdRequest request);
        GetActivationCodeResponse GetActivationCode(GetActivationCodeRequest request);
        IGrpcAsyncUnaryCallAdapter<GetActivationCodeResponse> GetActivationCodeAsync(
            GetActivationCodeRequest request);
        /// <summary>
        /// ILicenseClient returns this same response type from ReloadLicenseInformation, so the
        /// type passes through unchanged.
        /// </summary>
        ReloadLicenseInformationResponse ReloadLicenseInformation(ReloadLicenseInformationRequest request);
        IGrpcAsyncUnaryCallAdapter<ReloadLicenseInformationResponse> ReloadLicenseInformationAsync(
            ReloadLicenseInformationRequest request);
    }
}
