// Stand-in for the licence compatibility service that NilmCompatibilityClient starts. It listens
// on a free loopback port, writes that port to the file named by its one argument, keeps sessions
// and answers the plain queries with fixed values. As a licence server's stand-in it refuses every
// checkout.
using System.Collections.Concurrent;
using Grpc.Core;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using NationalInstruments.LicenseManagement.NilmCompatibility.V1;

var builder = WebApplication.CreateBuilder();
builder.Logging.ClearProviders();
builder.WebHost.ConfigureKestrel(kestrel =>
    kestrel.Listen(System.Net.IPAddress.Loopback, 0, listen => listen.Protocols = HttpProtocols.Http2));
builder.Services.AddGrpc();
builder.Services.AddSingleton<LicenseService>();
var app = builder.Build();
app.MapGrpcService<LicenseService>();
await app.StartAsync();

string address = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First();
File.WriteAllText(args[0], new Uri(address).Port + Environment.NewLine);
await app.WaitForShutdownAsync();
File.Delete(args[0]);

class LicenseService(IHostApplicationLifetime lifetime) : NilmCompatibilityService.NilmCompatibilityServiceBase
{
    private readonly ConcurrentDictionary<string, bool> _sessions = new();
    private readonly ConcurrentDictionary<string, List<CheckoutResult>> _checkouts = new();

    private void RequireSession(string sessionId)
    {
        if (!_sessions.ContainsKey(sessionId))
            throw new RpcException(new Status(StatusCode.NotFound, $"Unknown session '{sessionId}'."));
    }

    private string Refuse(string sessionId, IEnumerable<CheckoutData> checkoutData)
    {
        RequireSession(sessionId);
        string id = Guid.NewGuid().ToString();
        _checkouts[id] = checkoutData.Select(data => new CheckoutResult
        {
            CheckoutData = data,
            Status = CheckoutStatus.Failure,
            FailureMessage = $"No license is available for {data.RequestName} {data.Version}.",
        }).ToList();
        return id;
    }

    public override Task<ShutdownResponse> Shutdown(ShutdownRequest request, ServerCallContext context)
    {
        context.GetHttpContext().Response.OnCompleted(() => { lifetime.StopApplication(); return Task.CompletedTask; });
        return Task.FromResult(new ShutdownResponse());
    }

    public override Task<CreateSessionResponse> CreateSession(CreateSessionRequest request, ServerCallContext context)
    {
        string id = Guid.NewGuid().ToString();
        _sessions[id] = true;
        return Task.FromResult(new CreateSessionResponse { SessionId = id });
    }

    public override Task<DeleteSessionResponse> DeleteSession(DeleteSessionRequest request, ServerCallContext context)
    {
        RequireSession(request.SessionId);
        _sessions.TryRemove(request.SessionId, out _);
        return Task.FromResult(new DeleteSessionResponse());
    }

    public override Task<CheckoutResponse> Checkout(CheckoutRequest request, ServerCallContext context)
        => Task.FromResult(new CheckoutResponse { Id = Refuse(request.SessionId, request.CheckoutData) });

    public override Task<CheckoutUsingServerProductResponse> CheckoutUsingServerProduct(CheckoutUsingServerProductRequest request, ServerCallContext context)
        => Task.FromResult(new CheckoutUsingServerProductResponse { Id = Refuse(request.SessionId, request.CheckoutData) });

    public override Task<GetCheckoutResultResponse> GetCheckoutResult(GetCheckoutResultRequest request, ServerCallContext context)
    {
        if (!_checkouts.TryGetValue(request.Id, out var results))
            throw new RpcException(new Status(StatusCode.NotFound, $"Unknown checkout '{request.Id}'."));
        return Task.FromResult(new GetCheckoutResultResponse { CheckoutResult = results.FirstOrDefault(r => r.CheckoutData.Equals(request.CheckoutData)) });
    }

    public override Task<CheckinResponse> Checkin(CheckinRequest request, ServerCallContext context)
    {
        RequireSession(request.SessionId);
        return Task.FromResult(new CheckinResponse());
    }

    public override Task<CheckinUsingServerProductResponse> CheckinUsingServerProduct(CheckinUsingServerProductRequest request, ServerCallContext context)
    {
        RequireSession(request.SessionId);
        return Task.FromResult(new CheckinUsingServerProductResponse());
    }

    public override Task<IsBlockedGuestResponse> IsBlockedGuest(IsBlockedGuestRequest request, ServerCallContext context)
    {
        RequireSession(request.SessionId);
        return Task.FromResult(new IsBlockedGuestResponse { IsBlockedGuest = false });
    }

    public override Task<GetVlaPolicyValueResponse> GetVlaPolicyValue(GetVlaPolicyValueRequest request, ServerCallContext context)
    {
        RequireSession(request.SessionId);
        return Task.FromResult(new GetVlaPolicyValueResponse { Result = { new VlaPolicyResult { Status = VlaPolicyStatus.NotSupported } } });
    }

    public override Task<GetLicenseFileDirectoryResponse> GetLicenseFileDirectory(GetLicenseFileDirectoryRequest request, ServerCallContext context)
        => Task.FromResult(new GetLicenseFileDirectoryResponse { LicenseFileDirectory = Path.Combine(AppContext.BaseDirectory, "Licenses") });

    public override Task<GetCurrentUserInfoResponse> GetCurrentUserInfo(GetCurrentUserInfoRequest request, ServerCallContext context)
        => Task.FromResult(new GetCurrentUserInfoResponse { IsUserLoggedIn = false });

    public override Task<StartLicensingWizardResponse> StartLicensingWizard(StartLicensingWizardRequest request, ServerCallContext context)
    {
        var wizard = new WizardResponse { AllActivationsSuccessful = false, ActivationAttempted = false };
        wizard.ActivationResults.Add(request.CheckoutData.Select(data => new ActivationResultByCheckoutData { CheckoutData = data, ActivationResult = ActivationResult.Failure }));
        return Task.FromResult(new StartLicensingWizardResponse { CheckoutId = Refuse(request.SessionId, request.CheckoutData), WizardResponse = wizard });
    }

    public override Task<ReloadLicenseInformationResponse> ReloadLicenseInformation(ReloadLicenseInformationRequest request, ServerCallContext context)
        => Task.FromResult(new ReloadLicenseInformationResponse());

    public override Task<GetPackageInfoForComponentResponse> GetPackageInfoForComponent(GetPackageInfoForComponentRequest request, ServerCallContext context)
        => Task.FromResult(new GetPackageInfoForComponentResponse());

    public override Task<GetSerialNumberResponse> GetSerialNumber(GetSerialNumberRequest request, ServerCallContext context)
        => Task.FromResult(new GetSerialNumberResponse { IsSerialNumberFound = false });

    public override Task<GetSerialNumberResponse> GetSerialNumberForServerCheckout(GetSerialNumberRequest request, ServerCallContext context)
        => Task.FromResult(new GetSerialNumberResponse { IsSerialNumberFound = false });

    public override Task<GetEntitlementLineIdResponse> GetEntitlementLineId(GetEntitlementLineIdRequest request, ServerCallContext context)
        => Task.FromResult(new GetEntitlementLineIdResponse());

    public override Task<GetActivationCodeResponse> GetActivationCode(GetActivationCodeRequest request, ServerCallContext context)
        => Task.FromResult(new GetActivationCodeResponse());
}
