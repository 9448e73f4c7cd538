using Grpc.Net.Client;
using NationalInstruments.LicenseManagement.NilmCompatibility.V1;

namespace NationalInstruments.LicenseManagement.NilmCompatibility
{
    /// <summary>
    /// Forwards each call to the generated gRPC client; the async forms wrap the call in a
    /// GrpcAsyncUnaryCallAdapter. The channel belongs to the caller.
    /// </summary>
    internal sealed class NilmCompatibilityServiceClientAdapter : INilmCompatibilityServiceClientAdapter
    {
        private readonly NilmCompatibilityService.NilmCompatibilityServiceClient _client;

        public NilmCompatibilityServiceClientAdapter(GrpcChannel serverChannel)
        {
            _client = new NilmCompatibilityService.NilmCompatibilityServiceClient(serverChannel);
        }

        public ShutdownResponse Shutdown(ShutdownRequest request)
        {
            return _client.Shutdown(request);
        }

        public IGrpcAsyncUnaryCallAdapter<ShutdownResponse> ShutdownAsync(ShutdownRequest request)
        {
            return new GrpcAsyncUnaryCallAdapter<ShutdownResponse>(_client.ShutdownAsync(request));
        }

        public CreateSessionResponse CreateSession(CreateSessionRequest request)
        {
            return _client.CreateSession(request);
        }

        public IGrpcAsyncUnaryCallAdapter<CreateSessionResponse> CreateSessionAsync(CreateSessionRequest request)
        {
            return new GrpcAsyncUnaryCallAdapter<CreateSessionResponse>(_client.CreateSessionAsync(request));
        }

        public DeleteSessionResponse DeleteSession(DeleteSessionRequest request)
        {
            return _client.DeleteSession(request);
        }

        public IGrpcAsyncUnaryCallAdapter<DeleteSessionResponse> DeleteSessionAsync(DeleteSessionRequest request)
        {
            return new GrpcAsyncUnaryCallAdapter<DeleteSessionResponse>(_client.DeleteSessionAsync(request));
        }

        public CheckoutResponse Checkout(CheckoutRequest request)
        {
            return _client.Checkout(request);
        }

        public IGrpcAsyncUnaryCallAdapter<CheckoutResponse> CheckoutAsync(CheckoutRequest request)
        {
            return new GrpcAsyncUnaryCallAdapter<CheckoutResponse>(_client.CheckoutAsync(request));
        }

        public CheckoutUsingServerProductResponse CheckoutUsingServerProduct(CheckoutUsingServerProductRequest request)
        {
            return _client.CheckoutUsingServerProduct(request);
        }

        public IGrpcAsyncUnaryCallAdapter<CheckoutUsingServerProductResponse> CheckoutUsingServerProductAsync(CheckoutUsingServerProductRequest request)
        {
            return new GrpcAsyncUnaryCallAdapter<CheckoutUsingServerProductResponse>(_client.CheckoutUsingServerProductAsync(request));
        }

        public CheckinResponse Checkin(CheckinRequest request)
        {
            return _client.Checkin(request);
        }

        public IGrpcAsyncUnaryCallAdapter<CheckinResponse> CheckinAsync(CheckinRequest request)
        {
            return new GrpcAsyncUnaryCallAdapter<CheckinResponse>(_client.CheckinAsync(request));
        }

        public CheckinUsingServerProductResponse CheckinUsingServerProduct(CheckinUsingServerProductRequest request)
        {
            return _client.CheckinUsingServerProduct(request);
        }

        public IGrpcAsyncUnaryCallAdapter<CheckinUsingServerProductResponse> CheckinUsingServerProductAsync(CheckinUsingServerProductRequest request)
        {
            return new GrpcAsyncUnaryCallAdapter<CheckinUsingServerProductResponse>(_client.CheckinUsingServerProductAsync(request));
        }

        public IsBlockedGuestResponse IsBlockedGuest(IsBlockedGuestRequest request)
        {
            return _client.IsBlockedGuest(request);
        }

        public IGrpcAsyncUnaryCallAdapter<IsBlockedGuestResponse> IsBlockedGuestAsync(IsBlockedGuestRequest request)
        {
            return new GrpcAsyncUnaryCallAdapter<IsBlockedGuestResponse>(_client.IsBlockedGuestAsync(request));
        }

        public GetVlaPolicyValueResponse GetVlaPolicyValue(GetVlaPolicyValueRequest request)
        {
            return _client.GetVlaPolicyValue(request);
        }

        public IGrpcAsyncUnaryCallAdapter<GetVlaPolicyValueResponse> GetVlaPolicyValueAsync(GetVlaPolicyValueRequest request)
        {
            return new GrpcAsyncUnaryCallAdapter<GetVlaPolicyValueResponse>(_client.GetVlaPolicyValueAsync(request));
        }

        public GetCheckoutResultResponse GetCheckoutResult(GetCheckoutResultRequest request)
        {
            return _client.GetCheckoutResult(request);
        }

