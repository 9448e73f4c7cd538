namespace NationalInstruments.LicenseManagement.NilmCompatibility
{
    /// <summary>
    /// A convenient abstraction over TapLicenseComplianceService.
    /// </summary>
    public interface ILicenseComplianceAdapter : System.IDisposable
    {
        /// <summary>
        /// Starts a license compliance session.
        /// </summary>
        /// <param name="clientId">The client ID.</param>
        /// <param name="clientVersion">The client version.</param>
        /// <param name="clientUid">The client UID.</param>
        void StartLicenseComplianceSession(string clientId, string clientVersion, string clientUid);

        /// <summary>
        /// Stops the current license compliance session.
        /// </summary>
        void StopLicenseComplianceSession();

        /// <summary>
        /// Reports a NILM feature ID and data through TAP.
        /// </summary>
        /// <param name="featureId">The feature ID.</param>
        /// <param name="featureData">The feature data.</param>
        void ReportNILMDataWithTAP(string featureId, string featureData);

        /// <summary>
        /// Reports NILM expired license data through TAP.
        /// </summary>
        /// <param name="licenseId">The license ID.</param>
        /// <param name="licenseData">The license data.</param>
        void ReportNILMExpiredDataWithTAP(string licenseId, string licenseData);
    }
}
