using Grpc.Net.Client;
using NationalInstruments.LicenseManagement.NilmCompatibility.V1;
using System;
using System.Runtime.Versioning;
using System.Threading.Tasks;

namespace NationalInstruments.LicenseManagement.NilmCompatibility
{
    /// <summary>
    /// Represents a client to the license manager.
    /// </summary>
    /// <remarks>
    /// This client uses a gRPC server that's started automatically.
    /// </remarks>
    [SupportedOSPlatform(PlatformConstants.Windows)]
    public interface ILicenseClient : IDisposable
    {
        /// <summary>
        /// Asynchronously starts a gRPC server and connects to it.
        /// </summary>
        Task ConnectToServerAsync();
        /// <summary>
        /// Starts a gRPC server and connects to it.
        /// </summary>
        void ConnectToServer();

        /// <summary>
        /// Asynchronously shuts down the connected gRPC server.
        /// </summary>
        Task ShutdownServerAsync();
        /// <summary>
        /// Shuts down the connected gRPC server.
        /// </summary>
        void ShutdownServer();

        /// <summary>
        /// Asynchronously creates a client session with the gRPC server.
        /// </summary>
        /// <returns>A session ID.</returns>
        Task<string> CreateSessionAsync();
        /// <summary>
        /// Creates a client session with the gRPC server.
        /// </summary>
        /// <returns>A session ID.</returns>
        string CreateSession();

        /// <summary>
        /// Asynchronously deletes a client session with the gRPC server.
        /// </summary>
        /// <param name="sessionId">The session ID.</param>
        Task DeleteSessionAsync(string sessionId);
        /// <summary>
        /// Deletes a client session with the gRPC server.
        /// </summary>
        /// <param name="sessionId">The session ID.</param>
        void DeleteSession(string sessionId);

        /// <summary>
        /// Asynchronously checks out a license.
        /// </summary>
        /// <param name="request">The checkout request.</param>
        /// <returns>A checkout result.</returns>
        Task<ICheckoutResults> CheckoutAsync(CheckoutRequest request);
        /// <summary>
        /// Checks out a license.
        /// </summary>
        /// <param name="request">The checkout request.</param>
        /// <returns>A checkout result.</returns>
        ICheckoutResults Checkout(CheckoutRequest request);

        /// <summary>
        /// Asynchronously checkout a license for the server product.
        /// </summary>
        /// <param name="request">The checkout request.</param>
        /// <returns>A checkout result.</returns>
        /// <remarks>
        /// For Support Use Only.
        /// </remarks>
        Task<ICheckoutResults> CheckoutUsingServerProductAsync(CheckoutUsingServerProductRequest request);
        /// <summary>
        /// Checkout a license for the server product.
        /// </summary>
        /// <param name="request">The checkout request.</param>
        /// <returns>A checkout result.</returns>
        /// <remarks>
        /// For Support Use Only.
        /// </remarks>
        ICheckoutResults CheckoutUsingServerProduct(CheckoutUsingServerProductRequest request);

        /// <summary>
        /// Asynchronously check in a checked out license to the license manager.
        /// </summary>
        /// <param name="request">The check in request.</param>
        Task CheckinAsync(CheckinRequest request);
        /// <summary>
        /// Check in a checked out license to the license manager.
        /// </summary>
        /// <param name="request">The check in request.</param>
        void Checkin(CheckinRequest request);

        /// <summary>
        /// Asynchronously check in a license checked out through the server product.
        /// </summary>
        /// <param name="request">The check in request.</param>
        /// <remarks>
        /// For Support Use Only.
        /// </remarks>
        Task CheckinUsingServerProductAsync(CheckinUsingServerProductRequest request);
        /// <summary>
        /// Check in a license checked out through the server product.
        /// </summary>
        /// <param name="request">The check in request.</param>
        /// <remarks>
        /// For Support Use Only.
        /// </remarks>
        void CheckinUsingServerProduct(CheckinUsingServerProductRequest request);

