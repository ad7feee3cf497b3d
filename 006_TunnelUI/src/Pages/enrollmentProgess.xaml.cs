/*
 * Shown while enrollment runs. It makes the loader visible and passes the IPC client, token URL,
 * server and group id to an EnrollmentProgressViewModel. EnrollAsync awaits that view model's
 * ProcessRequest and returns its WebHandlerResponse, so the caller starts enrollment through the
 * page.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Controls;
using AgentEnrollment.WebApi;
using IPCInterface;
using VPNCommon;

namespace TunnelUI.Pages
{
    /// <summary>
    /// Interaction logic for EnrollmentProgress.xaml
    /// </summary>
    public partial class EnrollmentProgress : Page
    {
        private static Log4Net Logger { get; set; }
        
        private ViewModel.EnrollmentProgressViewModel ViewModel { get;  }
        
        private IIPCController TunnelIpcClient { get; }
        
        public EnrollmentProgress(IIPCController tunnelIpcClient, string tokenUrl,string server,string groupId)
        {
            Logger = Log4Net.GetLogger();
            this.InitializeComponent();
            TunnelIpcClient = tunnelIpcClient;
            Loader.Visibility = System.Windows.Visibility.Visible;
            // Building the view model sends no request. The request starts only when EnrollAsync
            // is called.
            this.ViewModel = new ViewModel.EnrollmentProgressViewModel(tunnelIpcClient,tokenUrl,server,groupId);
        }

        public async Task<WebHandlerResponse> EnrollAsync()
        {
            return await ViewModel.ProcessRequest();
        }
    }
}
