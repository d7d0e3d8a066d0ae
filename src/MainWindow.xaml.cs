/*
 * The main window shows a splash overlay while system readings are taken on background threads,
 * then shows the dashboard and fades the splash out. Sidebar radio buttons pass their Tag as a
 * page key to NavigateTo. NavigateTo builds each page on first use, keeps it in _pages, and sets
 * the status bar label.
 */
using System.Windows;
using System.Windows.Controls;
using PCOptimizer.Helpers;
using PCOptimizer.Services;
using PCOptimizer.Views;

namespace PCOptimizer;

public partial class MainWindow : Window
{
    private SplashOverlay? _splash;
    /// <summary>
    /// Pages are cached by key, so each view is built once and keeps its state between visits.
    /// </summary>
    private readonly Dictionary<string, UserControl> _pages = new();

    public MainWindow()
    {
        InitializeComponent();
        var appIcon = IconHelper.CreateAppIcon(32);
        var sidebarIcon = IconHelper.CreateAppIcon(48);
        Icon = appIcon;
        TitleBarIcon.Source = appIcon;
        SidebarIcon.Source = sidebarIcon;

        // ── 스플래시: 앱 시작 시 스피너 즉시 표시 ──
        Loaded += async (_, _) =>
        {
            // The splash is created in Loaded, not in the constructor, so it appears once the
            // window is on screen.
            _splash = new SplashOverlay();
            SplashArea.Content = _splash;

            // 1. CPU 카운터 웜업
            _splash.SetStatus("CPU 정보 수집 중...");
            // Each step runs on the thread pool so the UI thread stays free to draw the splash and
            // its status text. Return values are discarded; the calls are made only to warm the
            // readings. The CPU reading is taken twice, 300 ms apart.
            await Task.Run(() =>
            {
                SystemInfoService.GetCpuPercent();
                Thread.Sleep(300);
                SystemInfoService.GetCpuPercent();
            });

            // 2. 메모리 + 디스크 정보
            _splash.SetStatus("메모리 및 디스크 분석 중...");
            await Task.Run(() =>
            {
                SystemInfoService.GetMemoryInfo();
                SystemInfoService.GetDiskInfo("C:\\");
            });

            // 3. 프로세스 목록 (막대 그래프용)
            _splash.SetStatus("프로세스 목록 수집 중...");
            await Task.Run(() =>
            {
                SystemInfoService.GetProcessCount();
                SystemInfoService.GetSystemScore();
            });

            // 4. 대시보드 준비 후 스플래시 제거
            _splash.SetStatus("대시보드 준비 중...");
            // This short pause leaves the last status message on screen briefly before the
            // dashboard is built.
            await Task.Delay(200);

            // After each await, the code resumes on the UI thread, so creating the view and
            // setting Content here is allowed.
            NavigateTo("dashboard");

            // 스플래시 페이드아웃
            var fadeOut = new System.Windows.Media.Animation.DoubleAnimation(1, 0,
                TimeSpan.FromMilliseconds(300));
            // The splash is removed only when the fade finishes; clearing it earlier would cut the
            // animation off.
            fadeOut.Completed += (_, _) =>
            {
                SplashArea.Content = null;
                _splash = null;
            };
            SplashArea.BeginAnimation(OpacityProperty, fadeOut);
        };
    }

    private void Nav_Checked(object sender, RoutedEventArgs e)
    {
        // Only a string Tag is used as a key; a sender with any other Tag is ignored.
        if (sender is RadioButton rb && rb.Tag is string tag)
            NavigateTo(tag);
    }

    private void NavigateTo(string key)
    {
        // This returns early if the content host is not yet assigned, as happens when Checked
        // fires while InitializeComponent is still running.
        if (ContentArea == null) return;

        if (!_pages.ContainsKey(key))
        {
            // An unknown key also gets a DashboardView, cached under that key. For example, "foo"
            // gets its own instance, separate from the one stored under "dashboard".
            _pages[key] = key switch
            {
                "dashboard"  => new DashboardView(),
                "process"    => new ProcessView(),
                "service"    => new ServiceView(),
                "startup"    => new StartupView(),
                "disk"       => new DiskView(),
                "privacy"    => new PrivacyView(),
                "security"   => new SecurityView(),
                "tweaks"     => new TweaksView(),
                "network"    => new NetworkMonitorView(),
                "largefiles" => new LargeFileScannerView(),
                "duplicate"  => new DuplicateFinderView(),
                "restore"    => new RestorePointView(),
                "drivers"    => new DriverInfoView(),
                "report"     => new SystemReportView(),
                "settings"   => new SettingsView(),
                _            => new DashboardView()
            };
        }

        ContentArea.Content = _pages[key];

        var statusNames = new Dictionary<string, string>
        {
            ["dashboard"]  = "대시보드",
            ["process"]    = "프로세스 정리",
            ["service"]    = "서비스 최적화",
            ["startup"]    = "시작프로그램",
            ["disk"]       = "디스크 정리",
            ["privacy"]    = "개인정보 정리",
            ["security"]   = "보안 대시보드",
            ["tweaks"]     = "시스템 설정",
            ["network"]    = "네트워크 모니터",
            ["largefiles"] = "대용량 파일 스캐너",
            ["duplicate"]  = "중복 파일 탐지",
            ["restore"]    = "복원 지점 관리",
            ["drivers"]    = "드라이버 정보",
            ["report"]     = "시스템 리포트",
            ["settings"]   = "설정",
        };
        // A key with no display name shows the raw key as the status text.
        StatusText.Text = statusNames.GetValueOrDefault(key, key);
    }

    private void MinBtn_Click(object sender, RoutedEventArgs e)
        => WindowState = WindowState.Minimized;

    private void MaxBtn_Click(object sender, RoutedEventArgs e)
    {
        WindowState = WindowState == WindowState.Maximized
            ? WindowState.Normal
            : WindowState.Maximized;
        // The caption shows the restore glyph while maximized and the maximize glyph otherwise.
        MaxBtn.Content = WindowState == WindowState.Maximized ? "❐" : "☐";
    }

    private void CloseBtn_Click(object sender, RoutedEventArgs e)
        => Close();
}
