/*
 * Registers the program as a Windows service that starts automatically and runs under the
 * LocalSystem account, for installer tooling that looks for classes marked RunInstaller.
 * InitializeComponent builds a process installer and a service installer, hooks up their
 * AfterInstall handlers and adds both to Installers. Once the service is registered, the service
 * installer's handler starts it right away instead of waiting for the next boot.
 */
using System.Configuration.Install;
using System.ComponentModel;
using System.ServiceProcess;

namespace BradaDor
{
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        private IContainer components;
        private ServiceProcessInstaller serviceProcessInstaller1;
        private ServiceInstaller serviceInstaller1;

        /// <summary>
        ///  Initializes a new instance of ProjectInstaller
        /// </summary>
        public ProjectInstaller()
        {
            InitializeComponent();

        }
        private void serviceInstaller1_AfterInstall(object sender, InstallEventArgs e)
        {
            //Start the service automatically after installation.
            using (ServiceController sc = new ServiceController(serviceInstaller1.ServiceName))
            {
                // An exception from Start, for example when the service fails to start, propagates
                // out of the AfterInstall handler.
                sc.Start();
            }
        }

        private void serviceProcessInstaller1_AfterInstall(object sender, InstallEventArgs e)
        {

        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        ///  initialize service install parameters
        /// </summary>
        private void InitializeComponent()
        {
            this.serviceProcessInstaller1 = new ServiceProcessInstaller();
            this.serviceInstaller1 = new ServiceInstaller();

            // 
            // serviceProcessInstaller1
            // 
            this.serviceProcessInstaller1.Account = ServiceAccount.LocalSystem;
            this.serviceProcessInstaller1.AfterInstall += new System.Configuration.Install.InstallEventHandler(this.serviceProcessInstaller1_AfterInstall);
            // 
            // serviceInstaller1
            // 
            this.serviceInstaller1.Description = "Per App Tunnel";
            this.serviceInstaller1.DisplayName = "EvviNoTunnel";
            this.serviceInstaller1.ServiceName = "EvviNoTunnel";
            this.serviceInstaller1.StartType = ServiceStartMode.Automatic;
            this.serviceInstaller1.AfterInstall += new System.Configuration.Install.InstallEventHandler(this.serviceInstaller1_AfterInstall);
            // 
            // ProjectInstaller
            // 
            this.Installers.AddRange(new Installer[] {this.serviceProcessInstaller1,
            this.serviceInstaller1});


        }
    }
}
