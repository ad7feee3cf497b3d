/*
 * Holds the management server URL and last-sync text for a policy details view and tells bindings
 * when either changes.
 */
using System.ComponentModel;

namespace TunnelUI.ViewModel
{
    public class PolicyDetailsViewModel : INotifyPropertyChanged
    {
        private string managementServerUrl;
        private string lastSyncDisplay;

        public string ManagementServerUrl
        {
            get { return managementServerUrl; }
            set
            {
                // Ordinal string comparison; assigning the same text again raises no
                // PropertyChanged, unlike the other view models here.
                if (managementServerUrl != value)
                {
                    managementServerUrl = value;
                    OnPropertyChanged("ManagementServerUrl");
                }
            }
        }

        public string LastSyncDisplay
        {
            get { return lastSyncDisplay; }
            set
            {
                if (lastSyncDisplay != value)
                {
                    lastSyncDisplay = value;
                    OnPropertyChanged("LastSyncDisplay");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Passes the property name as given, so it must match the property's spelling for bindings
        /// to refresh.
        /// </summary>
        private void OnPropertyChanged(string prop)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(prop));
        }
    }

}
