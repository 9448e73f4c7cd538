/*
 * Wraps a gRPC AsyncUnaryCall behind an interface that can itself be awaited, because it exposes
 * GetAwaiter.
 */
using System.Runtime.CompilerServices;
using Grpc.Core;

namespace NationalInstruments.LicenseManagement.NilmCompatibility
{
  internal sealed class GrpcAsyncUnaryCallAdapter<TResponse> : IGrpcAsyncUnaryCallAdapter<TResponse>
  {
    public GrpcAsyncUnaryCallAdapter(AsyncUnaryCall<TResponse> asyncUnaryCall)
    {
      InnerAsyncUnaryCall = asyncUnaryCall;
    }

    internal AsyncUnaryCall<TResponse> InnerAsyncUnaryCall { get; set; }

    /// <summary>
    /// Having this method lets callers write 'await adapter'. It returns the awaiter of the wrapped
    /// call, which completes with the response.
    /// </summary>
    public TaskAwaiter<TResponse> GetAwaiter()
    {
      return InnerAsyncUnaryCall.GetAwaiter();
    }
  }
}
