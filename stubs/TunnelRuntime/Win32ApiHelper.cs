// Stand-in for the kernel32 calls the service makes on a process it started: the handle is the
// process id that ClientRunTimeAdapter.StartInteractiveProcess gives, and the waits and the kill
// go through System.Diagnostics.Process.
using System;
using System.Diagnostics;
using VPNCommon;

namespace TunnelClient
{
    public static class Win32ApiHelper
    {
        public const uint WAIT_OBJECT_0 = Constants.WAIT_OBJECT_0;
        public const uint WAIT_TIMEOUT = Constants.WAIT_TIMEOUT;

        public static uint WaitForSingleObject(IntPtr handle, uint milliseconds)
        {
            try
            {
                return Process.GetProcessById(handle.ToInt32()).WaitForExit(unchecked((int)milliseconds)) ? WAIT_OBJECT_0 : WAIT_TIMEOUT;
            }
            catch (ArgumentException)
            {
                // The process has already ended.
                return WAIT_OBJECT_0;
            }
        }

        public static bool TerminateProcess(IntPtr handle, uint exitCode)
        {
            try
            {
                Process.GetProcessById(handle.ToInt32()).Kill();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool CloseHandle(IntPtr handle)
        {
            return true;
        }
    }
}
