/*
 * Supplies what the standalone About window binds to: version strings from the entry assembly, a
 * build time from the executing assembly file, a localized window title, privacy and licence
 * links, and enrollment details read from the model. ServerUrl, GroupId, UserName and LastUpdate
 * raise PropertyChanged when set, so the window's trimming and sync refresh reach bound controls.
 * GetEnrollmentDetails runs from the constructor and again after each successful sync.
 * UnEnrollDevice blocks its caller until the model's unenroll call returns.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Threading.Tasks;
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
    public class AboutTunnelStandaloneViewModel : INotifyPropertyChanged
    {
        private readonly ResourceManager resourceManager;

        private string serverUrl;

        private string groupId;

        private string userName;

        /// <summary>
        /// Backing field for LastUpdate, which holds the localized relative time of the last update
        /// or an error text.
        /// </summary>
        private string updateLastSync;

        /// <summary>
        /// Initializes a new instance of the <see cref="AboutTunnelStandaloneViewModel"/> class.
        /// </summary>
        public AboutTunnelStandaloneViewModel(BradaDorModel tunnelModel)
        {
            Assembly assembly = Assembly.GetEntryAssembly();
            VersionMajorMinor = string.Format("{0}.{1}.{2}", assembly.GetName().Version.Major, assembly.GetName().Version.Minor, assembly.GetName().Version.Build);
            VersionBuild = assembly.GetName().Version.Revision;
            // The build time is taken from the assembly file's last write time and formatted with
            // the "f" pattern (full date, short time) in the UI culture.
            DateTime LastModified = new FileInfo(Assembly.GetExecutingAssembly().Location).LastWriteTime;
            BuildDateTime = LastModified.ToString("f", CultureInfo.CurrentUICulture);
            resourceManager = new ResourceManager("TunnelUI.Properties.Resources", Assembly.GetExecutingAssembly());
            string cultureName = CultureInfo.CurrentUICulture.Name;
            // For these three UI cultures the product name comes before the localized About word.
            // Every other culture puts it after.
            if (cultureName == "ja-JP" || cultureName == "ko-KR" || cultureName == "tr-TR")
            {
                AboutWindowTitle = "EvviNo Tunnel " + resourceManager.GetString("AboutButton");
            }
            else
            {
                AboutWindowTitle = resourceManager.GetString("AboutButton") + " EvviNo Tunnel";
            }

            // GetCustomAttribute returns null when an attribute is absent, so the entry assembly
            // must carry both title and description attributes.
            Title = assembly.GetCustomAttribute<AssemblyTitleAttribute>().Title;
            Description = assembly.GetCustomAttribute<AssemblyDescriptionAttribute>().Description;
            PrivacyHyperlink = new Uri("https://www.vendor.example/trust-center");
            string pathAssembly = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase);
            OpenSourceLicenselink = new Uri(System.IO.Path.Combine(pathAssembly, "Resources\\windows-tunnel-release-osl.html"));

            TunnelModel = tunnelModel;
            GetEnrollmentDetails();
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
        /// Gets the URL for OSL
        /// </summary>
        public Uri OpenSourceLicenselink { get; }

        public Uri Unenrolllink { get; }

        public Uri Synclink { get; }

        public BradaDorModel TunnelModel { get; set; }

        public string ServerUrl
        {
            get
            {
                return serverUrl;
            }

            set
            {
                serverUrl = value;
                NotifyPropertyChanged("ServerUrl");
            }
        }

        public string GroupId
        {
            get
            {
                return groupId;
            }

            set
            {
                groupId = value;
                NotifyPropertyChanged("GroupId");
            }
        }

        public string LastUpdate
        {
            get
            {
                return updateLastSync;
            }

            set
            {
                updateLastSync = value;
                NotifyPropertyChanged("LastUpdate");
            }
        }

        public string UserName
        {
            get
            {
                return userName;
            }

            set
            {
                userName = value;
                NotifyPropertyChanged("UserName");
            }
        }

        /// <summary>
        /// Unenroll Device
        /// </summary>
        public bool UnEnrollDevice()
        {
            // Runs the model's unenroll on a task and then blocks on Result, so the caller waits
            // until it finishes. An exception thrown inside surfaces as an AggregateException.
            return Task.Factory.StartNew(() => TunnelModel.UnenrollDevice(true))
                .ContinueWith((result) => { return result.Result; })
                .Result;
        }

        protected void NotifyPropertyChanged(String info)
        {
            // With no subscribers the event is null, so the notification is skipped.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        public void GetEnrollmentDetails()
        {
            var enrollmentDetails = TunnelModel.GetEnrolledDeviceDetails();

            // With no enrollment details, every bound field is set to empty. The window's
            // TrimFields therefore sees empty strings rather than the previous values.
            if (enrollmentDetails == null)
            {
                ServerUrl = string.Empty;
                GroupId = string.Empty;
                LastUpdate = string.Empty;
                UserName = string.Empty;
                return;
            }

            ServerUrl = enrollmentDetails.EnrollmentServer;
            GroupId = enrollmentDetails.GroupID;


            // The relative-time text is split on spaces. Its first word is kept as is and its
            // second is used as a resource key, so "3 hours" would become 3 followed by the
            // resource value for "hours". A one-word result is looked up whole.
            string time = enrollmentDetails.LastUpdateTime.ToRelativeDatetime();
            if (string.IsNullOrWhiteSpace(time))
            {
                LastUpdate = GlobalizationResourceManager.GetValue("ErrorOccurred");
            }
            else
            {
                var timeArray = time.Split(' ');
                // Split never returns null, so the length check alone decides the branch. Any
                // words after the second are dropped.
                LastUpdate = (timeArray != null && timeArray.Length > 1) ? timeArray[0] + " " + GlobalizationResourceManager.GetValue(timeArray[1]) : GlobalizationResourceManager.GetValue(time);
            }

            UserName = enrollmentDetails.UserName;
        }
        #endregion
    }
}
