using System.Windows.Controls;
using TunnelUI.Model;
using TunnelUI.ViewModel;

namespace TunnelUI.Pages
{
    /// <summary>
    /// Interaction logic for AccessPageAppBased.xaml: the applications of a per-app tunnel; one
    /// chosen opens its domains.
    /// </summary>
    public partial class AccessPageAppBased : Page
    {
        public AccessPageAppBased(BradaDorViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }

        private void ApplicationList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ApplicationList.SelectedItem is TunnelApplication application)
            {
                // Cleared so that the same application can be chosen again after going back.
                ApplicationList.SelectedItem = null;
                NavigationService?.Navigate(new DomainDetailsPage(application));
            }
        }
    }
}
