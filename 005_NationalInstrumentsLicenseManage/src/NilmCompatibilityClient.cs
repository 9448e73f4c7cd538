/*
 * Starts a local license compatibility service process, finds its port through a temporary file,
 * and talks to it over gRPC. NilmCompatibilityClient.ConnectToServer reads the service executable
 * path from the registry and starts the process with an address-file path. It then polls that file
 * for the port and opens a loopback channel. Every later request goes through the one service
 * adapter created there, so ConnectToServer must run first. Checkout-style calls return a
 * CheckoutResults bound to that adapter and to the returned id. Each of its getters sends a fresh
 * GetCheckoutResult request and caches nothing, and Dispose releases the channel and the process
 * group.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.Versioning;
using System.Threading;
using System.Threading.Tasks;
using Google.Protobuf.Collections;
using Grpc.Core;
using Grpc.Net.Client;
using NationalInstruments.LicenseManagement.NilmCompatibility.V1;

namespace NationalInstruments.LicenseManagement.NilmCompatibility
{
    /// <summary>
    /// Handle for one checkout outcome held by the service. It keeps only the id and the adapter,
    /// and fetches each value on demand, so two calls can see different data if the service's state
    /// changes. Each query comes as a blocking and an Async pair that share one Core method, so
    /// both forms treat a missing result the same way.
    /// </summary>
    public class CheckoutResults : ICheckoutResults
    {
        /// <summary>
        /// Message for the KeyNotFoundException thrown by the four Core methods that have no
        /// neutral default: clock rollback, parent package name, checkout-from-server and failure
        /// message.
        /// </summary>
        private const string MissingCheckoutDataMessage = "CheckoutData not found in results.";

        public string ResultsId { get; }

        internal INilmCompatibilityServiceClientAdapter NilmCompatibilityServiceClientAdapter { get; }

        /// <summary>
        /// Neither argument is checked. A null adapter only shows up inside the getters, where the
        /// NullReferenceException is caught and becomes a null result.
        /// </summary>
        internal CheckoutResults(INilmCompatibilityServiceClientAdapter nilmCompatibilityServiceClientAdapter, string resultsId)
        {
            NilmCompatibilityServiceClientAdapter = nilmCompatibilityServiceClientAdapter;
            ResultsId = resultsId;
        }

        /// <summary>
        /// Awaits the service round trip, then applies the same mapping as the blocking
        /// CanExtendDemo.
        /// </summary>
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
            // A null result, from a failed call or a response without a CheckoutResult, reads as
            // false instead of throwing.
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
            // Unlike the boolean getters that fall back to false, this one has no default: a null
            // result becomes a KeyNotFoundException.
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
          // Throws on a null result in the same way as ClockRollbackOnLocalSystemCore; otherwise
          // returns the name exactly as the service sent it.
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
            // A missing result yields 0. For example, an RPC failure gives 0 potential demo days
            // rather than an exception.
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
            // A missing result is reported as CheckoutStatus.Failure, so an unreachable service
            // and a failed checkout return the same status.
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
            // Throws on a null result, like the other three getters without a neutral default.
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
            // A missing result reads as not expired.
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
            // Both null checks are needed: the result may be missing, and a present result may
            // have no timestamp set. Either case yields DateTime.MinValue.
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
            // Same two-step null handling as the full-demo expiry: a missing result or an unset
            // timestamp gives DateTime.MinValue.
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
            // A new empty RepeatedField is built on each miss, so a caller adding to the returned
            // list does not affect later calls.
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
            // Same fallback as the compliance data: an empty, freshly built list when the result
            // is missing.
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
            // A missing result reads as not a trial.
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
            // Throws on a null result, so a failure message is returned only when the service
            // actually answered.
            if (checkoutResult == null) throw new KeyNotFoundException(MissingCheckoutDataMessage);
            return checkoutResult.FailureMessage;
        }
        /// <summary>
        /// Shared by every Async getter. It pairs the caller's checkoutData with this handle's
        /// ResultsId and awaits the service. Any exception, including gRPC errors raised while
        /// awaiting, is swallowed and turned into null. The Core methods then map that null to a
        /// default or to a KeyNotFoundException.
        /// </summary>
        private async Task<V1.CheckoutResult> GetCheckoutResultsAsync(CheckoutData checkoutData)
        {
          var getCheckoutResultRequest = new GetCheckoutResultRequest { CheckoutData = checkoutData, Id = ResultsId };

            try
            {
              var getCheckoutResultResponse = await NilmCompatibilityServiceClientAdapter.GetCheckoutResultAsync(getCheckoutResultRequest);
              // This can itself be null when the response carries no CheckoutResult, and the Core
              // methods treat that the same as a failed call.
              return getCheckoutResultResponse.CheckoutResult;
            }
            catch (Exception)
            {
              return null;
            }
        }

        /// <summary>
        /// Blocking twin of GetCheckoutResultsAsync. It builds the same request and turns any
        /// exception into null in the same way.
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
    /// Only creates CheckoutResults. NilmCompatibilityClient receives it through its internal
    /// constructor and calls it once per checkout, server-product checkout or wizard start.
    /// </summary>
    internal sealed class CheckoutResultsFactory : ICheckoutResultsFactory
    {
        public ICheckoutResults Create(INilmCompatibilityServiceClientAdapter nilmCompatibilityServiceClientAdapter, string resultsId)
        {
            return new CheckoutResults(nilmCompatibilityServiceClientAdapter, resultsId);
        }
    }
    /// <summary>
    /// Starts the compatibility service found through the registry, reads the port that it writes
    /// to its address file, and forwards every call to it over a loopback gRPC channel.
    /// </summary>
    [SupportedOSPlatform(PlatformConstants.Windows)]
    public sealed class NilmCompatibilityClient : ILicenseClient
    {
        /// <summary>
        /// Path under the local-machine registry hive, opened through CreateLocalMachine. Its
        /// ServicePath value names the service executable.
        /// </summary>
        internal const string ServiceRegistryKey = @"SOFTWARE\National Instruments\License Manager\NilmCompatibility";
        internal const string ServiceExecutableValue = "ServicePath";
        /// <summary>
        /// Upper bound for ReadServicePort's polling. With a 100 ms pause between attempts, this
        /// allows roughly 300 reads before the TimeoutException.
        /// </summary>
        private static readonly TimeSpan AddressFileTimeout = TimeSpan.FromSeconds(30);

        private readonly IRegistryKeyAdapterFactory _registryKeyAdapterFactory;
        private readonly IFileAdapter _fileAdapter;
        private readonly IProcessAdapterFactory _processAdapterFactory;
        private readonly IProcessGroupFactory _processGroupFactory;
        private readonly IFileStreamAdapterFactory _fileStreamAdapterFactory;
        private readonly IStreamReaderAdapterFactory _streamReaderAdapterFactory;
        private readonly INilmCompatibilityServiceClientAdapterFactory _serviceClientAdapterFactory;
        private readonly ICheckoutResultsFactory _checkoutResultsFactory;

        /// <summary>
        /// These three fields are set only by ConnectToServer. Until it gets that far, any
        /// forwarding method dereferences a null _service and throws NullReferenceException.
        /// </summary>
        private IProcessGroup _processGroup;
        private GrpcChannel _channel;
        private INilmCompatibilityServiceClientAdapter _service;

        /// <summary>
        /// Wires a concrete adapter or factory for each dependency; the internal constructor
        /// accepts other implementations.
        /// </summary>
        public NilmCompatibilityClient()
            : this(new RegistryKeyAdapterFactory(), new FileAdapter(), new ProcessAdapterFactory(), new ProcessGroupFactory(),
                  new FileStreamAdapterFactory(), new StreamReaderAdapterFactory(), new NilmCompatibilityServiceClientAdapterFactory(),
                  new CheckoutResultsFactory())
        {
        }

        /// <summary>
        /// Stores the dependencies without checks. Nothing is read, started or contacted until
        /// ConnectToServer.
        /// </summary>
        internal NilmCompatibilityClient(
            IRegistryKeyAdapterFactory registryKeyAdapterFactory,
            IFileAdapter fileAdapter,
            IProcessAdapterFactory processAdapterFactory,
            IProcessGroupFactory processGroupFactory,
            IFileStreamAdapterFactory fileStreamAdapterFactory,
            IStreamReaderAdapterFactory streamReaderAdapterFactory,
            INilmCompatibilityServiceClientAdapterFactory serviceClientAdapterFactory,
            ICheckoutResultsFactory checkoutResultsFactory)
        {
            _registryKeyAdapterFactory = registryKeyAdapterFactory;
            _fileAdapter = fileAdapter;
            _processAdapterFactory = processAdapterFactory;
            _processGroupFactory = processGroupFactory;
            _fileStreamAdapterFactory = fileStreamAdapterFactory;
            _streamReaderAdapterFactory = streamReaderAdapterFactory;
            _serviceClientAdapterFactory = serviceClientAdapterFactory;
            _checkoutResultsFactory = checkoutResultsFactory;
        }

        public Task ConnectToServerAsync()
        {
            // Runs the whole blocking connect, including up to 30 s of polling with Thread.Sleep,
            // on a thread-pool thread.
            return Task.Run(ConnectToServer);
        }

        public void ConnectToServer()
        {
            // The executable is resolved first, so a missing service fails with
            // FileNotFoundException before any process is started.
            string executable = FindServiceExecutable();
            // A fresh GUID in "N" form (32 hex digits, no hyphens) gives each connect its own file
            // in the temp folder, of the form NilmCompatibility-<32 hex digits>.address.
            string addressFile = Path.Combine(Path.GetTempPath(), "NilmCompatibility-" + Guid.NewGuid().ToString("N") + ".address");

            // The address-file path is added as a single ArgumentList entry, so spaces in the temp
            // path need no manual quoting.
            var process = _processAdapterFactory.Create(new ProcessStartInfo(executable) { UseShellExecute = false });
            process.StartInfo.ArgumentList.Add(addressFile);
            // The group is created before Start, and the handle is added only after Start, once
            // the process exists. Dispose later releases the group.
            _processGroup = _processGroupFactory.Create();
            process.Start();
            _processGroup.AddProcess(process.Handle);

            // Blocks until the service writes its port or AddressFileTimeout passes. On a timeout,
            // the started process stays registered in _processGroup and _channel stays null.
            string port = ReadServicePort(addressFile);
            // By this point the port has been read and the reader's stream has been closed, so the
            // temp file is no longer needed.
            File.Delete(addressFile);
            _channel = GrpcChannel.ForAddress("http://127.0.0.1:" + port);
            // Every later forwarding method and every CheckoutResults handle goes through this
            // single adapter.
            _service = _serviceClientAdapterFactory.Create(_channel);
        }

        private string FindServiceExecutable()
        {
            // Both the hive and the subkey are disposed when the lookup ends, whether it returns
            // or throws.
            using (var localMachine = _registryKeyAdapterFactory.CreateLocalMachine())
            using (var key = localMachine.OpenSubKey(ServiceRegistryKey))
            {
                // A missing subkey gives a null key, and a missing or non-string value gives null
                // through 'as'. All of these cases reach the check below.
                var executable = key?.GetValue(ServiceExecutableValue) as string;
                if (string.IsNullOrEmpty(executable) || !_fileAdapter.Exists(executable))
                {
                    // The file name carried by the exception is the registry value, or null when
                    // none was found.
                    throw new FileNotFoundException("The license compatibility service was not found.", executable);
                }
                return executable;
            }
        }

        /// <summary>
        /// The service writes its port to the file once it listens; until then the file is missing
        /// or empty, and the read is tried again.
        /// </summary>
        private string ReadServicePort(string addressFile)
        {
            // The deadline is computed once in UTC, so local time-zone or daylight-saving shifts
            // during the wait do not change it.
            var deadline = DateTime.UtcNow + AddressFileTimeout;
            while (true)
            {
                try
                {
                    // The open is retried each round. While the file does not exist yet,
                    // FileNotFoundException, a subclass of IOException, is absorbed by the catch
                    // below. Sharing ReadWrite and Delete lets the open succeed while the service
                    // still holds the file for writing.
                    using (var stream = _fileStreamAdapterFactory.Create(addressFile, FileMode.Open, FileAccess.Read,
                        FileShare.ReadWrite | FileShare.Delete, 4096, FileOptions.None))
                    {
                        stream.Seek(0, SeekOrigin.Begin);
                        // leaveOpen: true stops the reader from disposing the stream; the outer
                        // using still closes the stream at the end of each attempt.
                        using (var reader = _streamReaderAdapterFactory.Create(stream, leaveOpen: true))
                        {
                            string line = reader.ReadLine();
                            // An empty or whitespace-only first line means the service has not
                            // written yet, so the loop goes on instead of returning.
                            if (!string.IsNullOrWhiteSpace(line))
                            {
                                // Trim removes surrounding blanks, so " 50051 " becomes "50051".
                                // ReadLine has already dropped the line break.
                                return line.Trim();
                            }
                        }
                    }
                }
                catch (IOException)
                {
                }
                // The deadline is checked only after a failed attempt, so at least one read always
                // happens.
                if (DateTime.UtcNow >= deadline)
                {
                    throw new TimeoutException("The license compatibility service did not report its address.");
                }
                // A fixed 100 ms pause that blocks the calling thread; ConnectToServerAsync moves
                // this blocking onto the thread pool.
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Only asks the service to shut down. The channel and process group stay alive until
        /// Dispose.
        /// </summary>
        public async Task ShutdownServerAsync()
        {
            await _service.ShutdownAsync(new ShutdownRequest());
        }

        public void ShutdownServer()
        {
            _service.Shutdown(new ShutdownRequest());
        }

        public async Task<string> CreateSessionAsync()
        {
            // Returns only the session id string from the response. DeleteSession takes that same
            // string back.
            return (await _service.CreateSessionAsync(new CreateSessionRequest())).SessionId;
        }

        public string CreateSession()
        {
            return _service.CreateSession(new CreateSessionRequest()).SessionId;
        }

        public async Task DeleteSessionAsync(string sessionId)
        {
            await _service.DeleteSessionAsync(new DeleteSessionRequest { SessionId = sessionId });
        }

        public void DeleteSession(string sessionId)
        {
            _service.DeleteSession(new DeleteSessionRequest { SessionId = sessionId });
        }

        public async Task<ICheckoutResults> CheckoutAsync(CheckoutRequest request)
        {
            // Awaits the checkout, then wraps only its Id together with the shared adapter. The
            // outcome itself is fetched later through the returned ICheckoutResults.
            return _checkoutResultsFactory.Create(_service, (await _service.CheckoutAsync(request)).Id);
        }

        public ICheckoutResults Checkout(CheckoutRequest request)
        {
            // Blocking twin of CheckoutAsync, with the same wrapping of the returned Id.
            return _checkoutResultsFactory.Create(_service, _service.Checkout(request).Id);
        }

        public async Task<ICheckoutResults> CheckoutUsingServerProductAsync(CheckoutUsingServerProductRequest request)
        {
            // Same pattern as CheckoutAsync, but for a server-product checkout; the result handle
            // queries through the same adapter.
            return _checkoutResultsFactory.Create(_service, (await _service.CheckoutUsingServerProductAsync(request)).Id);
        }

        public ICheckoutResults CheckoutUsingServerProduct(CheckoutUsingServerProductRequest request)
        {
            return _checkoutResultsFactory.Create(_service, _service.CheckoutUsingServerProduct(request).Id);
        }

        public async Task CheckinAsync(CheckinRequest request)
        {
            // Check-in returns no result handle, and any error from the call reaches the caller.
            await _service.CheckinAsync(request);
        }

        public void Checkin(CheckinRequest request)
        {
            _service.Checkin(request);
        }

        public async Task CheckinUsingServerProductAsync(CheckinUsingServerProductRequest request)
        {
            await _service.CheckinUsingServerProductAsync(request);
        }

        public void CheckinUsingServerProduct(CheckinUsingServerProductRequest request)
        {
            _service.CheckinUsingServerProduct(request);
        }

        public async Task<(ICheckoutResults, WizardResponse)> StartLicensingWizardAsync(StartLicensingWizardRequest request)
        {
            var response = await _service.StartLicensingWizardAsync(request);
            // The wizard response is returned directly, while the checkout it produced is wrapped
            // by CheckoutId in the same way as Checkout.
            return (_checkoutResultsFactory.Create(_service, response.CheckoutId), response.WizardResponse);
        }

        public (ICheckoutResults, WizardResponse) StartLicensingWizard(StartLicensingWizardRequest request)
        {
            var response = _service.StartLicensingWizard(request);
            return (_checkoutResultsFactory.Create(_service, response.CheckoutId), response.WizardResponse);
        }

        /// <summary>
        /// This pair and each pair below forward the request object unchanged and return the
        /// service's response as it is. Exceptions from the call reach the caller here, unlike the
        /// CheckoutResults getters, which turn them into null.
        /// </summary>
        public async Task<IsBlockedGuestResponse> IsBlockedGuestAsync(IsBlockedGuestRequest request)
        {
            return await _service.IsBlockedGuestAsync(request);
        }

        public IsBlockedGuestResponse IsBlockedGuest(IsBlockedGuestRequest request)
        {
            return _service.IsBlockedGuest(request);
        }

        public async Task<GetVlaPolicyValueResponse> GetVlaPolicyValueAsync(GetVlaPolicyValueRequest request)
        {
            return await _service.GetVlaPolicyValueAsync(request);
        }

        public GetVlaPolicyValueResponse GetVlaPolicyValue(GetVlaPolicyValueRequest request)
        {
            return _service.GetVlaPolicyValue(request);
        }

        public async Task<GetLicenseFileDirectoryResponse> GetLicenseFileDirectoryAsync(GetLicenseFileDirectoryRequest request)
        {
            return await _service.GetLicenseFileDirectoryAsync(request);
        }

        public GetLicenseFileDirectoryResponse GetLicenseFileDirectory(GetLicenseFileDirectoryRequest request)
        {
            return _service.GetLicenseFileDirectory(request);
        }

        public async Task<GetCurrentUserInfoResponse> GetCurrentUserInfoAsync(GetCurrentUserInfoRequest request)
        {
            return await _service.GetCurrentUserInfoAsync(request);
        }

        public GetCurrentUserInfoResponse GetCurrentUserInfo(GetCurrentUserInfoRequest request)
        {
            return _service.GetCurrentUserInfo(request);
        }

        public async Task<GetPackageInfoForComponentResponse> GetPackageInfoForComponentAsync(GetPackageInfoForComponentRequest request)
        {
            return await _service.GetPackageInfoForComponentAsync(request);
        }

        public GetPackageInfoForComponentResponse GetPackageInfoForComponent(GetPackageInfoForComponentRequest request)
        {
            return _service.GetPackageInfoForComponent(request);
        }

        public async Task<GetSerialNumberResponse> GetSerialNumberAsync(GetSerialNumberRequest request)
        {
            return await _service.GetSerialNumberAsync(request);
        }

        public GetSerialNumberResponse GetSerialNumber(GetSerialNumberRequest request)
        {
            return _service.GetSerialNumber(request);
        }

        /// <summary>
        /// Takes the same request type as GetSerialNumber but calls the separate server-checkout
        /// RPC.
        /// </summary>
        public async Task<GetSerialNumberResponse> GetSerialNumberForServerCheckoutAsync(GetSerialNumberRequest request)
        {
            return await _service.GetSerialNumberForServerCheckoutAsync(request);
        }

        public GetSerialNumberResponse GetSerialNumberForServerCheckout(GetSerialNumberRequest request)
        {
            return _service.GetSerialNumberForServerCheckout(request);
        }

        public async Task<GetEntitlementLineIdResponse> GetEntitlementLineIdAsync(GetEntitlementLineIdRequest request)
        {
            return await _service.GetEntitlementLineIdAsync(request);
        }

        public GetEntitlementLineIdResponse GetEntitlementLineId(GetEntitlementLineIdRequest request)
        {
            return _service.GetEntitlementLineId(request);
        }

        public async Task<GetActivationCodeResponse> GetActivationCodeAsync(GetActivationCodeRequest request)
        {
            return await _service.GetActivationCodeAsync(request);
        }

        public GetActivationCodeResponse GetActivationCode(GetActivationCodeRequest request)
        {
            return _service.GetActivationCode(request);
        }

        public async Task<ReloadLicenseInformationResponse> ReloadLicenseInformationAsync(ReloadLicenseInformationRequest request)
        {
            // Like the other query pairs, this only forwards the request; nothing on the client
            // side is cleared or reloaded.
            return await _service.ReloadLicenseInformationAsync(request);
        }

        public ReloadLicenseInformationResponse ReloadLicenseInformation(ReloadLicenseInformationRequest request)
        {
            return _service.ReloadLicenseInformation(request);
        }

        /// <summary>
        /// Disposes the channel, then the process group. Both are null-checked, so calling Dispose
        /// before ConnectToServer, or after a connect that timed out, does not throw. No Shutdown
        /// request is sent.
        /// </summary>
        public void Dispose()
        {
            _channel?.Dispose();
            _processGroup?.Dispose();
        }
    }
}
