/*
 * Holds a service status record whose seven properties are named after the Win32 SERVICE_STATUS
 * members, with CurrentState typed as ServiceState.
 */
using VPNCommon;

namespace BradaDor
{
    public struct ServiceStatus
    {
        public int ServiceType { get; set; }

        public ServiceState CurrentState { get; set; }

        public int ControlsAccepted { get; set; }

        public int Win32ExitCode { get; set; }

        public int ServiceSpecificExitCode { get; set; }

        public int CheckPoint { get; set; }

        public int WaitHint { get; set; }
    }
}
