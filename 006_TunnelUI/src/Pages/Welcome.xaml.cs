/*
 * First enrollment screen. It shrinks one label for non-en-US cultures, and forward swaps the
 * shared window background to the lock image and opens `PrivacyPage`.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;

namespace TunnelUI.Pages
{
    /// <summary>
    /// Interaction logic for Welcome.xaml
    /// </summary>
    public partial class Welcome : Page
    {
        public EnrollmentWindows enrollmentWindows { get; set; }
        public Welcome(EnrollmentWindows enrollmentWindows)
        {
            InitializeComponent();
            // The culture name is upper-cased, so "en-US" in any casing keeps the default size.
            if (CultureInfo.CurrentUICulture.Name.ToUpper() != "EN-US")
            {
                TunnelConnectsLabel.FontSize = 16;
            }
            this.enrollmentWindows = enrollmentWindows;
        }

        private void ButtonForward_Click(object sender, RoutedEventArgs e)
        {
            enrollmentWindows.BackgroundImg.Source = new BitmapImage(new Uri("/Resources/Icons/Background/lock-background.png", UriKind.Relative));
            var privacyPage = new PrivacyPage(enrollmentWindows);
            NavigationService.Navigate(privacyPage);
        }
    }
}
