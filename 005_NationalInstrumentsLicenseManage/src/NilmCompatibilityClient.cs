using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Google.Protobuf.Collections;
using Grpc.Core;
using NationalInstruments.LicenseManagement.NilmCompatibility.V1;

namespace NationalInstruments.LicenseManagement.NilmCompatibility
{
    /// <summary>
    /// Each query sends a new request for ResultsId with the given CheckoutData, so two calls can
    /// see different answers if the service's results change in between.
    /// </summary>
    public class CheckoutResults : ICheckoutResults
    {
        private const string MissingCheckoutDataMessage = "CheckoutData not found in results.";

        public string ResultsId { get; }

        internal INilmCompatibilityServiceClientAdapter NilmCompatibilityServiceClientAdapter { get; }

        internal CheckoutResults(INilmCompatibilityServiceClientAdapter nilmCompatibilityServiceClientAdapter, string resultsId)
        {
            NilmCompatibilityServiceClientAdapter = nilmCompatibilityServiceClientAdapter;
            ResultsId = resultsId;
        }

        public async Task<bool> CanExtendDemoAsync(CheckoutData checkoutData)
        {
            var checkoutResult = await GetCheckoutResultsAsync(checkoutData);
            return CanExtendDemoCore(checkoutResult);
        }

        public bool CanExtendDemo(CheckoutData checkoutData)
        {
            var checkoutResult = GetCheckoutResult(checkoutData);
            return CanExtendDemoCore(checkoutResult);
        }

        private bool CanExtendDemoCore(V1.CheckoutResult checkoutResult)
        {
            return checkoutResult?.CanExtendDemo ?? false;
        }

        public async Task<bool> ClockRollbackOnLocalSystemAsync(CheckoutData checkoutData)
        {
            var checkoutResult = await GetCheckoutResultsAsync(checkoutData);
            return ClockRollbackOnLocalSystemCore(checkoutResult);
        }

        public bool ClockRollbackOnLocalSystem(CheckoutData checkoutData)
        {
            var checkoutResult = GetCheckoutResult(checkoutData);
            return ClockRollbackOnLocalSystemCore(checkoutResult);
        }

        private bool ClockRollbackOnLocalSystemCore(V1.CheckoutResult checkoutResult)
        {
            // Unlike the boolean queries that default to false, this one throws on a missing
            // result, because false would wrongly report that no rollback happened.
            if (checkoutResult == null) throw new KeyNotFoundException(MissingCheckoutDataMessage);
            return checkoutResult.ClockRollbackOnLocalSystem;
        }

        public async Task<string> GetParentPackageNameAsync(CheckoutData checkoutData)
        {
            var checkoutResult = await GetCheckoutResultsAsync(checkoutData);
            return GetParentPackageNameCore(checkoutResult);
        }

        public string GetParentPackageName(CheckoutData checkoutData)
        {
            var checkoutResult = GetCheckoutResult(checkoutData);
            return GetParentPackageNameCore(checkoutResult);
        }

        private string GetParentPackageNameCore(V1.CheckoutResult checkoutResult)
        {
          // Throws rather than returning an empty name, so a failed lookup is not mistaken for a
          // package with no parent.
          if (checkoutResult == null) throw new KeyNotFoundException(MissingCheckoutDataMessage);
            return checkoutResult.ParentPackageName;
        }

        public async Task<int> GetPotentialDemoDaysAsync(CheckoutData checkoutData)
        {
            var checkoutResult = await GetCheckoutResultsAsync(checkoutData);
            return GetPotentialDemoDaysCore(checkoutResult);
        }

        public int GetPotentialDemoDays(CheckoutData checkoutData)
        {
            var checkoutResult = GetCheckoutResult(checkoutData);
            return GetPotentialDemoDaysCore(checkoutResult);
        }

        private int GetPotentialDemoDaysCore(V1.CheckoutResult checkoutResult)
        {
            // Zero stands for both a failed lookup and a result with no demo days left; callers
            // cannot tell them apart.
            return checkoutResult?.PotentialDemoDays ?? 0;
        }

        public async Task<int> GetPotentialFullDemoDaysAsync(CheckoutData checkoutData)
        {
            var checkoutResult = await GetCheckoutResultsAsync(checkoutData);
            return GetPotentialFullDemoDaysCore(checkoutResult);
        }

        public int GetPotentialFullDemoDays(CheckoutData checkoutData)
        {
            var checkoutResult = GetCheckoutResult(checkoutData);
            return GetPotentialFullDemoDaysCore(checkoutResult);
        }

        private int GetPotentialFullDemoDaysCore(V1.CheckoutResult checkoutResult)
        {
            return checkoutResult?.PotentialFullDemoDays ?? 0;
        }

        public async Task<CheckoutStatus> GetStatusAsync(CheckoutData checkoutData)
        {
            var checkoutResult = await GetCheckoutResultsAsync(checkoutData);
            return GetStatusCore(checkoutResult);
        }

