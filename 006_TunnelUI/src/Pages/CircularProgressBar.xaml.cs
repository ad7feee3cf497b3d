using System.Windows.Controls;

namespace TunnelUI.Pages
{
    /// <summary>
    /// Interaction logic for CircularProgressBar.xaml
    /// </summary>
    public partial class CircularProgressBar : UserControl
    {
        /// <summary>
        /// Only the XAML spinner; no code drives the rotation here.
        /// </summary>
        public CircularProgressBar()
        {
            InitializeComponent();
        }
    }
}
