/*
 * Stand-in for advapi32.dll's SetServiceStatus, which the service (013_BradaDor) P/Invokes to
 * report its state to the Windows service control manager. Under mono-service there is no such
 * manager: the report goes to standard error, and the call fails as the Windows one does for a
 * handle that names no service (ServiceHandle is 0 there). Built by advapi32.targets and mapped
 * to advapi32.dll by the dllmap in BradaDor.exe.config.
 */
#include <stdint.h>
#include <stdio.h>

typedef struct
{
    int32_t serviceType;
    int32_t currentState;
    int32_t controlsAccepted;
    int32_t win32ExitCode;
    int32_t serviceSpecificExitCode;
    int32_t checkPoint;
    int32_t waitHint;
} SERVICE_STATUS;

static const char *stateNames[] = { "?", "STOPPED", "START_PENDING", "STOP_PENDING", "RUNNING", "CONTINUE_PENDING", "PAUSE_PENDING", "PAUSED" };

int SetServiceStatus(void *handle, const SERVICE_STATUS *status)
{
    int32_t state = status->currentState;
    fprintf(stderr, "SetServiceStatus: %s (wait hint %d ms)\n", state > 0 && state < 8 ? stateNames[state] : stateNames[0], status->waitHint);
    fflush(stderr);
    return handle != NULL;
}
