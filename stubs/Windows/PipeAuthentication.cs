// Stand-in for PipeAuthentication, the Windows lookup of the process at the other end of a named
// pipe. Under Mono a named pipe is a Unix socket: the peer's process id comes from the socket's
// SO_PEERCRED credentials and its executable from /proc/<pid>/exe. Linked into
// EvviNo.Hub.Sdk.ClientPlatform.CommonUtilities (010).
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32.SafeHandles;

namespace EvviNo.Hub.Sdk.ClientPlatform.CommonUtilities.Security
{
  public class PipeAuthentication
  {
    private const int SolSocket = 1;
    private const int SoPeerCred = 17;

    [StructLayout ( LayoutKind.Sequential )]
    private struct PeerCredentials
    {
      public int ProcessId;
      public int UserId;
      public int GroupId;
    }

    [DllImport ( "libc", SetLastError = true )]
    private static extern int getsockopt ( IntPtr socket, int level, int optionName, out PeerCredentials value, ref int length );

    [DllImport ( "libc", SetLastError = true )]
    private static extern IntPtr readlink ( string path, byte[] buffer, IntPtr size );

    /// <summary>
    /// The executable of the process at the other end of the pipe.
    /// </summary>
    public string GetClientExecutablePath ( SafePipeHandle pipeHandle )
    {
      var length = Marshal.SizeOf ( typeof ( PeerCredentials ) );
      if ( getsockopt ( pipeHandle.DangerousGetHandle (), SolSocket, SoPeerCred, out var peer, ref length ) != 0 )
      {
        throw new Win32Exception ( Marshal.GetLastWin32Error () );
      }

      var buffer = new byte[ 4096 ];
      var read = readlink ( "/proc/" + peer.ProcessId + "/exe", buffer, (IntPtr) buffer.Length ).ToInt64 ();
      if ( read < 0 )
      {
        throw new Win32Exception ( Marshal.GetLastWin32Error () );
      }

      return Encoding.UTF8.GetString ( buffer, 0, (int) read );
    }
  }
}
