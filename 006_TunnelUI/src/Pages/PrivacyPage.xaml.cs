/*
 * First privacy page of the enrollment flow. It keeps the hosting EnrollmentWindows so each
 * navigation button can change that window's background image before it navigates. Next leads to
 * PrivacyPage_3 and the other navigation button leads to PrivacyPage_2. A link opens the privacy
 * policy through the shell, and non-en-US cultures get smaller label fonts.
 */
using System.Windows;
using System.Windows.Media.Imaging;
using System;
using System.Diagnostics;
using System.Globalization;

namespace TunnelUI.Pages
{
    public partial class PrivacyPage : System.Windows.Controls.Page
    { 
        /// <summary>
        /// Gives the click handlers access to BackgroundImg and is passed on to the next page.
        /// </summary>
        public EnrollmentWindows enrollmentWindows {  get; set; }
        public PrivacyPage(EnrollmentWindows enrollmentWindows)
        {
            InitializeComponent();
            if (!CultureInfo.CurrentUICulture.Name.ToUpper().Equals("EN-US"))
            {
                PrivacyFocusedLabel.FontSize = 20;
                TunnelConnectionDescriptionLabel.FontSize = 16;
            }
            this.enrollmentWindows = enrollmentWindows;
        
    }
        private void ButtonNext_Click(object sender, RoutedEventArgs e)
        {
            // The background is swapped before navigating, so the next page appears over it. The
            // relative URI resolves against the application's own resources.
            enrollmentWindows.BackgroundImg.Source = new BitmapImage(new Uri("/Resources/Icons/Background/privacypage3-background.png", UriKind.Relative));
            PrivacyPage_3 privacyPage_3 = new PrivacyPage_3(enrollmentWindows);
            this.NavigationService.Navigate(privacyPage_3);
        }

        private void ViewPrivacyPolicy_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // UseShellExecute lets the shell open the address in the default handler. Any
                // exception from the launch is caught, so the page keeps running.
                _ = Process.Start(new ProcessStartInfo()
                {
                    FileName = "https://www.renvivan.com/trust-center/#privacy-policy",
                    UseShellExecute = true
                });
            }
            catch (Exception)
            {

            }
        }

        private void ButtonNavigation_Click(object sender, RoutedEventArgs e)
        {
            // PrivacyPage_2 is shown over the transparent background.
            enrollmentWindows.BackgroundImg.Source = new BitmapImage(new Uri("/Resources/Icons/Background/transparent-background.png", UriKind.Relative));
            PrivacyPage_2 privacyPage_2 = new PrivacyPage_2(enrollmentWindows);
            this.NavigationService.Navigate(privacyPage_2);
        }
   

    }
}
