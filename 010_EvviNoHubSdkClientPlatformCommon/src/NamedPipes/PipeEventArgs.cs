using System;

namespace EvviNo.Hub.Sdk.ClientPlatform.CommonUtilities.NamedPipes
{
  /// <summary>
  /// One message read from a pipe.
  /// </summary>
  public class PipeEventArgs : EventArgs
  {
    public byte[] Data { get; set; }
  }
}
