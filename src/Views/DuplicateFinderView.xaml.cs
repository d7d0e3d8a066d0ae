/*
 * A code-behind view that scans a folder or fixed drive for duplicate files, draws each duplicate
 * group as a card, and deletes the copies the user ticks. A scan runs DuplicateFinderService.Scan
 * on a worker thread and stores the groups in _results. RenderResults then rebuilds the whole
 * result panel from _results. Checkbox events write the selection back onto each file entry, and
 * DeleteBtn_Click reads those flags, deletes through the service, prunes _results and renders
 * again, so _results is the only state shared between scan, display and delete.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using PCOptimizer.Helpers;
using PCOptimizer.Models;
using PCOptimizer.Services;

namespace PCOptimizer.Views;

public partial class DuplicateFinderView : UserControl
{
    /// <summary>
    /// Token source for the current scan. A new scan cancels the previous one so that an older,
    /// slower scan cannot overwrite newer results.
    /// </summary>
    private CancellationTokenSource? _cts;
    /// <summary>
    /// Groups from the last scan, trimmed after each delete. RenderResults and DeleteBtn_Click both
    /// read from it instead of from the controls.
    /// </summary>
    private List<DuplicateFileGroup> _results = new();

    public DuplicateFinderView()
    {
        InitializeComponent();
        // Runs on every Loaded event, and PopulateDrives clears the list first, so reloading the
        // view refreshes drives without adding duplicate entries.
        Loaded += (_, _) => PopulateDrives(DriveCombo);
    }

    /// <summary>Also fills LargeFileScannerView's drive list.</summary>
    internal static void PopulateDrives(ComboBox driveCombo)
    {
        driveCombo.Items.Clear();
        // Only drives that are ready and fixed are listed. Checking IsReady first keeps TotalSize
        // from being read on a drive that cannot report it.
        foreach (var d in DriveInfo.GetDrives().Where(d => d.IsReady && d.DriveType == DriveType.Fixed))
        {
            var item = new ComboBoxItem
            {
                Content = $"{d.Name} ({FormatHelper.FormatBytes(d.TotalSize)})",
                Tag = d.RootDirectory.FullName
            };
            driveCombo.Items.Add(item);
        }
        // Selecting the first drive gives the scan a default path when the user has typed none.
        if (driveCombo.Items.Count > 0) driveCombo.SelectedIndex = 0;
    }

    private async void ScanBtn_Click(object sender, RoutedEventArgs e)
    {
        string? path;
        string customPath = PathBox.Text.Trim();
        // A typed path takes priority over the drive picker. A path that does not exist stops the
        // scan with a warning instead of falling back to a drive.
        if (!string.IsNullOrEmpty(customPath))
        {
            if (!Directory.Exists(customPath))
            {
                MessageBox.Show("입력한 경로가 존재하지 않습니다.", "오류", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            path = customPath;
        }
        else if (DriveCombo.SelectedItem is ComboBoxItem driveItem)
        {
            path = driveItem.Tag.ToString()!;
        }
        else return;

        if (SizeCombo.SelectedItem is not ComboBoxItem sizeItem) return;
        // Each size option's Tag holds a threshold in kilobytes. For example, Tag "1024" becomes
        // 1024 × 1024 = 1,048,576 bytes.
        long minKB = long.Parse(sizeItem.Tag.ToString()!);
        long minBytes = minKB * 1024;

        _cts?.Cancel();
        _cts = new();
        var ct = _cts.Token;

        ScanBtn.IsEnabled = false;
        ScanBtn.Content = "⏳ 검색 중...";
        DeleteBtn.Visibility = Visibility.Collapsed;
        StatusBanner.Visibility = Visibility.Visible;
        StatusLabel.Text = "파일 수집 중...";
        ResultPanel.Children.Clear();

        // Scan runs on a thread-pool thread, so status text must go through Dispatcher.Invoke to
        // reach the UI thread.
        var progress = new Action<string>(status => Dispatcher.Invoke(() => StatusLabel.Text = status));
        _results = await Task.Run(() => DuplicateFinderService.Scan(path, minBytes, ct, progress), ct);

        // A cancelled scan returns without touching the label or buttons, which leaves the UI to
        // whichever scan replaced it.
        if (ct.IsCancellationRequested) return;

        // One copy in each group is kept, so the wasted space is size × (count − 1). For example,
        // three 10 MB copies waste 20 MB.
        long wasted = _results.Sum(g => g.FileSize * (g.Count - 1));
        StatusLabel.Text = $"완료: {_results.Count}개 중복 그룹 발견 · 낭비 용량: {FormatHelper.FormatBytes(wasted)}";

        RenderResults();
        ScanBtn.IsEnabled = true;
        ScanBtn.Content = "\U0001f50d 중복 검색";
        if (_results.Count > 0) DeleteBtn.Visibility = Visibility.Visible;
    }

    /// <summary>
    /// Rebuilds the panel from scratch. Every group becomes a header bar followed by one row per
    /// file, and only the last row gets rounded bottom corners so the group reads as one card.
    /// </summary>
    private void RenderResults()
    {
        ResultPanel.Children.Clear();

        foreach (var group in _results)
        {
            // Group header
            var header = new Border
            {
                Background = new System.Windows.Media.SolidColorBrush(
                    System.Windows.Media.Color.FromRgb(0x1A, 0x22, 0x35)),
                CornerRadius = new CornerRadius(10, 10, 0, 0),
                Padding = new Thickness(16, 10, 16, 10),
                Margin = new Thickness(0, 8, 0, 0)
            };
            var headerPanel = new DockPanel();

            var wastedBadge = new Border
            {
                Background = new System.Windows.Media.SolidColorBrush(
                    System.Windows.Media.Color.FromRgb(0xEF, 0x47, 0x6F)),
                CornerRadius = new CornerRadius(6),
                Padding = new Thickness(8, 2, 8, 2),
                VerticalAlignment = VerticalAlignment.Center
            };
            wastedBadge.Child = new TextBlock
            {
                Text = "낭비: " + group.WastedDisplay,
                FontFamily = new System.Windows.Media.FontFamily("Segoe UI"),
                FontSize = 10, FontWeight = FontWeights.Bold,
                Foreground = System.Windows.Media.Brushes.White
            };
            DockPanel.SetDock(wastedBadge, Dock.Right);
            headerPanel.Children.Add(wastedBadge);

            var headerText = new TextBlock
            {
                Text = $"📦 {group.Count}개 파일 · 각 {group.SizeDisplay} · 해시: {group.Hash}",
                FontFamily = new System.Windows.Media.FontFamily("맑은 고딕"),
                FontSize = 12, FontWeight = FontWeights.SemiBold,
                Foreground = (System.Windows.Media.Brush)FindResource("TextPrimary"),
                VerticalAlignment = VerticalAlignment.Center
            };
            headerPanel.Children.Add(headerText);

            header.Child = headerPanel;
            ResultPanel.Children.Add(header);

            // File entries
            foreach (var file in group.Files)
            {
                var row = new Border
                {
                    Background = (System.Windows.Media.Brush)FindResource("BgCard"),
                    Padding = new Thickness(16, 8, 16, 8),
                    Margin = new Thickness(0, 0, 0, 1)
                };
                
                // The last entry is found by comparing with Last(), so the rounded corners land on
                // the final row of the group.
                if (file == group.Files.Last())
                    row.CornerRadius = new CornerRadius(0, 0, 10, 10);

                var rowPanel = new DockPanel();

                // Original badge or checkbox
                if (file.IsOriginal)
                {
                    var origBadge = new Border
                    {
                        Background = new System.Windows.Media.SolidColorBrush(
                            System.Windows.Media.Color.FromRgb(0x06, 0xD6, 0xA0)),
                        CornerRadius = new CornerRadius(4),
                        Padding = new Thickness(6, 1, 6, 1),
                        VerticalAlignment = VerticalAlignment.Center
                    };
                    origBadge.Child = new TextBlock
                    {
                        Text = "원본",
                        FontFamily = new System.Windows.Media.FontFamily("맑은 고딕"),
                        FontSize = 9, FontWeight = FontWeights.Bold,
                        Foreground = new System.Windows.Media.SolidColorBrush(
                            System.Windows.Media.Color.FromRgb(0x1A, 0x1A, 0x2E))
                    };
                    DockPanel.SetDock(origBadge, Dock.Right);
                    rowPanel.Children.Add(origBadge);
                }
                else
                {
                    var chk = new CheckBox
                    {
                        IsChecked = file.IsSelected,
                        VerticalAlignment = VerticalAlignment.Center,
                        Tag = file
                    };
                    // The entry is taken from Tag rather than captured from the loop, and its
                    // IsSelected flag is kept in sync. DeleteBtn_Click reads the flag, not the
                    // checkbox.
                    chk.Checked += (s, _) =>
                    {
                        if (s is CheckBox c && c.Tag is DuplicateFileEntry f) f.IsSelected = true;
                    };
                    chk.Unchecked += (s, _) =>
                    {
                        if (s is CheckBox c && c.Tag is DuplicateFileEntry f) f.IsSelected = false;
                    };
                    DockPanel.SetDock(chk, Dock.Right);
                    rowPanel.Children.Add(chk);
                }

                // File info
                var infoStack = new StackPanel();
                infoStack.Children.Add(new TextBlock
                {
                    Text = file.FileName,
                    FontFamily = new System.Windows.Media.FontFamily("맑은 고딕"), FontSize = 12,
                    Foreground = (System.Windows.Media.Brush)FindResource("TextPrimary"),
                    TextTrimming = TextTrimming.CharacterEllipsis
                });
                infoStack.Children.Add(new TextBlock
                {
                    Text = $"{file.Directory}  ·  {file.LastModified:yyyy-MM-dd HH:mm}",
                    FontFamily = new System.Windows.Media.FontFamily("맑은 고딕"), FontSize = 10,
                    Foreground = (System.Windows.Media.Brush)FindResource("TextSecondary"),
                    TextTrimming = TextTrimming.CharacterEllipsis
                });
                rowPanel.Children.Add(infoStack);

                row.Child = rowPanel;
                ResultPanel.Children.Add(row);
            }
        }
    }

    private async void DeleteBtn_Click(object sender, RoutedEventArgs e)
    {
        // Originals are left out of the count even if their flag is set, matching the filter
        // applied when the lists are pruned afterward.
        int selectedCount = _results.Sum(g => g.Files.Count(f => f.IsSelected && !f.IsOriginal));
        if (selectedCount == 0)
        {
            StatusLabel.Text = "삭제할 파일을 선택하세요 (원본은 삭제되지 않습니다)";
            return;
        }

        var confirm = MessageBox.Show(
            $"선택된 중복 파일 {selectedCount}개를 삭제하시겠습니까?\n원본 파일은 보존됩니다.",
            "중복 파일 삭제", MessageBoxButton.YesNo, MessageBoxImage.Warning);
        if (confirm != MessageBoxResult.Yes) return;

        // Deletion runs off the UI thread. The service returns the number of files deleted and the
        // bytes freed.
        var (deleted, freed) = await Task.Run(() => DuplicateFinderService.DeleteSelected(_results));
        StatusLabel.Text = $"삭제 완료: {deleted}개 파일 · {FormatHelper.FormatBytes(freed)} 확보";

        foreach (var group in _results)
            group.Files.RemoveAll(f => f.IsSelected && !f.IsOriginal);
        // A group left with fewer than two files is no longer a duplicate set. For example, three
        // copies with two deleted leave one file, and that group is dropped.
        _results.RemoveAll(g => g.Files.Count < 2);

        RenderResults();
    }
}
