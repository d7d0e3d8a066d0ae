/*
 * Builds a privacy-cleaning screen where a scan fills the content panel with one card per detected
 * browser, each holding a checkbox row per data category, plus one card per Windows data item.
 * Each checkbox is recorded together with the file paths it covers. Scan_Click must run first,
 * because it fills _browserData and _winData and enables the clean button. Clean_Click then reads
 * only those recorded checkboxes, gathers the paths of the checked ones, deletes them on a
 * background thread and sums the bytes actually removed. Each scan clears the panel and both
 * collections, so it replaces the previous selection instead of adding to it.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using PCOptimizer.Services;
using PCOptimizer.Helpers;

namespace PCOptimizer.Views;
public partial class PrivacyView : UserControl
{
    /// <summary>
    /// Maps each browser name to its categories, each paired with a checkbox and the files it
    /// covers; the checkbox is read at clean time, so its state then, not at scan time, decides
    /// what is deleted.
    /// </summary>
    private readonly Dictionary<string, List<(string cat, CheckBox cb, List<string> paths)>> _browserData = new();
    /// <summary>
    /// Holds the same triples for the Windows items as a flat list, since they are not grouped by
    /// browser.
    /// </summary>
    private readonly List<(string cat, CheckBox cb, List<string> paths)> _winData = new();

    public PrivacyView() { InitializeComponent(); }

    /// <summary>
    /// The scan button stays disabled for the whole run, so a second click cannot start another
    /// scan while this one is still awaiting background work and appending to the panel.
    /// </summary>
    private async void Scan_Click(object sender, RoutedEventArgs e)
    {
        ScanBtn.Content = "  ⟳  스캔 중...";
        ScanBtn.IsEnabled = false;
        ContentPanel.Children.Clear();
        _browserData.Clear();
        _winData.Clear();

        // Scan in background
        var browsers = await Task.Run(() => PrivacyCleanerService.GetInstalledBrowsers());
        // Browser detection and the Windows scan run one after the other on the thread pool; each
        // await resumes on the UI thread, where the controls are then built.
        var winItems = await Task.Run(() => PrivacyCleanerService.ScanWindowsPrivacy());

        // Browser section
        if (browsers.Count > 0)
        {
            AddSectionHeader("🌐 브라우저 데이터");

            foreach (var (name, path) in browsers)
            {
                // Each browser is scanned separately, so cards appear one at a time as each scan
                // finishes.
                var data = await Task.Run(() => PrivacyCleanerService.ScanBrowserData(name, path));
                var items = new List<(string, CheckBox, List<string>)>();

                var card = new Border { Background = (Brush)FindResource("BgCard"), CornerRadius = new CornerRadius(12), Padding = new Thickness(16, 12, 16, 12), Margin = new Thickness(0, 0, 0, 4) };
                var sp = new StackPanel();
                var icon = name switch { "Chrome" => "🔵", "Edge" => "🟢", "Whale" => "🐋", "Firefox" => "🦊", _ => "🌐" };
                sp.Children.Add(new TextBlock { Text = $" {icon} {name}", FontFamily = new System.Windows.Media.FontFamily("맑은 고딕"), FontSize = 14, FontWeight = FontWeights.Bold, Foreground = (Brush)FindResource("TextPrimary"), Margin = new Thickness(0, 0, 0, 8) });

                foreach (var (cat, dataItem) in data)
                {
                    var row = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(16, 2, 0, 2) };
                    // Every category starts checked except the one named "자동완성", which the user
                    // has to tick explicitly.
                    var cb = new CheckBox { IsChecked = cat != "자동완성", VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 8, 0) };
                    row.Children.Add(cb);
                    row.Children.Add(new TextBlock { Text = cat, Width = 80, FontFamily = new System.Windows.Media.FontFamily("맑은 고딕"), FontSize = 12, Foreground = (Brush)FindResource("TextPrimary"), VerticalAlignment = VerticalAlignment.Center });
                    // Sizes above zero use the Warning brush so categories holding data stand out,
                    // while empty ones are dimmed.
                    row.Children.Add(new TextBlock { Text = FormatHelper.FormatBytes(dataItem.Size), FontFamily = new System.Windows.Media.FontFamily("맑은 고딕"), FontSize = 11, Foreground = dataItem.Size > 0 ? (Brush)FindResource("Warning") : (Brush)FindResource("TextDisabled"), VerticalAlignment = VerticalAlignment.Center });
                    sp.Children.Add(row);
                    items.Add((cat, cb, dataItem.Paths));
                }

                card.Child = sp;
                ContentPanel.Children.Add(card);
                // The dictionary is keyed by name, so a browser name seen again replaces the
                // earlier entry.
                _browserData[name] = items;
            }
        }

        // Windows section
        if (winItems.Count > 0)
        {
            AddSectionHeader("🪟 Windows 데이터");

            foreach (var (name, info) in winItems)
            {
                var card = new Border { Background = (Brush)FindResource("BgCard"), CornerRadius = new CornerRadius(10), Padding = new Thickness(16, 8, 16, 8), Margin = new Thickness(0, 0, 0, 2) };
                var dock = new DockPanel();

                var cb = new CheckBox { IsChecked = true, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 8, 0) };
                // The checkbox docks left and the size docks right before the name is added, so
                // the name, as the last child, fills the remaining middle space.
                DockPanel.SetDock(cb, Dock.Left);
                dock.Children.Add(cb);

                var size = new TextBlock { Text = $"{FormatHelper.FormatBytes(info.Bytes)} ({info.Count}개)", FontFamily = new System.Windows.Media.FontFamily("맑은 고딕"), FontSize = 11, Foreground = info.Bytes > 0 ? (Brush)FindResource("Warning") : (Brush)FindResource("TextDisabled"), VerticalAlignment = VerticalAlignment.Center };
                DockPanel.SetDock(size, Dock.Right);
                dock.Children.Add(size);

                dock.Children.Add(new TextBlock { Text = name, FontFamily = new System.Windows.Media.FontFamily("맑은 고딕"), FontSize = 13, Foreground = (Brush)FindResource("TextPrimary"), VerticalAlignment = VerticalAlignment.Center });

                card.Child = dock;
                ContentPanel.Children.Add(card);
                _winData.Add((name, cb, info.Paths));
            }
        }

        ScanBtn.Content = "  ▶  스캔";
        ScanBtn.IsEnabled = true;
        CleanBtn.IsEnabled = true;
        // Only the browser count is reported, even when Windows items were found.
        StatusText.Text = $"브라우저 {browsers.Count}개 감지됨";
    }

    private void AddSectionHeader(string text)
    {
        ContentPanel.Children.Add(new TextBlock { Text = text, FontFamily = new System.Windows.Media.FontFamily("맑은 고딕"), FontSize = 14, FontWeight = FontWeights.Bold, Foreground = (Brush)FindResource("TextPrimary"), Margin = new Thickness(0, 12, 0, 8) });
    }

    private async void Clean_Click(object sender, RoutedEventArgs e)
    {
        CleanBtn.IsEnabled = false;
        var allFilesToDelete = new List<string>();

        // Collect browser files
        foreach (var (_, items) in _browserData)
        {
            // The category names are not needed here, only each checkbox state and its paths.
            foreach (var (_, cb, paths) in items)
                if (cb.IsChecked == true)
                    allFilesToDelete.AddRange(paths);
        }

        // Windows files
        var winFilesToDelete = new List<string>();
        foreach (var (_, cb, paths) in _winData)
            if (cb.IsChecked == true)
                winFilesToDelete.AddRange(paths);

        // Browser and Windows paths are merged into one list and deleted in a single background
        // pass.
        allFilesToDelete.AddRange(winFilesToDelete);

        long totalCleaned = await Task.Run(() =>
        {
            long cleaned = 0;
            foreach (var file in allFilesToDelete)
            {
                // Length is read before Delete and added only after Delete returns, and any
                // exception is swallowed, so a missing, locked or denied file adds nothing; a path
                // listed twice counts once, because the second Length call fails on the already
                // deleted file.
                try
                {
                    var fi = new FileInfo(file);
                    long size = fi.Length;
                    fi.Delete();
                    cleaned += size;
                }
                catch { }
            }
            return cleaned;
        });

        // The total counts only files that were really removed, so it may differ from the sizes
        // the scan showed.
        ResultText.Text = $"개인정보 정리 완료 - 총 {FormatHelper.FormatBytes(totalCleaned)} 정리됨";
        ResultBanner.Visibility = Visibility.Visible;

        CleanBtn.IsEnabled = true;
    }
}
