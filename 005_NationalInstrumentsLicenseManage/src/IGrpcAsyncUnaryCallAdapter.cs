/*
 * Awaitable through GetAwaiter, so callers can await it directly for TResponse.
 */
using System.Runtime.CompilerServices;

namespace NationalInstruments.LicenseManagement.NilmCompatibility
{
    internal interface IGrpcAsyncUnaryCallAdapter<TResponse>
    {
        TaskAwaiter<TResponse> GetAwaiter();
    }
}
