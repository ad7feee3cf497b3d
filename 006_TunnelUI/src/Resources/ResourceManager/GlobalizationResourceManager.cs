using System.Globalization;

namespace TunnelUI.Resources.ResourceManager
{
    /// <summary>
    /// Looks up a string of Properties.Resources in the current UI culture. A null or unknown key
    /// gives null.
    /// </summary>
    public static class GlobalizationResourceManager
    {
        public static string GetValue(string key)
        {
            return key == null ? null : Properties.Resources.ResourceManager.GetString(key, CultureInfo.CurrentUICulture);
        }
    }
}
