/*
 * Plain display data for one sidebar entry; only this assembly can set the two icon sources.
 */
namespace TunnelUI.ViewModel
{
    public class SidebarMenuItem
    {
        public string Title { get; set; }
        public string Icon { get; set; }
        public string IconSource { get; internal set; }
        public string IconSourceSelected { get; internal set; }
    }
}
