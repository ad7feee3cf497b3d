using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Resources;
using TunnelUI.Model;
using VPNUtils;
using VPNCommon;
using System.Globalization;
using TunnelUI.Resources.ResourceManager;

namespace TunnelUI.ViewModel
{
    /// <summary>
    /// The view model for .Net UIs (non-Hicore UIs)
    /// </summary>
    public class AboutTunnelViewModel : INotifyPropertyChanged
    {
        private readonly ResourceManager resourceManager;

        private string groupId = string.Empty;

        private string userName = string.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="AboutTunnelViewModel"/> class.
        /// </summary>
        public AboutTunnelViewModel(BradaDorModel tunnelModel = null)
        {
            Assembly assembly = Assembly.GetEntryAssembly();
            // The version and build date are derived exactly as in AboutTunnelStandaloneViewModel,
            // from the entry and executing assemblies.
            VersionMajorMinor = string.Format("{0}.{1}.{2}", assembly.GetName().Version.Major, assembly.GetName().Version.Minor, assembly.GetName().Version.Build);
            VersionBuild = assembly.GetName().Version.Revision;
            DateTime LastModified = new FileInfo(Assembly.GetExecutingAssembly().Location).LastWriteTime;
            BuildDateTime = LastModified.ToString("f", CultureInfo.CurrentUICulture);
            resourceManager = new ResourceManager("TunnelUI.Properties.Resources", Assembly.GetExecutingAssembly());
            string cultureName = CultureInfo.CurrentUICulture.Name;
            // Same ordering rule for the title: these three cultures place the localised word
            // after the product name.
            if (cultureName == "ja-JP" || cultureName == "ko-KR" || cultureName == "tr-TR")
            {
                AboutWindowTitle = "EvviNo Tunnel " + resourceManager.GetString("AboutButton");
            }
            else
            {
                AboutWindowTitle = resourceManager.GetString("AboutButton") + " EvviNo Tunnel";
            }
            
            // Throws if the entry assembly lacks title or description attributes.
            Title = assembly.GetCustomAttribute<AssemblyTitleAttribute>().Title;
            Description = assembly.GetCustomAttribute<AssemblyDescriptionAttribute>().Description;
            // This view model points privacy at a page anchor and adds a separate data policy
            // link.
            PrivacyHyperlink = new Uri("https://www.vendor.example/trust-center/#privacy-policy");
            DataPolicyHyperlink = new Uri("https://www.vendor.example/privacy-notice");
            string pathAssembly = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase);
            OpenSourceLicenselink = new Uri(System.IO.Path.Combine(pathAssembly, "Resources\\windows-tunnel-release-osl.html"));
            LoadEnrollmentDetails(tunnelModel);
        }

        #region Events/Properties

        /// <summary>
        /// Occurs when a property changed
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets the About Window Title
        /// </summary>
        public string AboutWindowTitle { get; }

        /// <summary>
        /// Gets the title
        /// </summary>
        public string Title { get; }

        /// <summary>
        /// Gets the description
        /// </summary>
        public string Description { get; }

        /// <summary>
        /// Gets the major and minor version number
        /// </summary>
        public string VersionMajorMinor { get; }

        /// <summary>
        /// Gets the build version number
        /// </summary>
        public int VersionBuild { get; }

        /// <summary>
        /// Gets the build date and time
        /// </summary>
        public string BuildDateTime { get; }

        /// <summary>
        /// Gets the privacy terms hyperlink
        /// </summary>
        public Uri PrivacyHyperlink { get; }

        /// <summary>
        /// Gets the URL for the data policy page
        /// </summary>
        public Uri DataPolicyHyperlink { get; }

        /// <summary>
        /// Gets the URL for OSL
        /// </summary>
        public Uri OpenSourceLicenselink { get; }

        public string GroupId
        {
            get
            {
                return groupId;
            }
            // The setter is private, so the value changes only through LoadEnrollmentDetails
            // during construction.
            private set
            {
                groupId = value;
                NotifyPropertyChanged("GroupId");
            }
        }

        public string UserName
        {
            get
            {
                return userName;
            }
            private set
            {
                userName = value;
                NotifyPropertyChanged("UserName");
            }
        }

        /// <summary>
        /// Loads the enrollment details from the tunnel model.
        /// Populates GroupId and UserName the same way as AboutTunnelStandaloneViewModel.
        /// </summary>
        private void LoadEnrollmentDetails(BradaDorModel tunnelModel)
        {
            if (tunnelModel == null)
            {
                return;
            }

            // Missing details reset both fields to empty strings rather than null, so views
            // binding them never receive null.
            var enrollmentDetails = tunnelModel.GetEnrolledDeviceDetails();

            if (enrollmentDetails == null)
            {
                GroupId = string.Empty;
                UserName = string.Empty;
                return;
            }

            GroupId = enrollmentDetails.GroupID;
            UserName = enrollmentDetails.UserName;
        }

        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        #endregion
    }
}
