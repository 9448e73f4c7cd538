using System;
using System.IO;
using System.Threading.Tasks;
using Grpc.Core;
using NationalInstruments.LicenseManagement.NilmCompatibility;
using NationalInstruments.LicenseManagement.NilmCompatibility.StandIns;
using NationalInstruments.LicenseManagement.NilmCompatibility.V1;
using Xunit;

// The process-group stand-in tells its members by start order, so servers are started one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public sealed class LicenseServiceFixture : IDisposable
{
    public static readonly string ServerPath = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory,
        "../../../../../stubs/LicenseServer/bin/Debug/net10.0", OperatingSystem.IsWindows() ? "LicenseServer.exe" : "LicenseServer"));

    public static NilmCompatibilityClient CreateClient(string serverPath)
    {
        var registry = new RegistryStandIn();
        if (serverPath != null)
        {
            registry.SetValue(NilmCompatibilityClient.ServiceRegistryKey, NilmCompatibilityClient.ServiceExecutableValue, serverPath);
        }
        return new NilmCompatibilityClient(registry, new FileAdapter(), new ProcessAdapterFactory(), new ProcessGroupStandInFactory(),
            new FileStreamAdapterFactory(), new StreamReaderAdapterFactory(), new NilmCompatibilityServiceClientAdapterFactory(),
            new CheckoutResultsFactory());
    }

    public NilmCompatibilityClient Client { get; } = CreateClient(ServerPath);

    public LicenseServiceFixture() => Client.ConnectToServer();

    public void Dispose() => Client.Dispose();
}

public class LicenseClientTests(LicenseServiceFixture service) : IClassFixture<LicenseServiceFixture>
{
    private static readonly CheckoutData Feature = new() { RequestName = "Feature.A", Version = "1.0", RequestType = RequestType.Component };

    [Fact]
    public void CheckoutIsRefusedWithAMessageNamingTheRequest()
    {
        string session = service.Client.CreateSession();
        var request = new CheckoutRequest { SessionId = session, CheckoutData = { Feature } };

        var results = service.Client.Checkout(request);
        var serverResults = service.Client.CheckoutUsingServerProduct(new CheckoutUsingServerProductRequest { SessionId = session, CheckoutData = { Feature } });

        Assert.Equal(CheckoutStatus.Failure, results.GetStatus(Feature));
        Assert.Contains("Feature.A", results.GetFailureMessage(Feature));
        Assert.Equal(CheckoutStatus.Failure, serverResults.GetStatus(Feature));
        service.Client.Checkin(new CheckinRequest { SessionId = session, CheckoutData = { Feature } });
        service.Client.CheckinUsingServerProduct(new CheckinUsingServerProductRequest { SessionId = session, CheckoutData = { Feature } });
        service.Client.DeleteSession(session);
    }

    [Fact]
    public void AnUnknownSessionIsAnError()
    {
        var error = Assert.Throws<RpcException>(() => service.Client.Checkout(new CheckoutRequest { SessionId = "no-such-session" }));
        Assert.Equal(StatusCode.NotFound, error.StatusCode);
        Assert.Throws<RpcException>(() => service.Client.DeleteSession("no-such-session"));
    }

    [Fact]
    public void WizardActivatesNothing()
    {
        string session = service.Client.CreateSession();
        var (results, wizard) = service.Client.StartLicensingWizard(new StartLicensingWizardRequest { SessionId = session, CheckoutData = { Feature } });

        Assert.False(wizard.AllActivationsSuccessful);
        Assert.Equal(ActivationResult.Failure, wizard.ActivationResults[0].ActivationResult);
        Assert.Equal(CheckoutStatus.Failure, results.GetStatus(Feature));
    }

    [Fact]
    public void PlainQueriesGetTheStandInsFixedAnswers()
    {
        string session = service.Client.CreateSession();
        Assert.False(service.Client.GetSerialNumber(new GetSerialNumberRequest { LicenseName = "Feature.A", Version = "1.0" }).IsSerialNumberFound);
        Assert.False(service.Client.IsBlockedGuest(new IsBlockedGuestRequest { SessionId = session }).IsBlockedGuest);
        Assert.NotEmpty(service.Client.GetLicenseFileDirectory(new GetLicenseFileDirectoryRequest()).LicenseFileDirectory);
    }

    [Fact]
    public async Task AsyncFormsReachTheService()
    {
        string session = await service.Client.CreateSessionAsync();
        var results = await service.Client.CheckoutAsync(new CheckoutRequest { SessionId = session, CheckoutData = { Feature } });

        Assert.Equal(CheckoutStatus.Failure, await results.GetStatusAsync(Feature));
        Assert.False((await service.Client.GetCurrentUserInfoAsync(new GetCurrentUserInfoRequest())).IsUserLoggedIn);
        await service.Client.DeleteSessionAsync(session);
    }
}

public class LicenseClientLifetimeTests
{
    [Fact]
    public void ShutdownStopsTheService()
    {
        using var client = LicenseServiceFixture.CreateClient(LicenseServiceFixture.ServerPath);
        client.ConnectToServer();
        client.ShutdownServer();

        // A call that meets the service while it closes may fail otherwise; once it is gone, calls find it unavailable.
        RpcException error = null;
        for (int i = 0; i < 50 && error?.StatusCode != StatusCode.Unavailable; i++)
        {
            try
            {
                client.CreateSession();
            }
            catch (RpcException e)
            {
                error = e;
            }
            System.Threading.Thread.Sleep(100);
        }
        Assert.Equal(StatusCode.Unavailable, error?.StatusCode);
    }

    [Fact]
    public void AMissingServiceExecutableIsReported()
    {
        using var unregistered = LicenseServiceFixture.CreateClient(null);
        using var missing = LicenseServiceFixture.CreateClient(Path.Combine(AppContext.BaseDirectory, "NoSuchService"));

        Assert.Throws<FileNotFoundException>(unregistered.ConnectToServer);
        Assert.Throws<FileNotFoundException>(missing.ConnectToServer);
    }
}
