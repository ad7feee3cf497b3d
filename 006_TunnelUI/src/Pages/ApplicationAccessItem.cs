using System.Collections.Generic;

namespace TunnelUI.Pages
{
    /// <summary>
    /// An application and the domains its traffic rules tunnel, bypass or block, as the domain
    /// details page shows them.
    /// </summary>
    public class ApplicationAccessItem
    {
        public string ApplicationName { get; set; }
        public List<string> ManagedDomains { get; set; }
        public List<string> ExcludedDomains { get; set; }
        public List<string> BlockedDomains { get; set; }
    }
}
