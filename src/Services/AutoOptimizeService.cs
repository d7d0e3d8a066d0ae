/*
 * Runs a background cleanup pass on a timer whose interval is at least five minutes. Each tick
 * first reads CPU usage and skips the pass when it is above 70 percent. Otherwise it ends
 * processes classified Safe that have no window and are not in the user session, then deletes
 * files found in three disk categories. When anything was removed it raises the stored
 * optimization bonus and saves settings. Every completed pass records a summary in LastResult and
 * the time in LastRunTime. Start schedules passes and Stop cancels them.
 */
using System.Windows.Threading;
using PCOptimizer.Models;
using PCOptimizer.Helpers;

namespace PCOptimizer.Services;

/// <summary>
/// 트레이 상주 자동 최적화.
/// 백그라운드 타이머로 주기적으로 안전 항목만 자동 정리합니다.
/// CPU 사용량이 높으면 스킵 (게임/작업 중 보호).
/// </summary>
public static class AutoOptimizeService
{
    /// <summary>
    /// Non-null only while passes are scheduled, which is exactly what IsActive reports.
    /// </summary>
    private static DispatcherTimer? _timer;
    /// <summary>
    /// Set for the whole pass so a tick that arrives while a previous pass is still awaiting its
    /// background work returns at once instead of overlapping it.
    /// </summary>
    private static bool _isRunning;

    public static DateTime? LastRunTime { get; private set; }
    public static string LastResult { get; private set; } = "";
    public static bool IsActive => _timer != null;

    /// <summary>주기적 자동 최적화 시작</summary>
    public static void Start(int intervalMinutes)
    {
        // Stopping first means a second Start replaces the running timer rather than leaving two
        // timers firing.
        Stop();
        // Any smaller value, including zero or negative, becomes 5, so a request for 1 minute
        // still runs every 5 minutes.
        if (intervalMinutes < 5) intervalMinutes = 5;

        _timer = new DispatcherTimer
        {
            Interval = TimeSpan.FromMinutes(intervalMinutes)
        };
        _timer.Tick += async (_, _) => await RunQuietOptimize();
        _timer.Start();
    }

    public static void Stop()
    {
        _timer?.Stop();
        _timer = null;
    }

    /// <summary>조용한 자동 최적화 — CPU가 낮을 때만 실행</summary>
    private static async Task RunQuietOptimize()
    {
        if (_isRunning) return;
        _isRunning = true;

        try
        {
            var cpu = SystemInfoService.GetCpuPercent();

            // CPU 70% 이상이면 스킵 (사용자가 뭔가 하고 있음)
            if (cpu > 70)
            {
                // A skipped pass still stamps LastRunTime, so the reported time reflects the last
                // check rather than the last cleanup.
                LastResult = $"CPU {cpu:F0}% - 사용 중이므로 스킵됨";
                LastRunTime = DateTime.Now;
                return;
            }

            int killed = 0;
            long memFreed = 0;
            int deleted = 0;
            long diskFreed = 0;

            // 1. 안전한 프로세스만 정리 (창 없는 백그라운드)
            await Task.Run(() =>
            {
                try
                {
                    var safePids = ProcessService.ScanProcesses()
                        .Where(p => p.Classification == ProcessClassification.Safe
                            && !p.HasWindow && !p.IsUserSession)
                        .Select(p => p.Pid).ToList();

                    if (safePids.Count > 0)
                    {
                        // The first tuple element is taken as the count killed and the third as
                        // bytes of memory freed, which later feed the bonus and the summary.
                        var (k, _, m) = ProcessService.KillProcesses(safePids);
                        killed = k;
                        memFreed = m;
                    }
                }
                catch { }
            });

            // 2. 안전한 임시 파일만 삭제 (TEMP, Log, Crash)
            await Task.Run(() =>
            {
                try
                {
                    var safeKeys = new[] { "windows_temp", "log_files", "crash_dumps" };
                    var cats = DiskCleanerService.GetCategories()
                        .Where(c => safeKeys.Contains(c.Key)).ToList();

                    // Each category is scanned before the next step reads its Files list.
                    foreach (var cat in cats)
                        DiskCleanerService.ScanCategory(cat);

                    var allFiles = cats.SelectMany(c => c.Files).ToList();
                    if (allFiles.Count > 0)
                    {
                        var (d, f, _) = DiskCleanerService.CleanFiles(allFiles);
                        deleted = d;
                        diskFreed = f;
                    }
                }
                catch { }
            });

            // 3. 최적화 보너스 갱신
            if (killed > 0 || deleted > 0)
            {
                // Integer division drops remainders, so 4 processes and 30 files give 1 + 2 + 1 =
                // 4, and the result is capped at 5.
                int newBonus = Math.Min(5, 1 + killed / 2 + deleted / 20);
                // Math.Max means a small pass never lowers a bonus earned by an earlier, larger
                // one.
                SystemInfoService.OptimizationBonus = Math.Max(SystemInfoService.OptimizationBonus, newBonus);
                SettingsService.Current.OptimizationBonus = SystemInfoService.OptimizationBonus;
                SettingsService.Current.LastOptimized = DateTime.Now;
                SettingsService.Save();
            }

            var result = new List<string>();
            if (killed > 0) result.Add($"프로세스 {killed}개 정리");
            if (deleted > 0) result.Add($"파일 {deleted}개 ({FormatHelper.FormatBytes(diskFreed)})");
            if (memFreed > 0) result.Add($"메모리 {FormatHelper.FormatBytes(memFreed)} 확보");

            // With 3 processes, 12 files and freed memory the text reads like "프로세스 3개 정리 | 파일 12개
            // (…) | 메모리 … 확보".
            LastResult = result.Count > 0 ? string.Join(" | ", result) : "정리 대상 없음 (최적 상태)";
            LastRunTime = DateTime.Now;
        }
        catch (Exception ex)
        {
            LastResult = "오류: " + ex.Message;
            LastRunTime = DateTime.Now;
        }
        finally
        {
            // Cleared in finally so an exception does not block every later tick.
            _isRunning = false;
        }
    }
}
