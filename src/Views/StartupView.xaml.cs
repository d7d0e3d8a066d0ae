/*
 * Lists startup entries from StartupService and lets the user switch each one on or off.
 * StartupDisplay copies an entry's fields and derives the brushes, toggle alignment and shortened
 * command that a row shows, keeping the source entry in Original. A toggle click runs
 * ToggleStartup off the UI thread and shows the outcome in a banner. It then calls Scan_Click
 * again so the list reflects the new state.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using PCOptimizer.Services;
using PCOptimizer.Models;

namespace PCOptimizer.Views;

public class StartupDisplay
{
    public string Name { get; set; } = "";
    public string Command { get; set; } = "";
    public string Source { get; set; } = "";
    public string Impact { get; set; } = "";
    public bool Enabled { get; set; }
    public StartupItem? Original { get; set; }

    /// <summary>
    /// Commands longer than 70 characters keep their first 67 plus three dots, so a 100-character
    /// command shows as exactly 70 characters.
    /// </summary>
    public string CommandShort => Command.Length > 70 ? Command[..67] + "..." : Command;
    public Brush NameColor => Enabled ? new SolidColorBrush(Color.FromRgb(232, 232, 232)) : new SolidColorBrush(Color.FromRgb(107, 114, 128));
    /// <summary>
    /// Any Impact other than the two matched labels, including an empty one, gets the third colour.
    /// </summary>
    public Brush ImpactColor => Impact switch
    {
        "높음" => new SolidColorBrush(Color.FromRgb(239, 71, 111)),
        "보통" => new SolidColorBrush(Color.FromRgb(255, 209, 102)),
        _ => new SolidColorBrush(Color.FromRgb(6, 214, 160))
    };
    /// <summary>
    /// The same three colours as ImpactColor at alpha 48, giving a translucent badge behind the
    /// label.
    /// </summary>
    public Brush ImpactBadgeBg => Impact switch
    {
        "높음" => new SolidColorBrush(Color.FromArgb(48, 239, 71, 111)),
        "보통" => new SolidColorBrush(Color.FromArgb(48, 255, 209, 102)),
        _ => new SolidColorBrush(Color.FromArgb(48, 6, 214, 160))
    };
    public string ImpactLabel => $"영향: {Impact}";
    public Brush ToggleBg => Enabled ? new SolidColorBrush(Color.FromRgb(67, 97, 238)) : new SolidColorBrush(Color.FromRgb(45, 55, 72));
    /// <summary>
    /// The toggle knob sits right when enabled and left when disabled, matching ToggleBg.
    /// </summary>
    public HorizontalAlignment ToggleAlign => Enabled ? HorizontalAlignment.Right : HorizontalAlignment.Left;
    public Brush SourceBadgeBg => new SolidColorBrush(Color.FromArgb(32, 136, 146, 160));
}

public partial class StartupView : UserControl
{
    /// <summary>
    /// Makes clicks arriving while a ToggleStartup call is in flight return without doing anything.
    /// </summary>
    private bool _toggling;

    public StartupView()
    {
        InitializeComponent();
    }

    private async void Scan_Click(object sender, RoutedEventArgs e)
    {
        ScanBtn.Content = "  ⟳  스캔 중...";
        ScanBtn.IsEnabled = false;
        // Only a scan from the scan button hides the banner, so the rescan after a toggle keeps
        // its result shown.
        if (sender == ScanBtn) ResultBanner.Visibility = Visibility.Collapsed;

        try
        {
            // Listing runs on a worker thread; only the binding and text updates below touch the
            // UI.
            var items = await Task.Run(() => StartupService.ListStartupItems());
            var display = items.Select(i => new StartupDisplay
            {
                Name = i.Name, Command = i.Command, Source = i.Source,
                Impact = i.Impact, Enabled = i.Enabled, Original = i
            }).ToList();

            // Clearing ItemsSource first makes the list drop its old rows before the new ones are
            // bound.
            StartupList.ItemsSource = null;
            StartupList.ItemsSource = display;

            int enabled = items.Count(i => i.Enabled);
            // For 10 entries with 7 enabled the status reads total 10, active 7, inactive 3.
            StatusText.Text = $"총 {items.Count}개  ·  활성: {enabled}개  ·  비활성: {items.Count - enabled}개";
        }
        catch (Exception ex)
        {
            StatusText.Text = $"스캔 실패: {ex.Message}";
        }

        // The button is restored after both success and failure because scan exceptions are caught
        // above.
        ScanBtn.Content = "  ▶  시작프로그램 스캔";
        ScanBtn.IsEnabled = true;
    }

    private async void ToggleSwitch_Click(object sender, MouseButtonEventArgs e)
    {
        if (_toggling) return;
        // The clicked element's Tag must hold the row's StartupDisplay, so any other sender is
        // ignored.
        if (sender is not FrameworkElement fe || fe.Tag is not StartupDisplay item) return;

        _toggling = true;
        // The target state is the opposite of what the row currently shows.
        bool enable = !item.Enabled;

        try
        {
            var (success, message) = await Task.Run(
                () => StartupService.ToggleStartup(item.Original!, enable));

            ResultText.Text = success ? $"{item.Name}: {message}" : $"실패: {message}";
            ResultText.Foreground = success
                ? new SolidColorBrush(Color.FromRgb(6, 214, 160))
                : new SolidColorBrush(Color.FromRgb(239, 71, 111));
            ResultBanner.Visibility = Visibility.Visible;

            if (success)
            {
                // The short pause happens only on success; a failure rescans at once.
                await Task.Delay(200);
            }

            // 토글 후 업데이트된 상태로 즉시 재조회
            Scan_Click(sender, new RoutedEventArgs());
        }
        catch (Exception ex)
        {
            // The foreground is not reset here, so the error text keeps whichever colour the
            // banner last had.
            ResultText.Text = $"오류: {ex.Message}";
            ResultBanner.Visibility = Visibility.Visible;
        }
        finally
        {
            _toggling = false;
        }
    }
}
