using System;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using PELVEMEX.Common;
using PMTypes;
using PELVEMEX.Logging;

namespace pmdwnsrv
{
    /// <summary>
    /// Hosts the download task factory. OnStart builds and starts it, then touches the sync history
    /// only when no upstream sync is running. An exception in OnStart is logged and fails the start;
    /// OnStop catches and drops every exception.
    /// </summary>
    public class PatchDownloadService : ServiceBase
    {
        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool SetServiceStatus(IntPtr handle, ref ServiceStatus serviceStatus);

        private PMTaskFactory m_PMDownldTaskFactory;
        private System.ComponentModel.IContainer components;

        public PatchDownloadService()
        {
            InitializeComponent();
        }

        protected override void OnStart(string[] args)
        {
            try
            {
                // Set the service state to Start Pending
                var srvStatus = new ServiceStatus();
                srvStatus.dwCurrentState = ServiceState.SERVICE_START_PENDING;
                // The wait hint is in milliseconds, so the service control manager allows 100
                // seconds before treating the start as hung.
                srvStatus.dwWaitHint = 100000;
                SetServiceStatus(ServiceHandle, ref srvStatus);

                // Start the service
                m_PMDownldTaskFactory = new PMTaskFactory();
                // Construction above can block for about 3 minutes (36 database attempts 5 seconds
                // apart) before this starts the worker tasks.
                m_PMDownldTaskFactory.StartTaskFactory();
                
                uint uiErrorCode;
                bool isSyncRunning;
                using (SyncAgentProxy soapPmsWUSync = new SyncAgentProxy())
                {
                    // The error code from this query is passed on by ref to ModifySyncHistory and
                    // may be overwritten there.
                    soapPmsWUSync.IsWUSyncInProgress(out isSyncRunning, out uiErrorCode);
                    if (isSyncRunning == false)
                    {
                        using (DBProvider db = new DBProvider())
                        {
                            db.ModifySyncHistory(ref uiErrorCode);
                        }
                    }
                }

                // Set the service state to Running.
                srvStatus.dwCurrentState = ServiceState.SERVICE_RUNNING;
                SetServiceStatus(ServiceHandle, ref srvStatus);
            }
            catch (Exception e)
            {
                ModLogger.WriteLog(MOD_TRACE_LEVEL.ERROR, "Windows service talledex failed to start, exception ({0}).", e.Message);
                throw;
            }
        }

        protected override void OnStop()
        {
            try
            {
                // Set the service state to Stop Pending
                var serviceStatus = new ServiceStatus();
                serviceStatus.dwCurrentState = ServiceState.SERVICE_STOP_PENDING;
                // Stopping can wait up to 5 minutes for the tasks, well past this 100-second hint.
                serviceStatus.dwWaitHint = 100000;
                SetServiceStatus(ServiceHandle, ref serviceStatus);

                // Stop the Service
                m_PMDownldTaskFactory.StopTaskFactory();

                // Set the service state to Stopped.
                serviceStatus.dwCurrentState = ServiceState.SERVICE_STOPPED;
                SetServiceStatus(ServiceHandle, ref serviceStatus);
            }
            catch (Exception)
            {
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

        private void InitializeComponent()
        {
            // 
            // PatchDownloadService
            // 
            this.ServiceName = "talledex";
        }
    }
}
