/*
 * Lists running processes with a SmartFilter classification and memory figure, chooses which of
 * them may be ended, and ends them. ScanProcesses builds the ProcessInfo list sorted by working
 * set. GetSafeToKillPids filters that list down to Safe, windowless processes that are not
 * children of a non-Safe process. KillProcesses checks each PID again just before killing it,
 * because a PID may belong to a different process by then. Every Process object taken from
 * GetProcesses is disposed in a finally block.
 */
using System.Diagnostics;
using PCOptimizer.Models;

namespace PCOptimizer.Services;

/// <summary>
/// 프로세스 스캔 및 종료 서비스
/// </summary>
public static class ProcessService
{
    /// <summary>Essential/Sensitive 프로세스와 그 프로세스가 만든 자식 프로세스의 PID 집합 반환</summary>
    private static HashSet<int> BuildProtectedPids(List<ProcessInfo> allProcs)
    {
        // The set starts with every scanned PID not classified as Safe.
        var protectedPids = allProcs
            .Where(p => p.Classification != ProcessClassification.Safe)
            .Select(p => p.Pid)
            .ToHashSet();

        // A single pass adds only direct children of PIDs already in the set. With A protected, B
        // a child of A and C a child of B, C is added only if B appears before C in the
        // enumeration.
        foreach (var proc in Process.GetProcesses())
        {
            try
            {
                if (protectedPids.Contains(proc.Id))
                {
                    proc.Dispose();
                    continue;
                }
                // If the parent lookup throws, the catch leaves this process out of the protected
                // set.
                using var parent = Helpers.ParentProcessHelper.GetParentProcess(proc);
                if (parent != null && protectedPids.Contains(parent.Id))
                    protectedPids.Add(proc.Id);
            }
            catch { }
            finally { proc.Dispose(); }
        }
        return protectedPids;
    }

    /// <summary>프로세스 목록 스캔 및 분류</summary>
    public static List<ProcessInfo> ScanProcesses()
    {
        var results  = new List<ProcessInfo>();
        var selfPid  = Environment.ProcessId;

        foreach (var proc in Process.GetProcesses())
        {
            try
            {
                // The app's own process is always Essential; other names get ".exe" appended
                // before classification.
                var classification = proc.Id == selfPid
                    ? ProcessClassification.Essential
                    : SmartFilter.Classify(proc.ProcessName + ".exe", proc.Id);

                bool hasWindow    = proc.MainWindowHandle != IntPtr.Zero;
                bool isUserSession = proc.SessionId != 0; // Session 0 = 서비스/시스템 세션

                var info = new ProcessInfo
                {
                    Pid            = proc.Id,
                    Name           = proc.ProcessName,
                    MemoryBytes    = proc.WorkingSet64,
                    Classification = classification,
                    HasWindow      = hasWindow,
                    IsUserSession  = isUserSession,
                };

                // Safe processes start out selected, and all others start unselected.
                info.IsSelected = info.Classification == ProcessClassification.Safe;
                results.Add(info);
            }
            catch { }
            finally { proc.Dispose(); }
        }

        // Sorted by working set, largest first: a 500 MB process comes before a 100 MB one.
        results.Sort((a, b) => b.MemoryBytes.CompareTo(a.MemoryBytes));
        return results;
    }

    /// <summary>안전하게 종료 가능한 프로세스 PID 목록 (윈도우 없는 Safe 프로세스만)</summary>
    public static IEnumerable<int> GetSafeToKillPids(List<ProcessInfo> procs)
    {
        // The protected set is built now, but the Where runs lazily, so procs is read only when
        // the result is enumerated.
        var protectedPids = BuildProtectedPids(procs);
        return procs
            .Where(p => p.Classification == ProcessClassification.Safe && !p.HasWindow && !protectedPids.Contains(p.Pid))
            .Select(p => p.Pid);
    }

    /// <summary>프로세스 종료</summary>
    public static (int Killed, int Skipped, long FreedBytes) KillProcesses(IEnumerable<int> pids)
    {
        int  killed = 0, skipped = 0;
        long freed  = 0;
        int  selfPid = Environment.ProcessId;
        // When the parent lookup fails, launcherPid stays null and only the app's own PID is
        // guarded as the launcher would be.
        int? launcherPid = null;
        try
        {
            using var self   = Process.GetCurrentProcess();
            using var parent = Helpers.ParentProcessHelper.GetParentProcess(self);
            launcherPid = parent?.Id;
        }
        catch { }

        foreach (var pid in pids)
        {
            // PID 0 (System Idle Process), PID 4 (System) 절대 보호
            if (pid == 0 || pid == 4) { skipped++; continue; }
            // 앱 자신 및 런처 프로세스 보호
            if (pid == selfPid || (launcherPid.HasValue && pid == launcherPid.Value)) { skipped++; continue; }
            // Any failure in this block, such as the process having exited or access being denied,
            // counts as skipped.
            try
            {
                using var proc = Process.GetProcessById(pid);
                // Kill 직전 프로세스 이름으로 재분류 - 스캔 중 PID 재사용 방어
                var reclassified = SmartFilter.Classify(proc.ProcessName + ".exe", pid);
                if (reclassified != ProcessClassification.Safe)
                {
                    skipped++;
                    proc.Dispose();
                    continue;
                }

                // 부모 프로세스 재분류 - Protected 부모 아래 자식 프로세스 보호
                try
                {
                    // The parent is classified on the spot with SmartFilter, independently of
                    // BuildProtectedPids.
                    using var parentCheck = Helpers.ParentProcessHelper.GetParentProcess(proc);
                    if (parentCheck != null)
                    {
                        var parentClass = SmartFilter.Classify(parentCheck.ProcessName + ".exe", parentCheck.Id);
                        if (parentClass != ProcessClassification.Safe)
                        {
                            skipped++;
                            proc.Dispose();
                            continue;
                        }
                    }
                }
                catch { /* ParentProcessHelper 실패는 무시하고 진행 */ }

                // The working set is read before Kill, because reading it after the process exits
                // throws; freed bytes are therefore an estimate.
                var mem = proc.WorkingSet64;
                proc.Kill();
                // Waits up to 3 seconds, and the process counts as killed whether or not it has
                // exited by then.
                proc.WaitForExit(3000);
                killed++;
                freed += mem;
                proc.Dispose();
            }
            catch { skipped++; }
        }
        return (killed, skipped, freed);
    }

    /// <summary>프로세스 종료 시 예상 확보 메모리</summary>
    public static long EstimateRecovery(IEnumerable<int> pids)
    {
        // Reads current working sets; PIDs that no longer exist or cannot be opened add nothing.
        long total = 0;
        foreach (var pid in pids)
        {
            try
            {
                using var proc = Process.GetProcessById(pid);
                total += proc.WorkingSet64;
            }
            catch { }
        }
        return total;
    }
}
