/*
 * Marks a named scope in the shared debug context. Construction writes the name under
 * "TestMethod", and disposal rewrites it with a "--Done" suffix. Each step can also log the whole
 * context as indented JSON.
 */
using Microsoft.Extensions.Logging;

namespace EvviNo.Hub.Sdk.ClientPlatform.CommonUtilities
{
  public class LogContextScope : DisposableBase
  {
    private readonly string name;

    public LogContextScope ( string name )
    {
      this.name = name;
      // The Unsafe setter stores the key whatever DebugContextValue holds, and it does not take
      // ContextSync.
      Utils.DebugContextSetUnsafe ( "TestMethod", value: this.name );

      // The context's own "DumpContextOnStart" entry turns on the dump, so a caller can switch it
      // on through the same JSON bag.
      if ( Utils.Context.TryGetValue ( "DumpContextOnStart", out var value ) && value.ValueOrDefault<bool> () )
      {
        Utils.Logger.LogDebug ( Utils.Context.ToString ( Newtonsoft.Json.Formatting.Indented ) );
      }
    }

    protected override void OnDispose ()
    {
      Utils.DebugContextSetUnsafe ( "TestMethod", value: this.name + "--Done" );
      if ( Utils.Context.TryGetValue ( "DumpContextOnEnd", out var value ) && value.ValueOrDefault<bool> () )
      {
        Utils.Logger.LogDebug ( Utils.Context.ToString ( Newtonsoft.Json.Formatting.Indented ) );
      }

      base.OnDispose ();
    }
  }
}
