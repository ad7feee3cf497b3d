using Newtonsoft.Json.Linq;

namespace EvviNo.Hub.Sdk.ClientPlatform.CommonUtilities
{
  public static class CommonUtilitiesExtensions
  {
    public static bool IsNullOrEmpty ( this string value )
    {
      return string.IsNullOrEmpty ( value );
    }

    /// <summary>
    /// The token's value as T, or default(T) when the token is null, empty or of another type.
    /// </summary>
    public static T ValueOrDefault<T> ( this JToken token )
    {
      if ( token == null || token.Type == JTokenType.Null || token.Type == JTokenType.Undefined )
      {
        return default;
      }

      try
      {
        return token.Value<T> ();
      }
      catch
      {
        return default;
      }
    }
  }
}
