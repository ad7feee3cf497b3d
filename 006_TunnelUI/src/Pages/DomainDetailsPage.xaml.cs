/*
 * Shows an application's managed, excluded and blocked domain lists on tabs, with one search box
 * that filters all three. The constructor copies each list into an ObservableCollection and takes
 * the default collection view of each for binding. It then installs one case-insensitive substring
 * filter on all three views, and every search text change replaces that filter and refreshes the
 * views. An optional type string decides which tabs are visible, and once the page has loaded, a
 * single visible tab is selected. The page is its own DataContext.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Navigation;
using TunnelUI.Resources.ResourceManager;

namespace TunnelUI.Pages
{
    public partial class DomainDetailsPage : Page, INotifyPropertyChanged
    {
        /// <summary>
        /// Resolved once from the resource key when the page is created, so it does not follow
        /// later culture changes.
        /// </summary>
        public string EmptyStateMessage { get; } = GlobalizationResourceManager.GetValue("NoDestinationsConfigured");


        /// <summary>
        /// Holds the last trimmed search text. An empty value lets every domain through.
        /// </summary>
        private string searchText = string.Empty;

        /// <summary>
        /// Private copies of the application's lists. A null list on the item becomes an empty
        /// collection, so no view is built over null.
        /// </summary>
        private readonly ObservableCollection<string> managed;
        private readonly ObservableCollection<string> excluded;
        private readonly ObservableCollection<string> blocked;

        public event PropertyChangedEventHandler? PropertyChanged;

        public string ApplicationName { get; }
        public string PageTitle { get; }

        /// <summary>
        /// Default views over the three collections. SetFilterPredicate replaces their Filter on
        /// each search.
        /// </summary>
        public ICollectionView FilteredManagedDomains { get; }
        public ICollectionView FilteredExcludedDomains { get; }
        public ICollectionView FilteredBlockedDomains { get; }
    
        /// <summary>
        /// Set only in the constructor and raise no PropertyChanged, so bindings read them once.
        /// </summary>
        public bool ShowManagedTab { get; }
        public bool ShowExcludedTab { get; }
        public bool ShowBlockedTab { get; }

        public DomainDetailsPage(ApplicationAccessItem app, string? type = null)
        {
            InitializeComponent();

            ApplicationName = app.ApplicationName;
            // Any non-empty type picks the Destinations title, even one matched by none of the
            // cases below. Null or empty picks AccessDetails.
            PageTitle = string.IsNullOrEmpty(type) ? GlobalizationResourceManager.GetValue("AccessDetails") : GlobalizationResourceManager.GetValue("Destinations");

            // Convert lists to ObservableCollection so the CollectionView reflects any change
            managed = new ObservableCollection<string>(app.ManagedDomains ?? new List<string>());
            excluded = new ObservableCollection<string>(app.ExcludedDomains ?? new List<string>());
            blocked = new ObservableCollection<string>(app.BlockedDomains ?? new List<string>());

            // Views used by the ListView
            FilteredManagedDomains = CollectionViewSource.GetDefaultView(managed);
            FilteredExcludedDomains = CollectionViewSource.GetDefaultView(excluded);
            FilteredBlockedDomains = CollectionViewSource.GetDefaultView(blocked);
         
            // Installs the pass-all predicate so the views carry a filter from the start.
            SetFilterPredicate(string.Empty);

            // Decide tab visibility
            if (!string.IsNullOrEmpty(type))
            {
                // The match ignores case, so "Tunnel" and "TUNNEL" both show only the managed tab.
                // An unknown value such as "all" shows all three tabs.
                switch (type.ToLowerInvariant())
                {
                    case "tunnel":
                        ShowManagedTab = true; ShowExcludedTab = false; ShowBlockedTab = false; break;
                    case "bypass":
                        ShowManagedTab = false; ShowExcludedTab = true; ShowBlockedTab = false; break;
                    case "blocked":
                        ShowManagedTab = false; ShowExcludedTab = false; ShowBlockedTab = true; break;
                    default:
                        ShowManagedTab = true; ShowExcludedTab = true; ShowBlockedTab = true; break;
                }
            }
            else
            {
                ShowManagedTab = true; ShowExcludedTab = true; ShowBlockedTab = true;
            }

            DataContext = this;

            // Preselect single visible tab after layout
            Loaded += (s, e) =>
            {
                // Items that are not TabItem, or are not Visible when the page loads, are not
                // counted.
                var visibleTabs = new List<TabItem>();
                foreach (var item in MainTabControl.Items)
                {
                    if (item is TabItem t && t.Visibility == Visibility.Visible)
                        visibleTabs.Add(t);
                }
                // With type "bypass" only the excluded tab is visible, so it is selected. With two
                // or three visible tabs, the default selection is left alone.
                if (visibleTabs.Count == 1)
                {
                    MainTabControl.SelectedItem = visibleTabs[0];
                }
            };
        }
        protected void OnPropertyChanged(string propName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        /// <summary>
        /// GetNavigationService returns null when the page has no navigation host, so the click
        /// then does nothing.
        /// </summary>
        private void BackButton_Click(object sender, RoutedEventArgs e) => NavigationService.GetNavigationService(this)?.GoBack();

        private void SearchBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Trimming means " corp " matches the same domains as "corp".
            searchText = SearchBox.Text?.Trim() ?? string.Empty;
            SetFilterPredicate(searchText);
        }

        private void SetFilterPredicate(string text)
        {
            // The lambda captures text, so each call builds a new predicate. Whitespace-only text
            // passes every item, and non-string items never match. For example, "corp" keeps
            // "intranet.corp.local" and "CORP-share" but drops "example.org".
            Predicate<object> pred = o =>
            {
                if (string.IsNullOrWhiteSpace(text)) return true;
                return o is string s && s.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0;
            };
            FilteredManagedDomains.Filter = pred;
            FilteredExcludedDomains.Filter = pred;
            FilteredBlockedDomains.Filter = pred;

            // Refresh re-applies the new filter, so the bound lists update at once.
            FilteredManagedDomains.Refresh();
            FilteredExcludedDomains.Refresh();
            FilteredBlockedDomains.Refresh();
        }
    }
}
