/*
 * Shows the outcome of enrollment. The message argument is looked up as a resource key for the
 * status text, and a failed result turns the header into a red error heading. Cultures other than
 * en-US get smaller header and status fonts, and Next closes the application's main window.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using AgentEnrollment;
using AgentEnrollment.WebApi;
using TunnelUI.Resources.ResourceManager;

namespace TunnelUI.Pages
{
    /// <summary>
    /// Interaction logic for EnrollmentCompletePage.xaml
    /// </summary>
    public partial class EnrollmentCompletePage : Page
    {
   
        public EnrollmentCompletePage(string message, bool success)
        {
            InitializeComponent();
            // The culture name is upper-cased before comparing, so any casing of en-US keeps the
            // XAML sizes. A culture such as de-DE gets sizes 24 and 14.
            if(!CultureInfo.CurrentUICulture.Name.ToUpper().Equals("EN-US"))
            {
                TunnelEnrollmentHeader.FontSize = 24;
                TunnelEnrollmentStatus.FontSize = 14;
            }
            if (!success)
            {
                TunnelEnrollmentHeader.Text = GlobalizationResourceManager.GetValue("ErrorOccurred");
                TunnelEnrollmentHeader.Foreground = Brushes.Red;
            }
            // The message is used as a resource key, not as the text to display.
            TunnelEnrollmentStatus.Text = TunnelUI.Resources.ResourceManager.GlobalizationResourceManager.GetValue(message);
        }

        private void BtnNext_Click(object sender, RoutedEventArgs e)
        {
            // Requires the main window to be an EnrollmentWindows, because the as-cast gives null
            // for any other window.
            var win = Application.Current.MainWindow as EnrollmentWindows;
            win.Close();
        }
    }
}
