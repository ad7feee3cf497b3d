/*
 * Finds the process that started the current one by asking ntdll for the basic information block
 * of its own process and reading the inherited process id from it. It then opens that id as a
 * Process, and returns null if the id can't be opened.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace TunnelHmacHelper
{
    public class ParentProcessFinder
    {
        /// <summary>
        /// Six pointer-sized fields in sequence, so Marshal.SizeOf is 24 bytes in a 32-bit process
        /// and 48 in a 64-bit one. The order must match what the native call writes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct PROCESS_BASIC_INFORMATION
        {
            public IntPtr Reserved1;
            public IntPtr PebBaseAddress;
            public IntPtr Reserved2_0;
            public IntPtr Reserved2_1;
            public IntPtr UniqueProcessId;
            public IntPtr InheritedFromUniqueProcessId;
        }

        [DllImport("ntdll.dll")]
        private static extern int NtQueryInformationProcess(
            IntPtr processHandle,
            int processInformationClass,
            ref PROCESS_BASIC_INFORMATION processInformation,
            uint processInformationLength,
            out uint returnLength);

        public static Process GetParentProcess()
        {
            var handle = Process.GetCurrentProcess().Handle;
            var pbi = new PROCESS_BASIC_INFORMATION();
            // Information class 0 requests the basic information block; any nonzero status is
            // turned into an exception here.
            var status = NtQueryInformationProcess(handle, 0, ref pbi, (uint)Marshal.SizeOf(pbi), out _);
            if (status != 0)
            {
                throw new Exception($"NtQueryInformationProcess failed with status: {status}");
            }

            try
            {
                int parentPid = (int)pbi.InheritedFromUniqueProcessId;
                return Process.GetProcessById(parentPid);
            }
            catch
            {
                return null; // Parent process might be already terminated
            }
        }
    }
}
