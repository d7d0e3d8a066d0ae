using System.Diagnostics;
using System.Runtime.InteropServices;

namespace PCOptimizer.Helpers;

public static class ParentProcessHelper
{
    [StructLayout(LayoutKind.Sequential)]
    private struct PROCESS_BASIC_INFORMATION
    {
        public IntPtr ExitStatus;
        public IntPtr PebBaseAddress;
        public IntPtr AffinityMask;
        public IntPtr BasePriority;
        public IntPtr UniqueProcessId;
        public IntPtr InheritedFromUniqueProcessId;
    }

    [DllImport("ntdll.dll")]
    private static extern int NtQueryInformationProcess(IntPtr processHandle, int processInformationClass,
        ref PROCESS_BASIC_INFORMATION processInformation, int processInformationLength, out int returnLength);

    /// <summary>
    /// The parent as a Process the caller disposes, or null when it is gone or cannot be read.
    /// </summary>
    public static Process? GetParentProcess(Process process)
    {
        try
        {
            var pbi = new PROCESS_BASIC_INFORMATION();
            // Class 0 is ProcessBasicInformation; a status other than 0 is a failure.
            if (NtQueryInformationProcess(process.Handle, 0, ref pbi, Marshal.SizeOf(pbi), out _) != 0)
                return null;
            return Process.GetProcessById(pbi.InheritedFromUniqueProcessId.ToInt32());
        }
        catch { return null; }
    }
}
