using Google.Protobuf.Collections;
using NationalInstruments.LicenseManagement.NilmCompatibility.V1;
using System;
using System.Threading.Tasks;

namespace NationalInstruments.LicenseManagement.NilmCompatibility
{
    /// <summary>
    /// Represents the results of a checkout from the gRPC server.
    /// </summary>
    public interface ICheckoutResults
    {
        /// <summary>
        /// The ID to the results.
        /// </summary>
        /// <remarks>
        /// This value is used to request more information about the checked out license from the gRPC server.
        /// You should not need to interact with this property.
        /// </remarks>
        string ResultsId { get; }

        /// <summary>
        /// Asynchronously gets the checkout status.
        /// </summary>
        /// <param name="checkoutData">The service's CheckoutData.</param>
        /// <returns>A checkout status.</returns>
        Task<CheckoutStatus> GetStatusAsync(CheckoutData checkoutData);

        /// <summary>
        /// Gets the checkout status.
        /// </summary>
        /// <param name="checkoutData">The service's CheckoutData.</param>
        /// <returns>A checkout status.</returns>
        CheckoutStatus GetStatus(CheckoutData checkoutData);

        /// <summary>
        /// Asynchronously gets the package name that's parent to the checked out component.
        /// </summary>
        /// <param name="checkoutData">The service's CheckoutData.</param>
        /// <returns>A package name.</returns>
        Task<string> GetParentPackageNameAsync(CheckoutData checkoutData);

        /// <summary>
        /// Gets the package name that's parent to the checked out component.
        /// </summary>
        /// <param name="checkoutData">The service's CheckoutData.</param>
        /// <returns>A package name.</returns>
        string GetParentPackageName(CheckoutData checkoutData);

        /// <summary>
        /// Asynchronously gets whether the checkout's licenses were checked out from a license server.
        /// </summary>
        /// <param name="checkoutData">The service's CheckoutData.</param>
        /// <returns>Whether the checkout's licenses are from a license server.</returns>
        Task<bool> IsCheckoutFromServerAsync(CheckoutData checkoutData);

        /// <summary>
        /// Gets whether the checkout's licenses were checked out from a license server.
        /// </summary>
        /// <param name="checkoutData">The service's CheckoutData.</param>
        /// <returns>Whether the checkout's licenses are from a license server.</returns>
        bool IsCheckoutFromServer(CheckoutData checkoutData);

        /// <summary>
        /// Asynchronously gets the license's expiration date.
        /// </summary>
        /// <param name="checkoutData">The service's CheckoutData.</param>
        /// <returns>A DateTime indicating when the checked out licenses expire.</returns>
        /// <remarks>
        /// This function is only applicable if the checkout was a success and not a demo.
        /// </remarks>
        Task<DateTime> WhenDoesSuccessExpireAsync(CheckoutData checkoutData);

        /// <summary>
        /// Gets the license's expiration date.
        /// </summary>
        /// <param name="checkoutData">The service's CheckoutData.</param>
        /// <returns>A DateTime indicating when the checked out licenses expire.</returns>
        /// <remarks>
        /// This function is only applicable if the checkout was a success and not a demo.
        /// </remarks>
        DateTime WhenDoesSuccessExpire(CheckoutData checkoutData);

        /// <summary>
        /// Asynchronously gets the end date of a demo if checked out as a demo.
        /// </summary>
        /// <param name="checkoutData">The service's CheckoutData.</param>
        /// <returns>Returns the date time of which the demo expires.</returns>
        Task<DateTime> WhenDoesFullDemoExpireAsync(CheckoutData checkoutData);

        /// <summary>
        /// Gets the end date of a demo if checked out as a demo.
        /// </summary>
        /// <param name="checkoutData">The service's CheckoutData.</param>
        /// <returns>Returns the date time of which the demo expires.</returns>
        DateTime WhenDoesFullDemoExpire(CheckoutData checkoutData);

        /// <summary>
        /// Asynchronously gets the amount of days left in the demo.
        /// </summary>
        /// <param name="checkoutData">The service's CheckoutData.</param>
        /// <returns>
        /// The lesser of time-based days, date-based days and usage-based days if the
        /// checkout results in a demo.
        /// </returns>
        Task<int> GetPotentialDemoDaysAsync(CheckoutData checkoutData);