        public IGrpcAsyncUnaryCallAdapter<GetCheckoutResultResponse> GetCheckoutResultAsync(GetCheckoutResultRequest request)
        {
            return new GrpcAsyncUnaryCallAdapter<GetCheckoutResultResponse>(_client.GetCheckoutResultAsync(request));
        }

        public GetLicenseFileDirectoryResponse GetLicenseFileDirectory(GetLicenseFileDirectoryRequest request)
        {
            return _client.GetLicenseFileDirectory(request);
        }

        public IGrpcAsyncUnaryCallAdapter<GetLicenseFileDirectoryResponse> GetLicenseFileDirectoryAsync(GetLicenseFileDirectoryRequest request)
        {
            return new GrpcAsyncUnaryCallAdapter<GetLicenseFileDirectoryResponse>(_client.GetLicenseFileDirectoryAsync(request));
        }

        public GetCurrentUserInfoResponse GetCurrentUserInfo(GetCurrentUserInfoRequest request)
        {
            return _client.GetCurrentUserInfo(request);
        }

        public IGrpcAsyncUnaryCallAdapter<GetCurrentUserInfoResponse> GetCurrentUserInfoAsync(GetCurrentUserInfoRequest request)
        {
            return new GrpcAsyncUnaryCallAdapter<GetCurrentUserInfoResponse>(_client.GetCurrentUserInfoAsync(request));
        }

        public StartLicensingWizardResponse StartLicensingWizard(StartLicensingWizardRequest request)
        {
            return _client.StartLicensingWizard(request);
        }

        public IGrpcAsyncUnaryCallAdapter<StartLicensingWizardResponse> StartLicensingWizardAsync(StartLicensingWizardRequest request)
        {
            return new GrpcAsyncUnaryCallAdapter<StartLicensingWizardResponse>(_client.StartLicensingWizardAsync(request));
        }

        public GetPackageInfoForComponentResponse GetPackageInfoForComponent(GetPackageInfoForComponentRequest request)
        {
            return _client.GetPackageInfoForComponent(request);
        }

        public IGrpcAsyncUnaryCallAdapter<GetPackageInfoForComponentResponse> GetPackageInfoForComponentAsync(GetPackageInfoForComponentRequest request)
        {
            return new GrpcAsyncUnaryCallAdapter<GetPackageInfoForComponentResponse>(_client.GetPackageInfoForComponentAsync(request));
        }

        public GetSerialNumberResponse GetSerialNumber(GetSerialNumberRequest request)
        {
            return _client.GetSerialNumber(request);
        }

        public IGrpcAsyncUnaryCallAdapter<GetSerialNumberResponse> GetSerialNumberAsync(GetSerialNumberRequest request)
        {
            return new GrpcAsyncUnaryCallAdapter<GetSerialNumberResponse>(_client.GetSerialNumberAsync(request));
        }

        public GetSerialNumberResponse GetSerialNumberForServerCheckout(GetSerialNumberRequest request)
        {
            return _client.GetSerialNumberForServerCheckout(request);
        }

        public IGrpcAsyncUnaryCallAdapter<GetSerialNumberResponse> GetSerialNumberForServerCheckoutAsync(GetSerialNumberRequest request)
        {
            return new GrpcAsyncUnaryCallAdapter<GetSerialNumberResponse>(_client.GetSerialNumberForServerCheckoutAsync(request));
        }

        public GetEntitlementLineIdResponse GetEntitlementLineId(GetEntitlementLineIdRequest request)
        {
            return _client.GetEntitlementLineId(request);
        }

        public IGrpcAsyncUnaryCallAdapter<GetEntitlementLineIdResponse> GetEntitlementLineIdAsync(GetEntitlementLineIdRequest request)
        {
            return new GrpcAsyncUnaryCallAdapter<GetEntitlementLineIdResponse>(_client.GetEntitlementLineIdAsync(request));
        }

        public GetActivationCodeResponse GetActivationCode(GetActivationCodeRequest request)
        {
            return _client.GetActivationCode(request);
        }

        public IGrpcAsyncUnaryCallAdapter<GetActivationCodeResponse> GetActivationCodeAsync(GetActivationCodeRequest request)
        {
            return new GrpcAsyncUnaryCallAdapter<GetActivationCodeResponse>(_client.GetActivationCodeAsync(request));
        }

        public ReloadLicenseInformationResponse ReloadLicenseInformation(ReloadLicenseInformationRequest request)
        {
            return _client.ReloadLicenseInformation(request);
        }

        public IGrpcAsyncUnaryCallAdapter<ReloadLicenseInformationResponse> ReloadLicenseInformationAsync(ReloadLicenseInformationRequest request)
        {
            return new GrpcAsyncUnaryCallAdapter<ReloadLicenseInformationResponse>(_client.ReloadLicenseInformationAsync(request));
        }
    }

    internal sealed class NilmCompatibilityServiceClientAdapterFactory : INilmCompatibilityServiceClientAdapterFactory
    {
        public INilmCompatibilityServiceClientAdapter Create(GrpcChannel serverChannel)
        {
            return new NilmCompatibilityServiceClientAdapter(serverChannel);
        }
    }
}
