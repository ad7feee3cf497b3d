using TunnelUI.Pages;

namespace TunnelUI.Model
{
    /// <summary>
    /// An entry of the access list, keyed by its application path ("*" for the destinations of a
    /// full-device tunnel); the friendly name is the name the access pages show.
    /// </summary>
    public class TunnelApplication : ApplicationAccessItem
    {
        public string ApplicationPath { get; set; }

        public string FriendlyName
        {
            get { return ApplicationName; }
            set { ApplicationName = value; }
        }
    }
}
