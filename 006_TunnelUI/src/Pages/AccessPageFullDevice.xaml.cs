using System.Windows;
using System.Windows.Controls;
using TunnelUI.Model;
using TunnelUI.ViewModel;

namespace TunnelUI.Pages
{
    /// <summary>
    /// Interaction logic for AccessPageFullDevice.xaml: the destinations of a full-device tunnel,
    /// by what the rules do with them.
    /// </summary>
    public partial class AccessPageFullDevice : Page
    {
        private readonly BradaDorViewModel viewModel;

        public AccessPageFullDevice(BradaDorViewModel viewModel)
        {
            InitializeComponent();
            this.viewModel = viewModel;
            DataContext = viewModel;
        }

        private void DestinationsButton_Click(object sender, RoutedEventArgs e)
        {
            // A full-device tunnel gathers the domains of every rule under the one "*" entry;
            // without rules there is none and the lists show empty.
            viewModel.ApplicationAccessItems.TryGetValue("*", out var destinations);
            NavigationService?.Navigate(new DomainDetailsPage(destinations ?? new TunnelApplication(), (string)((Button)sender).Tag));
        }
    }
}
