namespace EvviNo.Hub.Sdk.ClientPlatform.CommonUtilities.Security
{
  /// <summary>
  /// What is known of the process at the other end of a pipe. Ordered, so that
  /// <c>&gt;= Valid</c> means trusted.
  /// </summary>
  public enum AuthenticationStatus
  {
    Invalid = 0,
    Unavailable = 1,
    Valid = 2
  }
}