        /// <summary>
        /// Gets the amount of days left in the demo.
        /// </summary>
        /// <param name="checkoutData">The service's CheckoutData.</param>
        /// <returns>
        /// The lesser of time-based days, date-based days and usage-based days if the
        /// checkout results in a demo.
        /// </returns>
        int GetPotentialDemoDays(CheckoutData checkoutData);

        /// <summary>
        /// Asynchronously gets the number of days left in the full demo.
        /// </summary>
        /// <param name="checkoutData">The service's CheckoutData.</param>
        /// <returns>
        /// The lesser of time-based days, date-based days and usage-based days if the
        /// checkout results in a demo.
        /// </returns>
        Task<int> GetPotentialFullDemoDaysAsync(CheckoutData checkoutData);

        /// <summary>
        /// Gets the number of days left in the full demo.
        /// </summary>
        /// <param name="checkoutData">The service's CheckoutData.</param>
        /// <returns>
        /// The lesser of time-based days, date-based days and usage-based days if the
        /// checkout results in a demo.
        /// </returns>
        int GetPotentialFullDemoDays(CheckoutData checkoutData);

        /// <summary>
        /// Asynchronously gets whether the demo can be extended.
        /// </summary>
        /// <param name="checkoutData">The service's CheckoutData.</param>
        /// <returns>Whether the demo is extendable.</returns>
        Task<bool> CanExtendDemoAsync(CheckoutData checkoutData);

        /// <summary>
        /// Gets whether the demo can be extended.
        /// </summary>
        /// <param name="checkoutData">The service's CheckoutData.</param>
        /// <returns>Whether the demo is extendable.</returns>
        bool CanExtendDemo(CheckoutData checkoutData);

        /// <summary>
        /// Asynchronously gets whether the checked out licenses are from a backup license.
        /// </summary>
        /// <remarks>
        /// If the license manager was unable to find a valid backup license
        /// or a valid new license, this will return the failure count of
        /// `old feature count storage`.
        /// </remarks>
        /// <param name="checkoutData">The service's CheckoutData.</param>
        /// <returns>Whether the licenses are from a backup license.</returns>
        Task<bool> IsSuccessFromBackupLicenseAsync(CheckoutData checkoutData);

        /// <summary>
        /// Gets whether the checked out licenses are from a backup license.
        /// </summary>
        /// <remarks>
        /// If the license manager was unable to find a valid backup license
        /// or a valid new license, this will return the failure count of
        /// `old feature count storage`.
        /// </remarks>
        /// <param name="checkoutData">The service's CheckoutData.</param>
        /// <returns>Whether the licenses are from a backup license.</returns>
        bool IsSuccessFromBackupLicense(CheckoutData checkoutData);

        /// <summary>
        /// Asynchronously gets whether the checked out licenses' host license has expired.
        /// </summary>
        /// <param name="checkoutData">The service's CheckoutData.</param>
        /// <returns>Whether the licenses' host license is expired.</returns>
        Task<bool> IsLocalLicenseExpiredAsync(CheckoutData checkoutData);

        /// <summary>
        /// Gets whether the checked out licenses' host license has expired.
        /// </summary>
        /// <param name="checkoutData">The service's CheckoutData.</param>
        /// <returns>Whether the licenses' host license is expired.</returns>
        bool IsLocalLicenseExpired(CheckoutData checkoutData);

        /// <summary>
        /// Asynchronously gets whether the system clock has been rollbacked since the last
        /// system clock check.
        /// </summary>
        /// <param name="checkoutData">The service's CheckoutData.</param>
        /// <returns>
        /// Whether the system clock has been rollbacked since the last
        /// system clock check.
        /// </returns>
        Task<bool> ClockRollbackOnLocalSystemAsync(CheckoutData checkoutData);

        /// <summary>
        /// Gets whether the system clock has been rollbacked since the last
        /// system clock check.
        /// </summary>
        /// <param name="checkoutData">The service's CheckoutData.</param>
        /// <returns>
        /// Whether the system clock has been rollbacked since the last
        /// system clock check.
        /// </returns>
        bool ClockRollbackOnLocalSystem(CheckoutData checkoutData);

