using System.Windows.Controls;

namespace TunnelUI.Pages
{
    /// <summary>
    /// Interaction logic for AccessPageNotConfigured.xaml: shown while the device has no traffic
    /// rules.
    /// </summary>
    public partial class AccessPageNotConfigured : Page
    {
        public AccessPageNotConfigured()
        {
            InitializeComponent();
        }
    }
}
