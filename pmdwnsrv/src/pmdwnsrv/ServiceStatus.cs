using System.Runtime.InteropServices;

namespace pmdwnsrv
{
    /// <summary>
    /// Service states reported to the service control manager (Win32 SERVICE_* values).
    /// </summary>
    public enum ServiceState
    {
        SERVICE_STOPPED = 0x00000001,
        SERVICE_START_PENDING = 0x00000002,
        SERVICE_STOP_PENDING = 0x00000003,
        SERVICE_RUNNING = 0x00000004,
    }

    /// <summary>
    /// The Win32 SERVICE_STATUS record passed to advapi32 SetServiceStatus.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct ServiceStatus
    {
        public int dwServiceType;
        public ServiceState dwCurrentState;
        public int dwControlsAccepted;
        public int dwWin32ExitCode;
        public int dwServiceSpecificExitCode;
        public int dwCheckPoint;
        public int dwWaitHint;
    }
}