        public CheckoutStatus GetStatus(CheckoutData checkoutData)
        {
            var checkoutResult = GetCheckoutResult(checkoutData);
            return GetStatusCore(checkoutResult);
        }

        private CheckoutStatus GetStatusCore(V1.CheckoutResult checkoutResult)
        {
            // A missing result, whether the RPC failed or no entry exists, is reported as Failure,
            // not as an exception.
            return checkoutResult?.Status ?? CheckoutStatus.Failure;
        }

        public async Task<bool> IsCheckoutFromServerAsync(CheckoutData checkoutData)
        {
            var checkoutResult = await GetCheckoutResultsAsync(checkoutData);
            return IsCheckoutFromServerCore(checkoutResult);
        }

        public bool IsCheckoutFromServer(CheckoutData checkoutData)
        {
            var checkoutResult = GetCheckoutResult(checkoutData);
            return IsCheckoutFromServerCore(checkoutResult);
        }

        private bool IsCheckoutFromServerCore(V1.CheckoutResult checkoutResult)
        {
            // Throws on a missing result, so a failed call is never read as a local checkout.
            if (checkoutResult == null) throw new KeyNotFoundException(MissingCheckoutDataMessage);
            return checkoutResult.IsCheckoutFromServer;
        }

        public async Task<bool> IsLocalLicenseExpiredAsync(CheckoutData checkoutData)
        {
            var checkoutResult = await GetCheckoutResultsAsync(checkoutData);
            return IsLocalLicenseExpiredCore(checkoutResult);
        }

        public bool IsLocalLicenseExpired(CheckoutData checkoutData)
        {
            var checkoutResult = GetCheckoutResult(checkoutData);
            return IsLocalLicenseExpiredCore(checkoutResult);
        }

        private bool IsLocalLicenseExpiredCore(V1.CheckoutResult checkoutResult)
        {
            return checkoutResult?.IsLocalLicenseExpired ?? false;
        }

        public async Task<bool> IsSuccessFromBackupLicenseAsync(CheckoutData checkoutData)
        {
            var checkoutResult = await GetCheckoutResultsAsync(checkoutData);
            return IsSuccessFromBackupLicenseCore(checkoutResult);
        }

        public bool IsSuccessFromBackupLicense(CheckoutData checkoutData)
        {
            var checkoutResult = GetCheckoutResult(checkoutData);
            return IsSuccessFromBackupLicenseCore(checkoutResult);
        }

        private bool IsSuccessFromBackupLicenseCore(V1.CheckoutResult checkoutResult)
        {
            return checkoutResult?.IsSuccessFromBackupLicense ?? false;
        }

        public async Task<DateTime> WhenDoesFullDemoExpireAsync(CheckoutData checkoutData)
        {
            var checkoutResult = await GetCheckoutResultsAsync(checkoutData);
            return WhenDoesFullDemoExpireCore(checkoutResult);
        }

        public DateTime WhenDoesFullDemoExpire(CheckoutData checkoutData)
        {
            var checkoutResult = GetCheckoutResult(checkoutData);
            return WhenDoesFullDemoExpireCore(checkoutResult);
        }

        private DateTime WhenDoesFullDemoExpireCore(V1.CheckoutResult checkoutResult)
        {
            // DateTime.MinValue marks a missing result or an unset timestamp; ToDateTime returns a
            // UTC DateTime.
            return checkoutResult?.WhenDoesFullDemoExpire?.ToDateTime() ?? DateTime.MinValue;
        }

        public async Task<DateTime> WhenDoesSuccessExpireAsync(CheckoutData checkoutData)
        {
            var checkoutResult = await GetCheckoutResultsAsync(checkoutData);
            return WhenDoesSuccessExpireCore(checkoutResult);
        }

        public DateTime WhenDoesSuccessExpire(CheckoutData checkoutData)
        {
            var checkoutResult = GetCheckoutResult(checkoutData);
            return WhenDoesSuccessExpireCore(checkoutResult);
        }

        private DateTime WhenDoesSuccessExpireCore(V1.CheckoutResult checkoutResult)
        {
            // Same MinValue sentinel as WhenDoesFullDemoExpireCore; check for it before comparing
            // with the current time.
            return checkoutResult?.WhenDoesSuccessExpire?.ToDateTime() ?? DateTime.MinValue;
        }

        public async Task<RepeatedField<LicenseComplianceData>> GetLicenseComplianceDataAsync(CheckoutData checkoutData)
        {
            var checkoutResult = await GetCheckoutResultsAsync(checkoutData);
            return GetLicenseComplianceDataCore(checkoutResult);
        }

        public RepeatedField<LicenseComplianceData> GetLicenseComplianceData(CheckoutData checkoutData)
        {
            var checkoutResult = GetCheckoutResult(checkoutData);
            return GetLicenseComplianceDataCore(checkoutResult);
        }

