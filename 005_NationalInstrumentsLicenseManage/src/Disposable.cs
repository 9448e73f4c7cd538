using System;
using System.Threading;

namespace NationalInstruments.LicenseManagement.NilmCompatibility
{
  /// <summary>
  /// Base type for all managed type that contain resources that
  /// needs to be disposed properly. Override the protected virtual method
  /// DisposeManagedResources to release resources when this object
  /// is disposed.
  /// </summary>
  [Serializable]
  internal class Disposable : IDisposable
  {
    /// <summary>
    /// Represents whether the object is disposed.
    /// Zero if it's still working.
    /// One if Dispose is being called.
    /// Two if it's disposed.
    /// </summary>
    int _disposeStatus;

    /// <summary>
    /// Constructor
    /// </summary>
    protected Disposable()
    {
      _disposeStatus = 0;
    }

    /// <summary>
    /// Determine whether the object is disposed.
    /// </summary>
    public bool IsDisposed
    {
      get { return _disposeStatus == 2; }
    }

    /// <summary>
    /// The implementation of IDisposable.Dispose().
    /// </summary>
    public void Dispose()
    {
      // Only the first caller moves the status from 0 to 1 and runs cleanup; concurrent or
      // repeated calls do nothing.
      if (Interlocked.CompareExchange(ref _disposeStatus, 1, 0) == 0)
      {
        DisposeManagedResources();
        // Moves to 2 only after cleanup finishes. If DisposeManagedResources throws, the status
        // stays at 1, so IsDisposed stays false and later Dispose calls do nothing.
        Interlocked.CompareExchange(ref _disposeStatus, 2, 1);
      }
    }

    protected void ThrowIfDisposed()
    {
      // While Dispose is still running the status is 1, so this check passes.
      if (IsDisposed) throw new ObjectDisposedException(GetType().FullName);
    }

    /// <summary>
    /// Dispose all managed resources owned by this instance. If you subclass this
    /// base class, you have to override this to do the specific type cleanup
    /// work which should dispose any unmanaged resource and call Dispose on
    /// all the inner managed classes which in turn will dispose their own resource.
    /// </summary>
    protected virtual void DisposeManagedResources()
    {
    }
  }
}
