using System;

namespace EvviNo.Hub.Sdk.ClientPlatform.CommonUtilities
{
  /// <summary>
  /// IDisposable whose OnDispose runs once, on the first Dispose.
  /// </summary>
  public abstract class DisposableBase : IDisposable
  {
    public bool Disposed { get; private set; }

    public void Dispose ()
    {
      if ( Disposed )
      {
        return;
      }

      Disposed = true;
      OnDispose ();
      GC.SuppressFinalize ( this );
    }

    protected virtual void OnDispose ()
    {
    }
  }
}