        /// <summary>
        /// Asynchronously gets a series of tuples containing feature info
        /// along with whether the feature is locked and/or shared.
        /// </summary>
        /// <param name="checkoutData">The service's CheckoutData.</param>
        /// <returns>
        /// A protobuf object representing a series of tuples containing CheckoutResultHashType
        /// and whether the hash acquired from the licensing system's GetHashData exists in
        /// the overwriting list or restricted list.
        /// </returns>
        Task<RepeatedField<LicenseComplianceData>> GetLicenseComplianceDataAsync(CheckoutData checkoutData);

        /// <summary>
        /// Gets a series of tuples containing feature info
        /// along with whether the feature is locked and/or shared.
        /// </summary>
        /// <param name="checkoutData">The service's CheckoutData.</param>
        /// <returns>
        /// A protobuf object representing a series of tuples containing CheckoutResultHashType
        /// and whether the hash acquired from the licensing system's GetHashData exists in
        /// the overwriting list or restricted list.
        /// </returns>
        RepeatedField<LicenseComplianceData> GetLicenseComplianceData(CheckoutData checkoutData);

        /// <summary>
        /// Asynchronously gets a series of tuples containing feature info
        /// along with whether the feature is expired and/or historically used.
        /// </summary>
        /// <param name="checkoutData">The service's CheckoutData.</param>
        /// <returns>
        /// A protobuf object representing a series of tuples containing CheckoutResultHashType
        /// and whether the expired feature had a notice or app was failed up to 3 times.
        /// </returns>
        Task<RepeatedField<LicenseComplianceData>> GetExpiredComplianceDataAsync(CheckoutData checkoutData);

        /// <summary>
        /// Gets a series of tuples containing feature info
        /// along with whether the feature is expired and/or historically used.
        /// </summary>
        /// <param name="checkoutData">The service's CheckoutData.</param>
        /// <returns>
        /// A protobuf object representing a series of tuples containing CheckoutResultHashType
        /// and whether the expired feature had a notice or app was failed up to 3 times.
        /// </returns>
        RepeatedField<LicenseComplianceData> GetExpiredComplianceData(CheckoutData checkoutData);

        /// <summary>
        /// Asynchronously gets the checkout failure reason.
        /// </summary>
        /// <param name="checkoutData">The service's CheckoutData.</param>
        /// <returns>
        /// Returns a string indicating the checkout failure message or last demo message
        /// based on the checkout status in the form of { "message" }.
        /// If the checkout status is a success, this will return an null string.
        /// </returns>
        Task<string> GetFailureMessageAsync(CheckoutData checkoutData);

        /// <summary>
        /// Gets the checkout failure reason.
        /// </summary>
        /// <param name="checkoutData">The service's CheckoutData.</param>
        /// <returns>
        /// Returns a string indicating the checkout failure message or last demo message
        /// based on the checkout status in the form of { "message" }.
        /// If the checkout status is a success, this will return an null string.
        /// </returns>
        string GetFailureMessage(CheckoutData checkoutData);

        /// <summary>
        /// Asynchronously gets whether the license client requested a trial license.
        /// </summary>
        /// <param name="checkoutData">The service's CheckoutData.</param>
        /// <returns>Whether the license client enabled the proper flags to request a trial license.</returns>
        Task<bool> IsRequestTrialEnabledAsync(CheckoutData checkoutData);

        /// <summary>
        /// Gets whether the license client requested a trial license.
        /// </summary>
        /// <param name="checkoutData">The service's CheckoutData.</param>
        /// <returns>Whether the license client enabled the proper flags to request a trial license.</returns>
        bool IsRequestTrialEnabled(CheckoutData checkoutData);

        /// <summary>
        /// Asynchronously gets whether the licenses are trial licenses.
        /// </summary>
        /// <param name="checkoutData">The service's CheckoutData.</param>
        /// <returns>Whether the licenses are trial licenses.</returns>
        Task<bool> IsTrialAsync(CheckoutData checkoutData);

        /// <summary>
        /// Gets whether the licenses are trial licenses.
        /// </summary>
        /// <param name="checkoutData">The service's CheckoutData.</param>
        /// <returns>Whether the licenses are trial licenses.</returns>
        bool IsTrial(CheckoutData checkoutData);
    }
}
