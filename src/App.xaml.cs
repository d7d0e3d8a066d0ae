/*
 * Loads saved settings at startup, copies the stored optimization bonus into SystemInfoService,
 * and can open the main window minimized or start timed auto-optimization. On exit it stops the
 * timer and writes the bonus back before saving.
 */
using System.Windows;
using PCOptimizer.Services;

namespace PCOptimizer;

public partial class App : Application
{
    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);
        // Load must run first, because every later step reads SettingsService.Current.
        SettingsService.Load();

        // 최적화 보너스 복원
        SystemInfoService.OptimizationBonus = SettingsService.Current.OptimizationBonus;

        // --minimized 시작 (최소화 상태)
        if (e.Args.Contains("--minimized"))
        {
            // Clearing StartupUri stops WPF from opening a second window from XAML after this one
            // is created by hand.
            StartupUri = null;
            var win = new MainWindow();
            win.WindowState = WindowState.Minimized;
            win.ShowInTaskbar = true;
            win.Show();
        }

        // 자동 최적화 시작
        if (SettingsService.Current.AutoOptimize)
            AutoOptimizeService.Start(SettingsService.Current.AutoOptimizeIntervalMinutes);
    }

    protected override void OnExit(ExitEventArgs e)
    {
        AutoOptimizeService.Stop();

        // 최적화 보너스 저장
        SettingsService.Current.OptimizationBonus = SystemInfoService.OptimizationBonus;
        SettingsService.Save();

        base.OnExit(e);
    }
}
