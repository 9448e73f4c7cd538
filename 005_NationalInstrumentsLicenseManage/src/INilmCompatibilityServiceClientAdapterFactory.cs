/*
 * Creates a service client adapter for the given server GrpcChannel.
 */
using Grpc.Net.Client;

namespace NationalInstruments.LicenseManagement.NilmCompatibility
{
    internal interface INilmCompatibilityServiceClientAdapterFactory
    {
        INilmCompatibilityServiceClientAdapter Create(GrpcChannel serverChannel);
    }
}
