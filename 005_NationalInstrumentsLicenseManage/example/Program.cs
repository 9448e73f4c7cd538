using System;
using System.IO;
using NationalInstruments.LicenseManagement.NilmCompatibility;
using NationalInstruments.LicenseManagement.NilmCompatibility.StandIns;
using NationalInstruments.LicenseManagement.NilmCompatibility.V1;

// Connects to the stand-in licence service, checks out the request names given on the command line,
// prints each one's status and failure message, then checks in and closes everything.
var registry = new RegistryStandIn();
registry.SetValue(NilmCompatibilityClient.ServiceRegistryKey, NilmCompatibilityClient.ServiceExecutableValue,
    Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../stubs/LicenseServer/bin/Debug/net10.0",
        OperatingSystem.IsWindows() ? "LicenseServer.exe" : "LicenseServer")));

using var client = new NilmCompatibilityClient(registry, new FileAdapter(), new ProcessAdapterFactory(), new ProcessGroupStandInFactory(),
    new FileStreamAdapterFactory(), new StreamReaderAdapterFactory(), new NilmCompatibilityServiceClientAdapterFactory(),
    new CheckoutResultsFactory());
client.ConnectToServer();
string session = client.CreateSession();
Console.WriteLine("Session: " + session);

var request = new CheckoutRequest { SessionId = session };
foreach (string name in args)
{
    request.CheckoutData.Add(new CheckoutData { RequestName = name, Version = "1.0", RequestType = RequestType.Component });
}
ICheckoutResults results = client.Checkout(request);
foreach (var data in request.CheckoutData)
{
    Console.WriteLine($"{data.RequestName}: {results.GetStatus(data)} - {results.GetFailureMessage(data)}");
}

var checkin = new CheckinRequest { SessionId = session };
checkin.CheckoutData.Add(request.CheckoutData);
client.Checkin(checkin);
Console.WriteLine("Checked in.");
Console.WriteLine("User logged in: " + client.GetCurrentUserInfo(new GetCurrentUserInfoRequest()).IsUserLoggedIn);
Console.WriteLine("License file directory: " + client.GetLicenseFileDirectory(new GetLicenseFileDirectoryRequest()).LicenseFileDirectory);
client.DeleteSession(session);
client.ShutdownServer();
Console.WriteLine("Service shut down.");
