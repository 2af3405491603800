/*
 * Registers the service with the install framework. RunInstaller lets Program's InstallHelper
 * calls find it, and it sets the service to run as LocalSystem with a delayed automatic start
 * under SERVICE_NAME.
 */
namespace pmdwnsrv
{
    using System.ServiceProcess;
    using System.ComponentModel;
    using System.Configuration.Install;

    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        private IContainer components;

        /// <summary>
        /// Program uses the same value to find the service to start or stop, so changing it affects
        /// both.
        /// </summary>
        public static readonly string SERVICE_NAME = "sqpmsvc";

        public ProjectInstaller()
        {
            InitializeComponent();
        }

        private void serviceInstaller1_AfterInstall(object sender, InstallEventArgs e)
        {
            using (ServiceController service = new ServiceController(serviceInstaller1.ServiceName))
            {
                service.Start();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private ServiceProcessInstaller serviceProcessInstaller1;
        private ServiceInstaller serviceInstaller1;

        private void InitializeComponent()
        {
            this.serviceProcessInstaller1 = new System.ServiceProcess.ServiceProcessInstaller();
            this.serviceInstaller1 = new System.ServiceProcess.ServiceInstaller();
            // 
            // serviceProcessInstaller1
            // 
            this.serviceProcessInstaller1.Account = System.ServiceProcess.ServiceAccount.LocalSystem;
            this.serviceProcessInstaller1.Password = null;
            this.serviceProcessInstaller1.Username = null;
            // 
            // serviceInstaller1
            // 
            this.serviceInstaller1.Context = new System.Configuration.Install.InstallContext("C:\\logs\\sqpminst.log", null);
            this.serviceInstaller1.Description = "Patch management service for EPS.";
            this.serviceInstaller1.DisplayName = "EPS Patch Management";
            this.serviceInstaller1.ServiceName = ProjectInstaller.SERVICE_NAME;
            this.serviceInstaller1.StartType = System.ServiceProcess.ServiceStartMode.Automatic;
            // 
            // ProjectInstaller
            //
            this.Installers.AddRange(new System.Configuration.Install.Installer[] { 
            this.serviceProcessInstaller1,
            this.serviceInstaller1});

            serviceInstaller1.StartType = ServiceStartMode.Automatic;
            serviceInstaller1.DelayedAutoStart = true;
        
        }
    }
}