        private RepeatedField<LicenseComplianceData> GetLicenseComplianceDataCore(V1.CheckoutResult checkoutResult)
        {
            // A missing result gives a fresh empty list, so callers can enumerate without a null
            // check, but changes to that list reach nothing.
            return checkoutResult?.ComplianceData ?? new RepeatedField<LicenseComplianceData>();
        }

        public async Task<RepeatedField<LicenseComplianceData>> GetExpiredComplianceDataAsync(CheckoutData checkoutData)
        {
            var checkoutResult = await GetCheckoutResultsAsync(checkoutData);
            return GetExpiredComplianceDataCore(checkoutResult);
        }

        public RepeatedField<LicenseComplianceData> GetExpiredComplianceData(CheckoutData checkoutData)
        {
            var checkoutResult = GetCheckoutResult(checkoutData);
            return GetExpiredComplianceDataCore(checkoutResult);
        }

        private RepeatedField<LicenseComplianceData> GetExpiredComplianceDataCore(V1.CheckoutResult checkoutResult)
        {
            // The empty fallback is new on each call, so a failure never shares state between
            // callers.
            return checkoutResult?.ExpiredComplianceData ?? new RepeatedField<LicenseComplianceData>();
        }

        public async Task<bool> IsRequestTrialEnabledAsync(CheckoutData checkoutData)
        {
            var checkoutResult = await GetCheckoutResultsAsync(checkoutData);
            return IsRequestTrialEnabledCore(checkoutResult);
        }

        public bool IsRequestTrialEnabled(CheckoutData checkoutData)
        {
            var checkoutResult = GetCheckoutResult(checkoutData);
            return IsRequestTrialEnabledCore(checkoutResult);
        }

        private bool IsRequestTrialEnabledCore(V1.CheckoutResult checkoutResult)
        {
            return checkoutResult?.IsRequestTrialEnabled ?? false;
        }

        public async Task<bool> IsTrialAsync(CheckoutData checkoutData)
        {
            var checkoutResult = await GetCheckoutResultsAsync(checkoutData);
            return IsTrialCore(checkoutResult);
        }

        public bool IsTrial(CheckoutData checkoutData)
        {
            var checkoutResult = GetCheckoutResult(checkoutData);
            return IsTrialCore(checkoutResult);
        }

        private bool IsTrialCore(V1.CheckoutResult checkoutResult)
        {
            return checkoutResult?.IsTrial ?? false;
        }

        public async Task<string> GetFailureMessageAsync(CheckoutData checkoutData)
        {
            var checkoutResult = await GetCheckoutResultsAsync(checkoutData);
            return GetFailureMessageCore(checkoutResult);
        }

        public string GetFailureMessage(CheckoutData checkoutData)
        {
            var checkoutResult = GetCheckoutResult(checkoutData);
            return GetFailureMessageCore(checkoutResult);
        }

        private string GetFailureMessageCore(V1.CheckoutResult checkoutResult)
        {
            // Throws rather than returning empty text, since an empty message could be read as
            // there being no failure.
            if (checkoutResult == null) throw new KeyNotFoundException(MissingCheckoutDataMessage);
            return checkoutResult.FailureMessage;
        }
        /// <summary>
        /// Any exception from the RPC, including cancellation and transport errors, is swallowed
        /// and turned into null, so callers cannot tell a failed call from a response without a
        /// result.
        /// </summary>
        private async Task<V1.CheckoutResult> GetCheckoutResultsAsync(CheckoutData checkoutData)
        {
          // Id ties the request to the results set this object was created for; CheckoutData picks
          // the entry within it.
          var getCheckoutResultRequest = new GetCheckoutResultRequest { CheckoutData = checkoutData, Id = ResultsId };

            try
            {
              var getCheckoutResultResponse = await NilmCompatibilityServiceClientAdapter.GetCheckoutResultAsync(getCheckoutResultRequest);
              return getCheckoutResultResponse.CheckoutResult;
            }
            catch (Exception)
            {
              return null;
            }
        }

        /// <summary>
        /// Blocking twin of GetCheckoutResultsAsync with the same rule: every failure becomes null.
        /// </summary>
        private V1.CheckoutResult GetCheckoutResult(CheckoutData checkoutData)
        {
            var getCheckoutResultRequest = new GetCheckoutResultRequest { CheckoutData = checkoutData, Id = ResultsId };

            try
            {
                var getCheckoutResultResponse = NilmCompatibilityServiceClientAdapter.GetCheckoutResult(getCheckoutResultRequest);
                return getCheckoutResultResponse.CheckoutResult;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }

    /// <summary>
    /// Lets callers build results objects through an interface so tests can replace them.
    /// </summary>
    internal sealed class CheckoutResultsFactory : ICheckoutResultsFactory
    {
        public ICheckoutResults Create(INilmCompatibilityServiceClientAdapter nilmCompatibilityServiceClientAdapter, string resultsId)
        {
            return new CheckoutResults(nilmCompatibilityServiceClientAdapter, resultsId);
        }
    }
}