        /// <summary>
        /// Asynchronously determines whether the license connection uses a guest family dongle to communicate with the gRPC server.
        /// </summary>
        /// <param name="request">The IsBlockedGuest request.</param>
        /// <returns>Whether the license connection uses a guest family dongle.</returns>
        Task<IsBlockedGuestResponse> IsBlockedGuestAsync(IsBlockedGuestRequest request);
        /// <summary>
        /// Determines whether the license connection uses a guest family dongle to communicate with the gRPC server.
        /// </summary>
        /// <param name="request">The IsBlockedGuest request.</param>
        /// <returns>Whether the license connection uses a guest family dongle.</returns>
        IsBlockedGuestResponse IsBlockedGuest(IsBlockedGuestRequest request);

        /// <summary>
        /// Asynchronously gets the policy value from VLA.
        /// </summary>
        /// <param name="request">The GetVlaPolicyValue request.</param>
        /// <returns>The VLA policy value.</returns>
        Task<GetVlaPolicyValueResponse> GetVlaPolicyValueAsync(GetVlaPolicyValueRequest request);
        /// <summary>
        /// Gets the policy value from VLA.
        /// </summary>
        /// <param name="request">The GetVlaPolicyValue request.</param>
        /// <returns>The VLA policy value.</returns>
        GetVlaPolicyValueResponse GetVlaPolicyValue(GetVlaPolicyValueRequest request);

        /// <summary>
        /// Asynchronously gets the Windows User Licenses (aka the Agite/Cugos) directory.
        /// </summary>
        /// <param name="request">The GetLicenseFileDirectory request.</param>
        /// <returns>The Windows User Licenses (aka the Agite/Cugos) directory.</returns>
        Task<GetLicenseFileDirectoryResponse> GetLicenseFileDirectoryAsync(GetLicenseFileDirectoryRequest request);
        /// <summary>
        /// Gets the Windows User Licenses (aka the Agite/Cugos) directory.
        /// </summary>
        /// <param name="request">The GetLicenseFileDirectory request.</param>
        /// <returns>The Windows User Licenses (aka the Agite/Cugos) directory.</returns>
        GetLicenseFileDirectoryResponse GetLicenseFileDirectory(GetLicenseFileDirectoryRequest request);

        /// <summary>
        /// Asynchronously gets the current user's username and domain.
        /// </summary>
        /// <param name="request">The GetCurrentUserInfo request.</param>
        /// <returns>The current user's username and domain.</returns>
        Task<GetCurrentUserInfoResponse> GetCurrentUserInfoAsync(GetCurrentUserInfoRequest request);
        /// <summary>
        /// Gets the current user's username and domain.
        /// </summary>
        /// <param name="request">The GetCurrentUserInfo request.</param>
        /// <returns>The current user's username and domain.</returns>
        GetCurrentUserInfoResponse GetCurrentUserInfo(GetCurrentUserInfoRequest request);

        /// <summary>
        /// Asynchronously starts the Licensing Wizard to acquire and checkout licenses.
        /// </summary>
        /// <param name="request">The StartLicensingWizard request.</param>
        /// <returns>
        /// A tuple of <see cref="ICheckoutResults"/> and <see cref="WizardResponse"/>.
        /// Licenses are not checked out if the user cancels the Licensing Wizard. 
        /// </returns>
        Task<(ICheckoutResults, WizardResponse)> StartLicensingWizardAsync(StartLicensingWizardRequest request);
        /// <summary>
        /// Starts the Licensing Wizard to acquire and checkout licenses.
        /// </summary>
        /// <param name="request">The StartLicensingWizard request.</param>
        /// <returns>
        /// A tuple of <see cref="ICheckoutResults"/> and <see cref="WizardResponse"/>.
        /// Licenses are not checked out if the user cancels the Licensing Wizard. 
        /// </returns>
        (ICheckoutResults, WizardResponse) StartLicensingWizard(StartLicensingWizardRequest request);

