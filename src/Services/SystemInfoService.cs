using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

namespace PCOptimizer.Services;

/// <summary>
/// 시스템 정보 (CPU, 메모리, 디스크, 가동 시간, 점수). No member throws: a value that cannot be read
/// comes back as zero or "알 수 없음".
/// </summary>
public static class SystemInfoService
{
    /// <summary>Points added to the system score by the last optimization.</summary>
    public static int OptimizationBonus { get; set; }

    private static readonly object CpuLock = new();
    private static PerformanceCounter? _cpuCounter;

    [StructLayout(LayoutKind.Sequential)]
    private struct MEMORYSTATUSEX
    {
        public uint dwLength;
        public uint dwMemoryLoad;
        public ulong ullTotalPhys;
        public ulong ullAvailPhys;
        public ulong ullTotalPageFile;
        public ulong ullAvailPageFile;
        public ulong ullTotalVirtual;
        public ulong ullAvailVirtual;
        public ulong ullAvailExtendedVirtual;
    }

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern bool GlobalMemoryStatusEx(ref MEMORYSTATUSEX lpBuffer);

    /// <summary>
    /// Percent of total CPU. The counter's first reading is always 0; later readings cover the
    /// time since the one before.
    /// </summary>
    public static float GetCpuPercent()
    {
        lock (CpuLock)
        {
            try
            {
                _cpuCounter ??= new PerformanceCounter("Processor", "% Processor Time", "_Total");
                return _cpuCounter.NextValue();
            }
            catch { return 0; }
        }
    }

    /// <summary>Physical memory in bytes, and the used share in percent.</summary>
    public static (long Total, long Used, long Free, double Pct) GetMemoryInfo()
    {
        try
        {
            var status = new MEMORYSTATUSEX { dwLength = (uint)Marshal.SizeOf<MEMORYSTATUSEX>() };
            if (!GlobalMemoryStatusEx(ref status) || status.ullTotalPhys == 0) return (0, 0, 0, 0);
            long total = (long)status.ullTotalPhys, free = (long)status.ullAvailPhys;
            return (total, total - free, free, (total - free) * 100.0 / total);
        }
        catch { return (0, 0, 0, 0); }
    }

    public static (long Total, long Used, long Free, double Pct) GetDiskInfo(string drive)
    {
        try
        {
            var info = new DriveInfo(drive);
            long total = info.TotalSize, free = info.AvailableFreeSpace;
            if (total <= 0) return (0, 0, 0, 0);
            return (total, total - free, free, (total - free) * 100.0 / total);
        }
        catch { return (0, 0, 0, 0); }
    }

    public static int GetProcessCount()
    {
        try
        {
            var procs = Process.GetProcesses();
            foreach (var p in procs) p.Dispose();
            return procs.Length;
        }
        catch { return 0; }
    }

    /// <summary>Time since boot, such as "3일 4시간 12분"; the days are left out under one day.</summary>
    public static string GetUptimeString()
    {
        var up = TimeSpan.FromMilliseconds(Environment.TickCount64);
        return up.Days > 0
            ? $"{up.Days}일 {up.Hours}시간 {up.Minutes}분"
            : $"{up.Hours}시간 {up.Minutes}분";
    }

    public static string GetOsVersion()
    {
        try { return RuntimeInformation.OSDescription.Trim(); }
        catch { return "알 수 없음"; }
    }

    /// <summary>
    /// 0–100. The base is at most 85, so an optimization bonus (up to 15) always shows: CPU takes
    /// off up to 20 points, memory 25, disk 10, and more than 100 processes up to 10. For example
    /// CPU 10%, memory 60%, disk 50% and 200 processes give 85 − 2 − 15 − 5 − 5 = 58.
    /// </summary>
    public static int GetSystemScore()
    {
        double cpu = GetCpuPercent();
        double mem = GetMemoryInfo().Pct;
        double disk = GetDiskInfo("C:\\").Pct;
        int procs = GetProcessCount();

        double score = 85 - cpu / 5 - mem / 4 - disk / 10 - Math.Min(10, Math.Max(0, procs - 100) / 20.0);
        return Math.Clamp((int)Math.Round(score) + OptimizationBonus, 0, 100);
    }
}
