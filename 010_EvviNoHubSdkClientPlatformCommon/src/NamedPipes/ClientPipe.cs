using Microsoft.Extensions.Logging;
using System;
using System.IO;
using System.IO.Pipes;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using EvviNo.Hub.Sdk.ClientPlatform.CommonUtilities.Security;

namespace EvviNo.Hub.Sdk.ClientPlatform.CommonUtilities.NamedPipes
{
  /// <summary>
  /// The client end of a pipe to the Hub. Pipes are read in byte mode, so each message travels as
  /// one frame: its length as 4 bytes (little-endian), then the message. Cancelling Cancellation
  /// closes the pipe, which ends the reader and raises PipeClosed.
  /// </summary>
  public class ClientPipe
  {
    public ClientPipe ( string serverName, string pipeName )
    {
      Pipe = new NamedPipeClientStream ( serverName, pipeName, PipeDirection.InOut, PipeOptions.Asynchronous );
      Cancellation.Token.Register ( () => Pipe.Dispose () );
    }

    public string ConnectionId { get; set; }

    public CancellationTokenSource Cancellation { get; } = new CancellationTokenSource ();

    public NamedPipeClientStream Pipe { get; }

    public string PipeType => "Client";

    public AuthenticationStatus Status { get; set; }

    public event EventHandler<PipeEventArgs> DataReceived;

    public event EventHandler PipeClosed;

    /// <exception cref="TimeoutException">No server answered within the timeout.</exception>
    public Task ConnectAsync ( int millisecondsTimeout )
    {
      return Pipe.ConnectAsync ( millisecondsTimeout, Cancellation.Token );
    }

    /// <summary>
    /// Starts reading in the background; each frame read raises DataReceived, in order.
    /// </summary>
    public Task StartReaderAsync ()
    {
      Task.Run ( ReadAsync );
      return Task.CompletedTask;
    }

    public Task WriteBytesAsync ( byte[] data )
    {
      return WriteFrameAsync ( Pipe, data );
    }

    public Task FlushAsync ()
    {
      return Pipe.FlushAsync ();
    }

    public Task CloseAsync ( bool cancel )
    {
      Close ( cancel );
      return Task.CompletedTask;
    }

    public void Close ( bool cancel )
    {
      if ( cancel )
      {
        Cancellation.Cancel ();
      }

      Pipe.Dispose ();
    }

    /// <summary>
    /// Sets Status to Valid when the executable at the other end is the expected one and, when a
    /// public key is given, signed with it; to Invalid otherwise, or when it can't be checked.
    /// </summary>
    public void ValidateAssembly ( string exePath, string name, string path, string publicKey, string logPrefix )
    {
      try
      {
        var signer = new X509Certificate2 ( X509Certificate.CreateFromSignedFile ( exePath ) );
        var expectedPath = Path.Combine ( path ?? string.Empty, name ?? string.Empty );
        Status = string.Equals ( exePath, expectedPath, StringComparison.OrdinalIgnoreCase ) && ( publicKey.IsNullOrEmpty () || signer.GetPublicKeyString () == publicKey )
          ? AuthenticationStatus.Valid
          : AuthenticationStatus.Invalid;
      }
      catch ( Exception exception )
      {
        Utils.Logger.LogWarning ( exception, "{logPrefix} | Unable to verify {exePath}", logPrefix, exePath );
        Status = AuthenticationStatus.Invalid;
      }
    }

    private async Task ReadAsync ()
    {
      try
      {
        byte[] data;
        while ( ( data = await ReadFrameAsync ( Pipe ).ConfigureAwait ( false ) ) != null )
        {
          DataReceived?.Invoke ( this, new PipeEventArgs { Data = data } );
        }
      }
      catch ( Exception exception )
      {
        Utils.Logger.LogDebug ( "{connectionId} | Pipe read ended: {exception}", ConnectionId, exception.Message );
      }

      PipeClosed?.Invoke ( this, EventArgs.Empty );
    }

    public static Task WriteFrameAsync ( Stream stream, byte[] data )
    {
      var frame = new byte[ 4 + data.Length ];
      Buffer.BlockCopy ( BitConverter.GetBytes ( data.Length ), 0, frame, 0, 4 );
      Buffer.BlockCopy ( data, 0, frame, 4, data.Length );
      return stream.WriteAsync ( frame, 0, frame.Length );
    }

    /// <summary>
    /// Returns null when the stream ends before a frame starts.
    /// </summary>
    public static async Task<byte[]> ReadFrameAsync ( Stream stream )
    {
      var length = new byte[ 4 ];
      if ( !await ReadFullyAsync ( stream, length ).ConfigureAwait ( false ) )
      {
        return null;
      }

      var data = new byte[ BitConverter.ToInt32 ( length, 0 ) ];
      if ( data.Length > 0 && !await ReadFullyAsync ( stream, data ).ConfigureAwait ( false ) )
      {
        throw new EndOfStreamException ();
      }

      return data;
    }

    private static async Task<bool> ReadFullyAsync ( Stream stream, byte[] buffer )
    {
      for ( int offset = 0, read; offset < buffer.Length; offset += read )
      {
        read = await stream.ReadAsync ( buffer, offset, buffer.Length - offset ).ConfigureAwait ( false );
        if ( read == 0 )
        {
          return false;
        }
      }

      return true;
    }
  }
}
