/*
 * Task and wait-handle helpers for async code: fire-and-forget with optional error logging through
 * Utils.Logger, tasks that complete on cancellation, a timeout wrapper, and async waits on a
 * WaitHandle. Each bridge completes a TaskCompletionSource with Try* calls from registration
 * callbacks. Whichever signal arrives first sets the result, and later ones are ignored.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace EvviNo.Hub.Sdk.ClientPlatform.CommonUtilities
{
  public static class WaitHandleExtensions
  {
    /// <summary>
    /// Tasks that already ran to completion or were canceled are left alone. Running or faulted
    /// tasks are awaited in the background, so their exceptions are observed and, when logException
    /// is set, logged.
    /// </summary>
    public static void Forget ( this Task task, bool logException )
    {
      if ( !task.IsCompleted || task.IsFaulted )
      {
        _ = ForgetAwaited ( task, logException );
      }
    }

    /// <summary>
    /// Returns a task that completes with true once the token is canceled. An already-canceled
    /// token runs the callback at once, so the task comes back completed. A token that never
    /// cancels yields a task that never completes.
    /// </summary>
    public static Task WhenCanceled ( this CancellationToken cancellationToken )
    {
      var tcs = new TaskCompletionSource<bool> ();
      cancellationToken.Register ( static s =>
      {
        try
        {
          ( (TaskCompletionSource<bool>)s ).TrySetResult ( true );
        }
        catch ( Exception ) { }
      }, tcs );

      return tcs.Task;
    }

    /// <summary>
    /// Same as the token overload, but uses the source's Token.
    /// </summary>
    public static Task WhenCanceled ( this CancellationTokenSource cancellationToken )
    {
      var tcs = new TaskCompletionSource<bool> ();
      CancellationToken ct = cancellationToken.Token;
      ct.Register ( static s =>
      {
        try
        {
          ( (TaskCompletionSource<bool>)s ).TrySetResult ( true );
        }
        catch ( Exception ) { }
      }, tcs );

      return tcs.Task;
    }

    /// <summary>
    /// A null source counts as canceled, so callers can treat a missing source as a request to
    /// stop.
    /// </summary>
    public static bool IsCancelled ( this CancellationTokenSource o )
    {
      return o == null || o.IsCancellationRequested;
    }

    /// <exception cref="TimeoutException"></exception>
    public static async Task<TResult> TimeoutAfter<TResult> ( this Task<TResult> task, TimeSpan timeout )
    {
      //
      // Rediculuses syntax to write a timeout for a task.
      //
      using var timeoutCancellationTokenSource = new CancellationTokenSource ();
      // Races the task against a delay. With a 2 s timeout, a task that finishes in 1 s returns
      // its result. A task still running at 2 s raises TimeoutException, and that task keeps
      // running.
      var completedTask = await Task.WhenAny ( task, Task.Delay ( timeout, timeoutCancellationTokenSource.Token ) ).ConfigureAwait ( false );
      if ( completedTask == task )
      {
        // Cancels the pending delay so its timer is released, then awaits the task to return its
        // value or rethrow its exception.
        timeoutCancellationTokenSource.Cancel ();
        return await task.ConfigureAwait ( false );
      }
      else
      {
        throw new TimeoutException ( "The operation has timed out." );
      }
    }

    private static async Task ForgetAwaited ( Task task, bool logException )
    {
      try
      {
        await task.ConfigureAwait ( continueOnCapturedContext: false );
      }
      catch ( Exception exception )
      {
        if ( logException )
        {
          Utils.Logger.LogError ( exception, "Error occurred while awaiting fire and forget task" );
        }
      }
    }

    /// <summary>
    /// Bridges a WaitHandle to a task that yields true when the handle is signaled and false on
    /// timeout. If the token fires first, the task is canceled and awaiting it throws.
    /// Timeout.Infinite waits with no limit.
    /// </summary>
    public static async Task<bool> WaitOneAsync ( this WaitHandle handle, int millisecondsTimeout, CancellationToken cancellationToken )
    {
      RegisteredWaitHandle registeredHandle = null;
      CancellationTokenRegistration tokenRegistration = default;

      try
      {
        var tcs = new TaskCompletionSource<bool> ();

        registeredHandle = ThreadPool.RegisterWaitForSingleObject (
            handle,
            ( state, timedOut ) =>
            {
              try
              {
                ( (TaskCompletionSource<bool>)state ).TrySetResult ( !timedOut );
              }
              catch ( Exception ) { }
            },
            tcs,
            millisecondsTimeout,
            executeOnlyOnce: true );

        tokenRegistration = cancellationToken.Register (
            static state =>
            {
              try
              {
                ( (TaskCompletionSource<bool>)state ).TrySetCanceled ();
              }
              catch ( Exception ) { }
            },
            tcs );

        return await tcs.Task.ConfigureAwait ( false );
      }
      finally
      {
        // Runs on every outcome, removing the thread-pool wait and the token callback registered
        // above.
        registeredHandle?.Unregister ( null );
        tokenRegistration.Dispose ();
      }
    }


    public static Task<bool> WaitOneAsync ( this WaitHandle handle, TimeSpan timeout, CancellationToken cancellationToken )
    {
      // Truncates the span to whole milliseconds; for example, 1.5 s becomes 1500.
      return WaitOneAsync ( handle, (int)timeout.TotalMilliseconds, cancellationToken );
    }

    public static Task<bool> WaitOneAsync ( this WaitHandle handle, CancellationToken cancellationToken )
    {
      return WaitOneAsync ( handle, Timeout.Infinite, cancellationToken );
    }
  }
}
