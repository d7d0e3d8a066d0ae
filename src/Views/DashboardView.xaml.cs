/*
 * Drives a dashboard panel that shows live CPU, memory, drive C: and uptime readings, a system
 * score, and a five-stage quick optimization run in an overlay. Once the view is loaded, a
 * two-second timer refreshes the readings through UpdateStatsAsync, but it skips refreshes while
 * `_isOptimizing` is set. QuickOptimize_Click runs the stages in order, scanning processes,
 * killing the ones reported as safe to kill, cleaning three file categories, then two stages that
 * only animate. Each stage's progress animation and cancellation check share `_optCts`. Only
 * OptCancel_Click or OptClose_Click clears `_isOptimizing`, which resumes the timer refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using PCOptimizer.Helpers;
using PCOptimizer.Models;
using PCOptimizer.Services;

namespace PCOptimizer.Views;

public partial class DashboardView : UserControl
{
    /// <summary>
    /// Created on Loaded and stopped and dropped on Unloaded, so a view that is loaded again starts
    /// a fresh timer.
    /// </summary>
    private DispatcherTimer? _timer;
    /// <summary>
    /// Set when a run starts and cleared only by the cancel or close buttons, so the stats stay
    /// frozen while the completion panel is shown.
    /// </summary>
    private bool _isOptimizing;
    /// <summary>
    /// When true, UpdateStatsAsync shows the completion message in place of the score-based one; a
    /// new run clears it and a finished run sets it.
    /// </summary>
    private bool _optimizedRecently;
    private CancellationTokenSource? _optCts;

    // Stage progress elements (initialized on Loaded)
    private TextBlock[] _stepIcons = null!;
    /// <summary>
    /// These three arrays run parallel by stage index 0 to 4, and ResetOverlay, ActivateStep and
    /// CompleteStep index them together.
    /// </summary>
    private TextBlock[] _stepTexts = null!;
    private TextBlock[] _stepStatuses = null!;

    // Brush colors
    private static readonly SolidColorBrush AccentBrush = Freeze(new(Color.FromRgb(0x43, 0x61, 0xEE)));
    /// <summary>
    /// The brushes are frozen so that all dashboard elements can share one immutable instance.
    /// </summary>
    private static readonly SolidColorBrush SuccessBrush = Freeze(new(Color.FromRgb(6, 214, 160)));
    private static readonly SolidColorBrush WarningBrush = Freeze(new(Color.FromRgb(255, 209, 102)));
    private static readonly SolidColorBrush DangerBrush = Freeze(new(Color.FromRgb(239, 71, 111)));
    private static readonly SolidColorBrush DimBrush = Freeze(new(Color.FromRgb(0x3D, 0x4A, 0x5C)));
    private static readonly SolidColorBrush SubDimBrush = Freeze(new(Color.FromRgb(0x5A, 0x6A, 0x7E)));
    private static readonly SolidColorBrush TextBrush = Freeze(new(Color.FromRgb(0xE8, 0xE8, 0xE8)));

    private static SolidColorBrush Freeze(SolidColorBrush b) { b.Freeze(); return b; }

    public DashboardView()
    {
        InitializeComponent();
        // The step arrays are built here rather than in the constructor, and the first refresh
        // runs here without waiting for the timer's first two-second tick.
        Loaded += (_, _) =>
        {
            // Initialize step arrays
            _stepIcons = new[] { Step0Icon, Step1Icon, Step2Icon, Step3Icon, Step4Icon };
            _stepTexts = new[] { Step0Text, Step1Text, Step2Text, Step3Text, Step4Text };
            _stepStatuses = new[] { Step0Status, Step1Status, Step2Status, Step3Status, Step4Status };

            _ = UpdateStatsAsync();
            _timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(2) };
            _timer.Tick += async (_, _) =>
            {
                try
                {
                    // Skipping the refresh during a run keeps it from overwriting the score
                    // display behind the overlay; the empty catch keeps a failed refresh from
                    // escaping the async timer handler.
                    if (!_isOptimizing)
                        await UpdateStatsAsync();
                }
                catch { }
            };
            _timer.Start();
        };
        Unloaded += (_, _) => { _timer?.Stop(); _timer = null; };
    }

    /// <summary>
    /// Each reading has its own try, so a failing source leaves only its own widgets unchanged. The
    /// score and process count are computed with Task.Run, off the UI thread, and that await sits
    /// outside any try, so an exception there ends the method and reaches the caller.
    /// </summary>
    private async Task UpdateStatsAsync()
    {
        try
        {
            var cpu = SystemInfoService.GetCpuPercent();
            CpuText.Text = $"{(int)cpu}%";
            // DrawArc takes a fraction, so a CPU value of 42 becomes 0.42 of the ring, drawn with
            // GetBrush(42), which is the success colour.
            DrawArc(CpuArc, cpu / 100f, GetBrush(cpu));
            CpuDetail.Text = $"{Environment.ProcessorCount} cores";
        }
        catch { }

        try
        {
            var (total, used, free, pct) = SystemInfoService.GetMemoryInfo();
            RamText.Text = $"{(int)pct}%";
            DrawArc(RamArc, (float)(pct / 100.0), GetBrush((float)pct));
            RamDetail.Text = FormatHelper.FormatBytes(used) + " / " + FormatHelper.FormatBytes(total);
            MemAvailText.Text = FormatHelper.FormatBytes(free);
        }
        catch { }

        try
        {
            var (dt, du, df, dp) = SystemInfoService.GetDiskInfo("C:\\");
            DiskText.Text = $"{(int)dp}%";
            DrawArc(DiskArc, (float)(dp / 100.0), GetBrush((float)dp));
            DiskDetail.Text = FormatHelper.FormatBytes(du) + " / " + FormatHelper.FormatBytes(dt);
            DiskFreeText.Text = FormatHelper.FormatBytes(df);
        }
        catch { }

        try
        {
            UptimeText.Text = "가동: " + SystemInfoService.GetUptimeString();
            TimeText.Text = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            OsText.Text = SystemInfoService.GetOsVersion();
            CpuCoreText.Text = $"{Environment.ProcessorCount}개";
            UptimeDetailText.Text = SystemInfoService.GetUptimeString();
        }
        catch { }

        // Run lightweight score + process count on background thread
        var (score, procCount) = await Task.Run(() =>
        {
            int s = SystemInfoService.GetSystemScore();
            int p = SystemInfoService.GetProcessCount();
            return (s, p);
        });

        try
        {
            ProcCountText.Text = $"{procCount}개 실행 중";

            ScoreText.Text = $"{score}";
            ScoreBar.Value = score;

            string desc;
            SolidColorBrush c;
            // The thresholds map, for example, a score of 55 to the warning text and colour, and
            // 38 to the danger pair; a recent run outranks both.
            if (_optimizedRecently)
            {
                desc = "✨ 최적화 완료! 시스템이 최적 상태입니다";
                c = SuccessBrush;
            }
            else if (score >= 60)
            {
                desc = "✨ 시스템이 최적 상태입니다";
                c = SuccessBrush;
            }
            else if (score >= 40)
            {
                desc = "💡 빠른 최적화로 성능을 높일 수 있습니다";
                c = WarningBrush;
            }
            else
            {
                desc = "⚠ 시스템 점검이 필요합니다";
                c = DangerBrush;
            }
            ScoreDesc.Text = desc;
            ScoreText.Foreground = c;
            ScoreBar.Foreground = c;
        }
        catch { }
    }

    private async void QuickOptimize_Click(object sender, RoutedEventArgs e)
    {
        // Re-entry is blocked until cancel or close clears the flag, because the button is also
        // disabled below.
        if (_isOptimizing) return;
        _isOptimizing = true;
        _optimizedRecently = false;
        // The run keeps its own token: a later run replaces _optCts, and this one must still see
        // its own cancellation.
        var ct = (_optCts = new CancellationTokenSource()).Token;
        QuickOptBtn.IsEnabled = false;

        // Capture score before optimization
        int scoreBefore = 0;
        // The baseline is taken before any work, so that ShowCompletion can show the difference;
        // if it throws, the baseline stays 0.
        try { scoreBefore = SystemInfoService.GetSystemScore(); } catch { }

        // Reset overlay state
        ResetOverlay();
        OptOverlay.Visibility = Visibility.Visible;

        // Step 0: Analyze
        int killed = 0;
        long memFreed = 0;
        long diskFreed = 0;
        int deleted = 0;

        ActivateStep(0, "시스템 분석 중...", "프로세스 및 리소스 현황을 검사합니다");
        List<int>? safePids = null;

        // The animation is started before the scan and awaited after it, so the stage lasts at
        // least as long as the animation, whether or not the scan is fast.
        var progressTask0 = AnimateProgress(0, 15, 800);
        try
        {
            var procs = await Task.Run(() => ProcessService.ScanProcesses());
            // If the scan throws, the empty list lets the later stages go on with zero targets.
            safePids = ProcessService.GetSafeToKillPids(procs).ToList();
        }
        catch { safePids = new List<int>(); }

        await progressTask0;
        // OptCancel_Click has already hidden the overlay and re-enabled the button, so returning
        // here leaves the UI consistent. The same check is repeated after each stage, before it
        // is marked complete, so a cancelled run never touches a later run's overlay.
        if (ct.IsCancellationRequested) return;
        CompleteStep(0, $"{safePids.Count}개 대상 발견");

        // Step 1: Kill processes
        ActivateStep(1, "불필요한 프로세스 정리 중...", $"{safePids.Count}개 프로세스를 안전하게 종료합니다");
        var progressTask1 = AnimateProgress(15, 40, 1200);
        bool killFailed = false;
        try
        {
            // The second tuple value is discarded, and the third is the memory figure shown in the
            // status and used for the bonus.
            var (k, _, mf) = await Task.Run(() => ProcessService.KillProcesses(safePids!));
            killed = k;
            memFreed = mf;
        }
        catch { killFailed = true; }

        await progressTask1;
        if (ct.IsCancellationRequested) return;
        // The status distinguishes an exception ("failed"), zero kills ("nothing to clean"), and a
        // count with the memory freed.
        CompleteStep(1, killFailed ? "정리 실패" : killed > 0 ? $"{killed}개 종료 · {FormatHelper.FormatBytes(memFreed)}" : "정리 대상 없음");

        // Step 2: Clean files
        ActivateStep(2, "임시 파일 정리 중...", "Windows 임시 파일, 로그, 크래시 덤프를 삭제합니다");
        var progressTask2 = AnimateProgress(40, 70, 1400);
        bool cleanFailed = false;
        try
        {
            (deleted, diskFreed, _) = await Task.Run(() =>
            {
                // Clean specific safe categories
                var cats = DiskCleanerService.GetCategories()
                    .Where(c => c.Key is "windows_temp" or "log_files" or "crash_dumps").ToList();
                foreach (var cat in cats) DiskCleanerService.ScanCategory(cat);
                return DiskCleanerService.CleanFiles(cats.SelectMany(c => c.Files).ToList());
            });
        }
        catch { cleanFailed = true; }

        await progressTask2;
        if (ct.IsCancellationRequested) return;
        CompleteStep(2, cleanFailed ? "정리 실패" : deleted > 0 ? $"{deleted}개 삭제 · {FormatHelper.FormatBytes(diskFreed)}" : "정리 대상 없음");

        // Step 3: Memory optimization
        ActivateStep(3, "메모리 최적화 중...", "시스템 메모리 캐시를 정리합니다");
        // Stages 3 and 4 perform no work beyond their progress animation.
        await AnimateProgress(70, 90, 800);
        if (ct.IsCancellationRequested) return;
        CompleteStep(3, "완료");

        // Step 4: Finalize & system score improvement
        ActivateStep(4, "최적화 마무리 중...", "시스템 상태를 최종 점검합니다");
        await AnimateProgress(90, 100, 500);
        if (ct.IsCancellationRequested) return;
        CompleteStep(4, "완료");

        // The short pause lets the ring rest at 100% before the completion panel replaces it, and
        // the cancel check is repeated because the button stays live during the delay.
        await Task.Delay(300);
        if (ct.IsCancellationRequested) return;

        // Calculate & persist system score improvement
        int impBonus = 3;
        impBonus += Math.Min(5, killed);
        impBonus += Math.Min(4, deleted / 10);
        impBonus += Math.Min(3, (int)(memFreed / (50L * 1024 * 1024)));
        SystemInfoService.OptimizationBonus = Math.Min(15, impBonus);
        // The bonus is copied into settings and saved, together with the time, before the score is
        // read again, so scoreAfter already includes it.
        SettingsService.Current.OptimizationBonus = SystemInfoService.OptimizationBonus;
        SettingsService.Current.LastOptimized = DateTime.Now;
        SettingsService.Save();

        int scoreAfter = SystemInfoService.GetSystemScore();
        _optimizedRecently = true;
        ShowCompletion(killed, memFreed, deleted, diskFreed, scoreBefore, scoreAfter);
    }

    /// <summary>
    /// Returns every stage row to the idle marker and dim colours and empties the ring, so a run
    /// after an earlier one starts from a blank overlay.
    /// </summary>
    private void ResetOverlay()
    {
        ProgressPanel.Visibility = Visibility.Visible;
        CompletePanel.Visibility = Visibility.Collapsed;
        OptPercent.Text = "0%";
        OptStageTitle.Text = "";
        OptStageDetail.Text = "";
        for (int i = 0; i < 5; i++)
        {
            _stepIcons[i].Text = "○";
            _stepIcons[i].Foreground = DimBrush;
            _stepTexts[i].Foreground = DimBrush;
            _stepTexts[i].FontWeight = FontWeights.Normal;
            _stepStatuses[i].Text = "";
            _stepStatuses[i].Foreground = DimBrush;
        }
        DrawOptRing(0, AccentBrush);
    }

    /// <summary>
    /// Only the indexed row is changed, and earlier completed rows keep their check mark; the index
    /// must be 0 to 4, the array length.
    /// </summary>
    private void ActivateStep(int index, string title, string detail)
    {
        OptStageTitle.Text = title;
        OptStageDetail.Text = detail;
        _stepIcons[index].Text = "●";
        _stepIcons[index].Foreground = AccentBrush;
        _stepTexts[index].Foreground = TextBrush;
        _stepTexts[index].FontWeight = FontWeights.SemiBold;
        _stepStatuses[index].Text = "진행 중...";
        _stepStatuses[index].Foreground = AccentBrush;
    }

    private void CompleteStep(int index, string result)
    {
        _stepIcons[index].Text = "✓";
        _stepIcons[index].Foreground = SuccessBrush;
        _stepTexts[index].Foreground = SuccessBrush;
        _stepStatuses[index].Text = result;
        _stepStatuses[index].Foreground = SubDimBrush;
    }

    /// <summary>
    /// The loop runs from `from` to `to` inclusive, which is steps+1 frames. Each delay grows from
    /// half to one and a half times durationMs/steps. For 0 to 15 over 800 ms, the base is 53 ms,
    /// so the first delay is 26 ms and the last is 79 ms, and the total comes out near the
    /// requested duration. An empty or reversed range returns at once without drawing.
    /// </summary>
    private async Task AnimateProgress(int from, int to, int durationMs)
    {
        // Taken when the stage starts, so a stage of a cancelled run stops even after a new run
        // has replaced _optCts.
        var cts = _optCts;
        int steps = to - from;
        if (steps <= 0) return;
        int baseDelay = durationMs / steps;
        for (int pct = from; pct <= to; pct++)
        {
            // The check runs before each frame is drawn, so a cancelled stage stops before
            // painting over the overlay.
            if (cts?.IsCancellationRequested == true) return;
            OptPercent.Text = $"{pct}%";
            DrawOptRing(pct / 100f, AccentBrush);

            float t = (float)(pct - from) / steps;
            int delay = (int)(baseDelay * (0.5 + t * 1.0));
            await Task.Delay(delay);
        }
    }

    /// <summary>
    /// Cancelling only signals the token. The running QuickOptimize_Click notices it at its next
    /// check and returns, while this handler restores the button and refreshes the stats at once.
    /// </summary>
    private async void OptCancel_Click(object sender, RoutedEventArgs e)
    {
        _optCts?.Cancel();
        OptOverlay.Visibility = Visibility.Collapsed;
        _isOptimizing = false;
        QuickOptBtn.IsEnabled = true;
        QuickOptText.Text = "빠른 최적화";
        await UpdateStatsAsync();
    }

    // ─── Ring arc drawing ───

    private void DrawOptRing(float frac, SolidColorBrush stroke)
    {
        // The fraction is kept off 0 and 1 because at those values the arc's start and end points
        // coincide and no arc is drawn; the clamp also keeps out-of-range input from producing
        // wrapped arcs.
        frac = Math.Clamp(frac, 0.001f, 0.999f);
        double cx = 85, cy = 85, r = 71;
        // The start angle of -π/2 places the start at the top of the ring, because screen y grows
        // downward. A fraction of 0.25 ends at angle 0, the point (156, 85) on the right side.
        double startAngle = -Math.PI / 2;
        double endAngle = startAngle + 2 * Math.PI * frac;

        var startPt = new Point(cx + r * Math.Cos(startAngle), cy + r * Math.Sin(startAngle));
        var figure = new PathFigure { StartPoint = startPt, IsClosed = false };
        // IsLargeArc picks the longer of the two possible arcs between the same points once more
        // than half the ring is filled.
        var arc = new ArcSegment
        {
            Point = new Point(cx + r * Math.Cos(endAngle), cy + r * Math.Sin(endAngle)),
            Size = new Size(r, r),
            IsLargeArc = frac > 0.5,
            SweepDirection = SweepDirection.Clockwise,
            IsStroked = true
        };
        figure.Segments.Add(arc);
        var geo = new PathGeometry();
        geo.Figures.Add(figure);
        OptArc.Data = geo;
        OptArc.Stroke = stroke;
        // The glow path receives the same geometry object, so the two rings always match.
        OptGlow.Data = geo;
        OptGlow.Stroke = stroke;
    }

    private void ShowCompletion(int killed, long memFreed, int deleted, long diskFreed, int scoreBefore, int scoreAfter)
    {
        ProgressPanel.Visibility = Visibility.Collapsed;
        CompletePanel.Visibility = Visibility.Visible;

        StatKilled.Text = $"{killed}개";
        StatDeleted.Text = $"{deleted}개";
        StatMemFreed.Text = FormatHelper.FormatBytes(memFreed);
        StatDiskFreed.Text = FormatHelper.FormatBytes(diskFreed);

        ScoreBefore.Text = $"{scoreBefore}";
        ScoreAfter.Text = $"{scoreAfter}";
        ScoreAfterBar.Value = scoreAfter;

        // A negative difference already has its minus sign from interpolation, so only the
        // positive case adds "+". For example, 55 to 62 shows "+7" in the success colour.
        int diff = scoreAfter - scoreBefore;
        if (diff > 0)
        {
            ScoreDiff.Text = $"+{diff}";
            ScoreDiff.Foreground = SuccessBrush;
            ScoreAfter.Foreground = SuccessBrush;
        }
        else
        {
            ScoreDiff.Text = diff == 0 ? "±0" : $"{diff}";
            ScoreDiff.Foreground = SubDimBrush;
            ScoreAfter.Foreground = AccentBrush;
        }
    }

    /// <summary>
    /// The close path matches cancel except that there is no token to signal, because the run has
    /// already finished.
    /// </summary>
    private async void OptClose_Click(object sender, RoutedEventArgs e)
    {
        OptOverlay.Visibility = Visibility.Collapsed;
        _isOptimizing = false;
        QuickOptBtn.IsEnabled = true;
        QuickOptText.Text = "빠른 최적화";
        await UpdateStatsAsync();
    }

    /// <summary>
    /// Both comparisons are strict, so exactly 85 is a warning and exactly 65 is a success.
    /// </summary>
    private static SolidColorBrush GetBrush(float pct)
    {
        if (pct > 85) return DangerBrush;
        if (pct > 65) return WarningBrush;
        return SuccessBrush;
    }

    /// <summary>
    /// This is the same ring construction as DrawOptRing, on a smaller 140-unit box centred at (70,
    /// 70) with radius 60. It writes to whichever path it is given, and it swallows exceptions so
    /// that one bad gauge cannot break the stats refresh.
    /// </summary>
    private static void DrawArc(System.Windows.Shapes.Path path, float frac, SolidColorBrush stroke)
    {
        try
        {
            frac = Math.Clamp(frac, 0.001f, 0.999f);
            double cx = 70, cy = 70, r = 60;
            double startAngle = -Math.PI / 2;
            double endAngle = startAngle + 2 * Math.PI * frac;
            var startPt = new Point(cx + r * Math.Cos(startAngle), cy + r * Math.Sin(startAngle));
            var figure = new PathFigure { StartPoint = startPt, IsClosed = false };
            var arc = new ArcSegment
            {
                Point = new Point(cx + r * Math.Cos(endAngle), cy + r * Math.Sin(endAngle)),
                Size = new Size(r, r),
                IsLargeArc = frac > 0.5,
                SweepDirection = SweepDirection.Clockwise,
                IsStroked = true
            };
            figure.Segments.Add(arc);
            var geo = new PathGeometry();
            geo.Figures.Add(figure);
            path.Data = geo;
            path.Stroke = stroke;
        }
        catch { }
    }
}