        /// <summary>
        /// Asynchronously gets package information for the component.
        /// </summary>
        /// <param name="request">The GetPackageInfoForComponent request.</param>
        /// <returns>True, if the package information for the component was found successfully.</returns>
        Task<GetPackageInfoForComponentResponse> GetPackageInfoForComponentAsync(GetPackageInfoForComponentRequest request);
        /// <summary>
        /// Gets package information for the component.
        /// </summary>
        /// <param name="request">The GetPackageInfoForComponent request.</param>
        /// <returns>True, if the package information for the component was found successfully.</returns>
        GetPackageInfoForComponentResponse GetPackageInfoForComponent(GetPackageInfoForComponentRequest request);

        /// <summary>
        /// Asynchronously gets the serial number the package is licensed with.
        /// </summary>
        /// <param name="request">The GetSerialNumber request.</param>
        /// <returns>The serial number.</returns>
        Task<GetSerialNumberResponse> GetSerialNumberAsync(GetSerialNumberRequest request);
        /// <summary>
        /// Gets the serial number the package is licensed with.
        /// </summary>
        /// <param name="request">The GetSerialNumber request.</param>
        /// <returns>The serial number.</returns>
        GetSerialNumberResponse GetSerialNumber(GetSerialNumberRequest request);

        /// <summary>
        /// Asynchronously gets the serial number the license server is licensed with.
        /// </summary>
        /// <param name="request">The GetSerialNumber request.</param>
        /// <returns>The serial number.</returns>
        /// <remarks>
        /// For Support Use Only.
        /// </remarks>
        Task<GetSerialNumberResponse> GetSerialNumberForServerCheckoutAsync(GetSerialNumberRequest request);
        /// <summary>
        /// Gets the serial number the license server is licensed with.
        /// </summary>
        /// <param name="request">The GetSerialNumber request.</param>
        /// <returns>The serial number.</returns>
        /// <remarks>
        /// For Support Use Only.
        /// </remarks>
        GetSerialNumberResponse GetSerialNumberForServerCheckout(GetSerialNumberRequest request);

        /// <summary>
        /// Asynchronously gets the entitlement line ID the package is licensed with.
        /// </summary>
        /// <param name="request">The GetEntitlementLineId request.</param>
        /// <returns>The entitlement line ID.</returns>
        Task<GetEntitlementLineIdResponse> GetEntitlementLineIdAsync(GetEntitlementLineIdRequest request);
        /// <summary>
        /// Gets the entitlement line ID the package is licensed with.
        /// </summary>
        /// <param name="request">The GetEntitlementLineId request.</param>
        /// <returns>The entitlement line ID.</returns>
        GetEntitlementLineIdResponse GetEntitlementLineId(GetEntitlementLineIdRequest request);

        /// <summary>
        /// Asynchronously gets the activation code the package is licensed with.
        /// </summary>
        /// <param name="request">The GetActivationCode request.</param>
        /// <returns>The activation code.</returns>
        Task<GetActivationCodeResponse> GetActivationCodeAsync(GetActivationCodeRequest request);
        /// <summary>
        /// Gets the activation code the package is licensed with.
        /// </summary>
        /// <param name="request">The GetActivationCode request.</param>
        /// <returns>The activation code.</returns>
        GetActivationCodeResponse GetActivationCode(GetActivationCodeRequest request);

        /// <summary>
        /// Asynchronously reloads license information from disk.
        /// </summary>
        /// <param name="request">The ReloadLicenseInformation request.</param>
        Task<ReloadLicenseInformationResponse> ReloadLicenseInformationAsync(ReloadLicenseInformationRequest request);
        /// <summary>
        /// Reloads license information from disk.
        /// </summary>
        /// <param name="request">The ReloadLicenseInformation request.</param>
        ReloadLicenseInformationResponse ReloadLicenseInformation(ReloadLicenseInformationRequest request);
    }
}
