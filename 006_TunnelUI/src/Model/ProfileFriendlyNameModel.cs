using System.Windows.Media;

namespace TunnelUI.Model
{
    /// <summary>
    /// A profile's friendly name, with the image that marks the active profile (null for the
    /// others).
    /// </summary>
    public class ProfileFriendlyNameModel
    {
        public ImageSource Image { get; set; }
        public string Text { get; set; }
    }
}
