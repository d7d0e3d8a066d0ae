/*
 * Runs the process-facing services against real processes. TempEnvironment starts copies of sleep
 * under chosen names and kills them on Dispose. The tests cover classification and killing with
 * protected PIDs, the quick-optimize steps with their bonus formula, and detecting and fixing
 * suspicious process names. Because they end processes machine-wide and change the static bonus
 * and settings, they share the non-parallel collection.
 */
using System.Diagnostics;
using PCOptimizer.Models;
using PCOptimizer.Services;

namespace PCOptimizer.Tests;

[Collection("environment")]
public class ProcessTests
{
    [Fact]
    public void ProcessCleanup_ListsSelfAsEssential_KillsSafeChild_SkipsProtectedPids()
    {
        using var env = new TempEnvironment();
        SettingsService.Load();
        // The copy runs under the name jusched, which the Safe list matches.
        var child = env.StartNamed("jusched");

        var procs = ProcessService.ScanProcesses();
        // The test process itself is listed as Essential.
        Assert.Equal(ProcessClassification.Essential, procs.Single(p => p.Pid == Environment.ProcessId).Classification);
        var listed = procs.Single(p => p.Pid == child.Id);
        Assert.Equal(ProcessClassification.Safe, listed.Classification);
        // Safe entries come back already selected.
        Assert.True(listed.IsSelected);

        // PIDs 0 and 4 and the test's own process are skipped, and only the child is killed: 1
        // killed, 3 skipped.
        var (killed, skipped, _) = ProcessService.KillProcesses(new[] { 0, 4, Environment.ProcessId, child.Id });
        Assert.Equal((1, 3), (killed, skipped));
        // Kill returning is not taken as proof; the test waits up to 3 seconds for the child to
        // exit.
        Assert.True(child.WaitForExit(3000));
    }

    [Fact]
    public void QuickOptimize_EndsSafeProcesses_CleansTempFiles_RaisesScore()
    {
        using var env = new TempEnvironment();
        SettingsService.Load();
        var child = env.StartNamed("jusched");
        // 2048 zero bytes in TMPDIR form the one file for the temp category to clean.
        env.WriteFile("tmpdir/old.tmp", new byte[2048]);
        SystemInfoService.OptimizationBonus = 0;

        try
        {
            // The steps of DashboardView.QuickOptimize_Click, in its order.
            int scoreBefore = SystemInfoService.GetSystemScore();
            var safePids = ProcessService.GetSafeToKillPids(ProcessService.ScanProcesses()).ToList();
            // Only the test's own child may be ended here.
            Assert.Equal(new[] { child.Id }, safePids);
            var (killed, _, _) = ProcessService.KillProcesses(safePids);

            var cats = DiskCleanerService.GetCategories()
                .Where(c => c.Key is "windows_temp" or "log_files" or "crash_dumps").ToList();
            foreach (var cat in cats) DiskCleanerService.ScanCategory(cat);
            // Files from all three categories are cleaned in one call; only old.tmp exists, so
            // deleted is 1.
            var (deleted, _, _) = DiskCleanerService.CleanFiles(cats.SelectMany(c => c.Files).ToList());

            // With killed 1 and deleted 1: 3 + min(5, 1) + min(4, 1 / 10 = 0) = 4; the parts reach
            // at most 3 + 5 + 4 = 12, under the cap of 15.
            SystemInfoService.OptimizationBonus = Math.Min(15, 3 + Math.Min(5, killed) + Math.Min(4, deleted / 10));
            SettingsService.Current.OptimizationBonus = SystemInfoService.OptimizationBonus;
            SettingsService.Save();

            Assert.Equal(1, killed);
            Assert.Equal(1, deleted);
            Assert.False(File.Exists(Path.Combine(env.Tmp, "old.tmp")));
            Assert.True(SystemInfoService.GetSystemScore() > scoreBefore);
            // The reload shows the bonus of 4 was written to disk, not just held in memory.
            SettingsService.Load();
            Assert.Equal(4, SettingsService.Current.OptimizationBonus);
        }
        finally { SystemInfoService.OptimizationBonus = 0; }
    }

    /// <summary>SecurityFixService ends every process whose name is one of these.</summary>
    private static readonly string[] SuspiciousPatterns =
    {
        "cryptominer", "xmrig", "minerd", "minergate", "coinhive", "kryptex", "nicehash", "keylogger", "hookexe",
        "darkcomet", "poison", "njrat", "remcos", "quasar", "asyncrat", "nanocore", "orcus", "warzone"
    };

    [Fact]
    public void Security_FlagsSuspiciousProcess_AndFixEndsIt()
    {
        using var env = new TempEnvironment();
        var miner = env.StartNamed("xmrig");
        // A name that only holds a listed word is no threat.
        var game = env.StartNamed("warzonegame");

        // Only whole-name matches are flagged: xmrig appears with its PID, and warzonegame does
        // not.
        var item = SecurityService.CheckSuspiciousProcesses();
        Assert.Equal(SecurityStatus.Danger, item.Status);
        Assert.Contains($"xmrig (PID: {miner.Id})", item.Detail);
        Assert.DoesNotContain("warzonegame", item.Detail);
        Assert.True(SecurityFixService.CanFix(item));

        // The fix ends every matching process on the machine, so it runs only when ours is the only one.
        var others = Process.GetProcesses().Where(p => p.Id != miner.Id &&
            SuspiciousPatterns.Contains(p.ProcessName, StringComparer.OrdinalIgnoreCase)).ToList();
        // The check compares whole names without regard to case, the same rule that left the game
        // out above.
        Assert.Empty(others);

        // The fix reports success with a message naming the ended process, and the game keeps
        // running.
        var (ok, message) = SecurityFixService.Fix(item);
        Assert.True(ok);
        Assert.Contains("xmrig", message);
        Assert.True(miner.WaitForExit(3000));
        Assert.DoesNotContain("warzonegame", message);
        Assert.False(game.HasExited);
    }
}
