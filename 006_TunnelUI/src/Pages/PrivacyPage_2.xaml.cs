/*
 * Shows a two-option privacy screen on which one of two panels, `grb` or `grb2`, is visible at a
 * time. The button for the shown option is drawn in DodgerBlue with white text, and the other
 * button is drawn white with black text. "Got it" swaps the window background and moves on to
 * `PrivacyPage`.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;

namespace TunnelUI.Pages
{
    /// <summary>
    /// Interaction logic for PrivacyPage_2.xaml
    /// </summary>
    public partial class PrivacyPage_2 : Page
    {
        public EnrollmentWindows enrollmentWindows { get; set; }
        /// <summary>
        /// The page starts with `grb` visible. Only the May-collect button is restyled here, so the
        /// Don't-collect button keeps its XAML styling until a click.
        /// </summary>
        public PrivacyPage_2(EnrollmentWindows enrollmentWindows)
        {
            BrushConverter bc = new BrushConverter();
            InitializeComponent();
            grb.Visibility = Visibility.Visible;
            grb2.Visibility = Visibility.Hidden;
            btnMayCollect.Background = (Brush) bc.ConvertFrom("#FFFFFF");
            txtMayCollect.Foreground = (Brush)bc.ConvertFrom("#000000");
            this.enrollmentWindows = enrollmentWindows;
        }

        /// <summary>
        /// Shows `grb`, highlights Don't-collect and resets May-collect to white with black text.
        /// </summary>
        private void ButtonDontCollect_Click(object sender, RoutedEventArgs e)
        {
            BrushConverter bc = new BrushConverter();
            grb.Visibility = Visibility.Visible;
            grb2.Visibility = Visibility.Hidden;
            btnMayCollect.Background = (Brush)bc.ConvertFrom("#FFFFFF");
            txtMayCollect.Foreground = (Brush)bc.ConvertFrom("#000000");
            txtDontCollect.Foreground = (Brush)bc.ConvertFrom("#FFFFFF");
            btnDontCollect.Background = (Brush)bc.ConvertFrom("DodgerBlue");

        }

        /// <summary>
        /// Mirror of the Don't-collect handler: shows `grb2`, hides `grb` and swaps which button is
        /// highlighted.
        /// </summary>
        private void ButtonMayCollect_Click(object sender, RoutedEventArgs e)
        {
            BrushConverter bc = new BrushConverter();
            grb2.Visibility = Visibility.Visible;
            grb.Visibility = Visibility.Hidden;
            btnDontCollect.Background = (Brush) bc.ConvertFrom("#FFFFFF");
            txtDontCollect.Foreground =(Brush)bc.ConvertFrom("#000000");
            txtMayCollect.Foreground = (Brush)bc.ConvertFrom("#FFFFFF");
            btnMayCollect.Background = (Brush) bc.ConvertFrom("DodgerBlue");
        }
        private void ButtonGotIt_Click(object sender, RoutedEventArgs e)
        {
            // The background is set on the shared enrollment window, so it stays in place after
            // this page is left.
            enrollmentWindows.BackgroundImg.Source = new BitmapImage(new Uri("/Resources/Icons/Background/lock-background.png", UriKind.Relative));
            var privacyPage = new PrivacyPage(enrollmentWindows);
            NavigationService.Navigate(privacyPage);
        }
    }
}
