/*
 * Stand-in for the Windows service control manager call advapi32!SetServiceStatus, which the
 * download service (pmdwnsrv, PatchDownloadService.OnStart/OnStop) makes and which does not
 * exist on Linux. Mono maps "advapi32.dll" to this library through the dllmap in pmdwnsrv.exe.config.
 * It records the state the service reports (SERVICE_STATUS.dwCurrentState: 1 stopped, 2 start
 * pending, 3 stop pending, 4 running) in the file named by PMDWNSRV_STATUS_FILE, when that is set.
 * Built with gcc by the pmdwnsrv build (any architecture).
 */
#include <stdio.h>
#include <stdint.h>
#include <stdlib.h>

typedef struct {
    int32_t dwServiceType, dwCurrentState, dwControlsAccepted, dwWin32ExitCode,
            dwServiceSpecificExitCode, dwCheckPoint, dwWaitHint;
} SERVICE_STATUS;

int SetServiceStatus(void *hServiceStatus, SERVICE_STATUS *lpServiceStatus)
{
    const char *path = getenv("PMDWNSRV_STATUS_FILE");
    (void)hServiceStatus;
    if (lpServiceStatus == NULL)
        return 0;
    if (path != NULL && *path != '\0') {
        FILE *f = fopen(path, "w");
        if (f == NULL)
            return 0;
        fprintf(f, "%d\n", lpServiceStatus->dwCurrentState);
        fclose(f);
    }
    return 1;
}
