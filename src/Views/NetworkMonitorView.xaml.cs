/*
 * Shows live network status in a WPF control. On Loaded it refreshes once, starts a two-second
 * DispatcherTimer that keeps refreshing, and then fetches the public IP. Unloaded stops the timer
 * and clears it. UpdateAsync runs the NetworkMonitorService queries off the UI thread and writes
 * the results into the named controls. The ping button runs a multi-host ping in the background
 * and builds one row per result.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using PCOptimizer.Models;
using PCOptimizer.Services;

namespace PCOptimizer.Views;

public partial class NetworkMonitorView : UserControl
{
    /// <summary>
    /// Null until the first refresh after Loaded finishes, and set back to null by Unloaded, so
    /// each Loaded makes its own timer.
    /// </summary>
    private System.Windows.Threading.DispatcherTimer? _timer;

    public NetworkMonitorView()
    {
        InitializeComponent();
        Loaded += async (_, _) =>
        {
            await UpdateAsync();
            // Unloaded may have run during the first refresh; the next Loaded starts the timer then.
            if (!IsLoaded) return;
            _timer = new System.Windows.Threading.DispatcherTimer { Interval = TimeSpan.FromSeconds(2) };
            // A failed refresh on a tick is dropped, so the timer keeps running and the display
            // keeps its last values.
            _timer.Tick += async (_, _) => { try { await UpdateAsync(); } catch { } };
            _timer.Start();

            // 공인 IP는 실패할 수 있으니 별도 처리
            var ip = await Task.Run(() => NetworkMonitorService.GetPublicIp());
            // The timer is already running, so a slow public IP lookup never holds up the periodic
            // refresh.
            PublicIpText.Text = ip;
        };
        Unloaded += (_, _) => { _timer?.Stop(); _timer = null; };
    }

    private async Task UpdateAsync()
    {
        // The three service calls share one background task. The await resumes on the dispatcher,
        // so the control updates below run on the UI thread.
        var (speed, connCount, ports) = await Task.Run(() =>
        {
            var s = NetworkMonitorService.GetNetworkSpeed();
            var c = NetworkMonitorService.GetActiveConnectionCount();
            var p = NetworkMonitorService.GetListeningPorts();
            return (s, c, p);
        });

        UploadText.Text = FormatSpeed(speed.UploadSpeed);
        DownloadText.Text = FormatSpeed(speed.DownloadSpeed);
        ConnectionCountText.Text = $"{connCount}";
        StatusText.Text = speed.IsConnected ? "연결됨" : "연결 끊김";
        StatusText.Foreground = speed.IsConnected
            ? (Brush)FindResource("Success") : (Brush)FindResource("Danger");

        AdapterText.Text = speed.AdapterName;
        IpText.Text = speed.IpAddress;
        if (!string.IsNullOrEmpty(speed.MacAddress))
        {
            var mac = speed.MacAddress;
            // Splits the hex string into two-character pairs: "A1B2C3D4E5F6" becomes
            // "A1:B2:C3:D4:E5:F6". With an odd length the last character is dropped. With an empty
            // address, the previous text stays.
            MacText.Text = string.Join(":", Enumerable.Range(0, mac.Length / 2).Select(i => mac.Substring(i * 2, 2)));
        }

        // 포트
        if (!PortsPanel.Children.OfType<Border>().Select(b => ((TextBlock)b.Child).Text).SequenceEqual(ports.Select(p => p.ToString())))
        {
            // Badges are rebuilt only when the listening ports change, so an unchanged list keeps
            // its existing badges.
            PortsPanel.Children.Clear();
            foreach (var port in ports)
            {
                // The comparison above reads each badge's TextBlock text back, so a badge must
                // keep a TextBlock child whose text is the port string.
                var badge = new Border
                {
                    Background = new SolidColorBrush(Color.FromRgb(15, 22, 41)),
                    CornerRadius = new CornerRadius(6),
                    Padding = new Thickness(10, 4, 10, 4),
                    Margin = new Thickness(0, 0, 6, 6),
                    Child = new TextBlock
                    {
                        Text = port.ToString(),
                        FontFamily = new FontFamily("Segoe UI"),
                        FontSize = 12,
                        Foreground = new SolidColorBrush(Color.FromRgb(67, 97, 238))
                    }
                };
                PortsPanel.Children.Add(badge);
            }
        }
    }

    private async void PingBtn_Click(object sender, RoutedEventArgs e)
    {
        // The button stays disabled until all result rows are built, so two ping runs cannot
        // overlap in PingResults.
        PingBtn.IsEnabled = false;
        PingPanel.Visibility = Visibility.Visible;
        PingResults.Children.Clear();
        PingResults.Children.Add(new TextBlock
        {
            Text = "핑 테스트 진행 중...",
            FontFamily = new FontFamily("맑은 고딕"),
            FontSize = 12,
            Foreground = (Brush)FindResource("TextSecondary")
        });

        // Rows appear in the order the service returns its results.
        var results = await Task.Run(() => NetworkMonitorService.PingMultiple());

        PingResults.Children.Clear();

        foreach (var r in results)
        {
            var row = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 6) };

            var icon = new TextBlock
            {
                Text = r.Success ? "✓" : "✗",
                FontSize = 14,
                FontWeight = FontWeights.Bold,
                Foreground = r.Success ? (Brush)FindResource("Success") : (Brush)FindResource("Danger"),
                Width = 24,
                VerticalAlignment = VerticalAlignment.Center
            };

            var hostText = new TextBlock
            {
                Text = r.Host,
                FontFamily = new FontFamily("Segoe UI"),
                FontSize = 13,
                Foreground = (Brush)FindResource("TextPrimary"),
                Width = 140,
                VerticalAlignment = VerticalAlignment.Center
            };

            // A success shows the round-trip colored by speed: under 50 ms Success, 50–149 ms
            // Warning, 150 ms or more Danger. For example, 120 ms is shown in Warning. A failure
            // shows the status text in Danger.
            var statusText = new TextBlock
            {
                Text = r.Success ? $"{r.RoundtripMs}ms" : r.Status,
                FontFamily = new FontFamily("Segoe UI"),
                FontSize = 13,
                Foreground = r.Success
                    ? (r.RoundtripMs < 50 ? (Brush)FindResource("Success") :
                       r.RoundtripMs < 150 ? (Brush)FindResource("Warning") : (Brush)FindResource("Danger"))
                    : (Brush)FindResource("Danger"),
                VerticalAlignment = VerticalAlignment.Center
            };

            row.Children.Add(icon);
            row.Children.Add(hostText);
            row.Children.Add(statusText);
            PingResults.Children.Add(row);
        }

        PingBtn.IsEnabled = true;
    }

    /// <summary>
    /// Picks the largest unit that keeps the value below 1024. For example, 1536 gives "1.5 KB/s",
    /// 5242880 gives "5.0 MB/s", and values under 1024, including negatives, show as whole B/s.
    /// </summary>
    private static string FormatSpeed(long bytesPerSec) => bytesPerSec switch
    {
        < 1024 => $"{bytesPerSec} B/s",
        < 1024 * 1024 => $"{bytesPerSec / 1024.0:F1} KB/s",
        < 1024L * 1024 * 1024 => $"{bytesPerSec / (1024.0 * 1024):F1} MB/s",
        _ => $"{bytesPerSec / (1024.0 * 1024 * 1024):F2} GB/s"
    };
}
