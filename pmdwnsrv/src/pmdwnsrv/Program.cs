/*
 * Entry point that either runs the service under the service control manager or, given a
 * command-line switch, installs, uninstalls, starts or stops it. Main returns 0 on success, and -1
 * for an unrecognised switch or for any exception, which is logged.
 */
using System;
using System.Reflection;
using System.ServiceProcess;
using PELVEMEX.Common;
using PELVEMEX.Logging;

namespace pmdwnsrv
{
    internal static class Program
    {
        private static readonly TRACE_LEVEL LogTraceLevel = TRACE_LEVEL.ALL;
        private static readonly string strAppName = "sqpmsvc";
        private static readonly string strLogFileName = "C:\\logs\\sqpmsvc.log";
        private const string strParamInstall = "-install";
        private const string strParamStart = "-start";
        private const string strParamStop = "-stop";
        private const string strParamUnInstall = "-uninstall";
        
        private static void InstallService()
        {
            // InstallHelper, given the assembly path, runs the RunInstaller classes in that
            // assembly, which include ProjectInstaller.
            System.Configuration.Install.ManagedInstallerClass.InstallHelper(
                new String[] {Assembly.GetExecutingAssembly().Location});
        }

        private static void UnInstallService()
        {
            // The /u argument makes InstallHelper uninstall instead.
            System.Configuration.Install.ManagedInstallerClass.InstallHelper(
                new String[] { "/u", Assembly.GetExecutingAssembly().Location });
        }

        private static void StartService()
        {
            // Start sends the start request and returns without waiting for the service to reach
            // Running, so the log line in Main confirms only that the request was made.
            using (ServiceController service = new ServiceController(ProjectInstaller.SERVICE_NAME))
            {
                service.Start();
            }
        }

        private static void StopService()
        {
            using (ServiceController service = new ServiceController(ProjectInstaller.SERVICE_NAME))
            {
                service.Stop();
            }
        }
        
        static int Main(string[] args)
        {
            try
            {
                if (args.Length != 0)
                {
                    // All arguments are joined before matching. For example "-Install" becomes
                    // "-install", but the two arguments "-start" and "-stop" become "-start-stop",
                    // which falls to default.
                    switch (String.Concat(args).ToLower())
                    {
                        case strParamInstall:
                            InstallService();
                            ModLogger.WriteLog(MOD_TRACE_LEVEL.INFO,
                                               "Windows Service installed with stop state successfully.");
                            break;
                        case strParamUnInstall:
                            UnInstallService();
                            ModLogger.WriteLog(MOD_TRACE_LEVEL.INFO,
                                               "Windows Service uninstalled successfully.");
                            break;
                        case strParamStart:
                            StartService();
                            ModLogger.WriteLog(MOD_TRACE_LEVEL.INFO,
                                               "Windows Service started successfully.");
                            break;
                        case strParamStop:
                            StopService();
                            ModLogger.WriteLog(MOD_TRACE_LEVEL.INFO,
                                               "Windows Service stopped successfully.");
                            break;
                        default:
                            return -1;
                    }
                }
                else
                {
                    ServiceBase[] ServicesToRun = new ServiceBase[] { new PatchDownloadService() };
                    // Blocks until the service stops; meanwhile PatchDownloadService receives
                    // OnStart and OnStop.
                    ServiceBase.Run(ServicesToRun);
                }
            }
            catch (Exception e)
            {
                ModLogger.WriteLog(MOD_TRACE_LEVEL.INFO,
                                   "Windows Service exception : {0}", e.ToString());
                return -1;
            }
            return 0;
        }
    }
}
