/*
 * Lets the user scan a typed folder or a chosen drive for files at or above a size threshold,
 * shows the hits with per-extension totals, and deletes the ticked ones after a confirmation. The
 * field _results is state shared by all three handlers. ScanBtn_Click fills it from
 * LargeFileScannerService.Scan. RenderResults draws it and wires each checkbox to the matching
 * entry's IsSelected. DeleteBtn_Click hands the whole list to DeleteFiles, prunes the entries
 * whose files are gone and redraws. The delete button only appears once a scan has returned at
 * least one file.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using PCOptimizer.Helpers;
using PCOptimizer.Models;
using PCOptimizer.Services;

namespace PCOptimizer.Views;

public partial class LargeFileScannerView : UserControl
{
    /// <summary>A new scan cancels the one still running, so old results never replace newer ones.</summary>
    private CancellationTokenSource? _cts;
    /// <summary>
    /// Holds the list from the latest completed scan; the rendered rows and the delete handler work
    /// on these same entry objects, so a checkbox change is seen by DeleteFiles without any
    /// copying.
    /// </summary>
    private List<LargeFileInfo> _results = new();

    public LargeFileScannerView()
    {
        InitializeComponent();
        // Drives are filled in on Loaded by DuplicateFinderView's shared helper, and ScanBtn_Click
        // uses the selected item's Tag as the scan root.
        Loaded += (_, _) => DuplicateFinderView.PopulateDrives(DriveCombo);
    }

    private async void ScanBtn_Click(object sender, RoutedEventArgs e)
    {
        // A typed folder takes priority over the drive list.
        string path = PathBox.Text.Trim();
        if (string.IsNullOrEmpty(path))
        {
            // With no typed path and no drive selected, the click does nothing.
            if (DriveCombo.SelectedItem is not ComboBoxItem driveItem) return;
            path = driveItem.Tag.ToString()!;
        }
        else if (!Directory.Exists(path))
        {
            MessageBox.Show("입력한 경로가 존재하지 않습니다.", "오류", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        // A missing size or count choice also ends the click silently; for example, a size Tag of
        // 100 becomes 100 × 1024 × 1024 = 104,857,600 bytes below.
        if (SizeCombo.SelectedItem is not ComboBoxItem sizeItem || CountCombo.SelectedItem is not ComboBoxItem countItem) return;
        // The size Tag is in megabytes.
        long minBytes = long.Parse(sizeItem.Tag.ToString()!) * 1024 * 1024;
        int maxResults = int.Parse(countItem.Tag.ToString()!);

        // The token is copied into ct so the check after the await tests this scan's own token,
        // not whatever _cts holds by then.
        _cts?.Cancel();
        _cts = new();
        var ct = _cts.Token;

        ScanBtn.IsEnabled = false;
        DeleteBtn.Visibility = Visibility.Collapsed;
        StatusBanner.Visibility = Visibility.Visible;
        StatusLabel.Text = "파일 검색 중...";
        ResultPanel.Children.Clear();
        ExtensionPanel.Children.Clear();

        // The scan calls this from its worker thread, so it marshals the label update onto the UI
        // thread; Invoke waits for the update, so the scan pauses each time it reports.
        var progress = new Action<int>(scanned => Dispatcher.Invoke(() => StatusLabel.Text = $"파일 검색 중... ({scanned:N0}개 검사)"));
        var results = await Task.Run(() => LargeFileScannerService.Scan(path, minBytes, maxResults, ct, progress), ct);
        // A superseded scan leaves the list, panels and buttons alone; the newer scan finishes the
        // UI.
        if (ct.IsCancellationRequested) return;

        _results = results;
        // The total covers only the returned files, at most maxResults of them, not every file
        // above the threshold.
        StatusLabel.Text = $"완료: {_results.Count}개 파일 · 합계 {FormatHelper.FormatBytes(_results.Sum(f => f.Size))}";
        RenderResults();
        ScanBtn.IsEnabled = true;
        if (_results.Count > 0) DeleteBtn.Visibility = Visibility.Visible;
    }

    /// <summary>
    /// Rebuilds both panels from _results; it is called after a scan and after a delete, so it
    /// clears first or rows would pile up.
    /// </summary>
    private void RenderResults()
    {
        ResultPanel.Children.Clear();
        ExtensionPanel.Children.Clear();

        // Totals per extension, the largest first.
        foreach (var (ext, (count, totalSize)) in LargeFileScannerService.GetExtensionStats(_results)
                     .OrderByDescending(s => s.Value.totalSize))
        {
            // FindResource throws if the brush key is not defined in the resources this control
            // can reach.
            ExtensionPanel.Children.Add(new Border
            {
                Background = (Brush)FindResource("BgCard"),
                CornerRadius = new CornerRadius(6),
                Padding = new Thickness(10, 4, 10, 4),
                Margin = new Thickness(0, 0, 6, 6),
                Child = new TextBlock
                {
                    Text = $"{ext}  {count}개 · {FormatHelper.FormatBytes(totalSize)}",
                    FontFamily = new FontFamily("맑은 고딕"), FontSize = 11,
                    Foreground = (Brush)FindResource("TextSecondary")
                }
            });
        }

        foreach (var file in _results)
        {
            var row = new DockPanel();

            // The box starts from the entry's flag, so after a redraw the files that failed to
            // delete are still ticked.
            var chk = new CheckBox { IsChecked = file.IsSelected, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(12, 0, 0, 0) };
            // The checkbox writes the choice back to the entry; DeleteFiles reads IsSelected.
            chk.Checked += (_, _) => file.IsSelected = true;
            chk.Unchecked += (_, _) => file.IsSelected = false;
            // Right-docked children stack inward in the order added: the checkbox sits at the far
            // right and the size to its left, and the info stack, added last, fills the remaining
            // width.
            DockPanel.SetDock(chk, Dock.Right);
            row.Children.Add(chk);

            var size = new TextBlock
            {
                Text = FormatHelper.FormatBytes(file.Size),
                FontFamily = new FontFamily("Segoe UI"), FontSize = 13, FontWeight = FontWeights.SemiBold,
                Foreground = (Brush)FindResource("Warning"),
                VerticalAlignment = VerticalAlignment.Center
            };
            DockPanel.SetDock(size, Dock.Right);
            row.Children.Add(size);

            var info = new StackPanel();
            info.Children.Add(new TextBlock
            {
                Text = file.FileName,
                FontFamily = new FontFamily("맑은 고딕"), FontSize = 12,
                Foreground = (Brush)FindResource("TextPrimary"),
                TextTrimming = TextTrimming.CharacterEllipsis
            });
            info.Children.Add(new TextBlock
            {
                Text = $"{file.Directory}  ·  {file.LastModified:yyyy-MM-dd HH:mm}",
                FontFamily = new FontFamily("맑은 고딕"), FontSize = 10,
                Foreground = (Brush)FindResource("TextSecondary"),
                TextTrimming = TextTrimming.CharacterEllipsis
            });
            row.Children.Add(info);

            ResultPanel.Children.Add(new Border
            {
                Background = (Brush)FindResource("BgCard"),
                CornerRadius = new CornerRadius(8),
                Padding = new Thickness(16, 8, 16, 8),
                Margin = new Thickness(0, 0, 0, 3),
                Child = row
            });
        }
    }

    private async void DeleteBtn_Click(object sender, RoutedEventArgs e)
    {
        // Counted over _results only, so only files from the latest scan's list can be deleted.
        int selectedCount = _results.Count(f => f.IsSelected);
        if (selectedCount == 0)
        {
            StatusLabel.Text = "삭제할 파일을 선택하세요";
            return;
        }

        var confirm = MessageBox.Show(
            $"선택된 파일 {selectedCount}개를 영구 삭제하시겠습니까?\n삭제한 파일은 복구할 수 없습니다.",
            "대용량 파일 삭제", MessageBoxButton.YesNo, MessageBoxImage.Warning);
        if (confirm != MessageBoxResult.Yes) return;

        // DeleteFiles receives the whole list and picks the selected entries itself; with one
        // 4,000-byte file ticked it returns (1, 4000).
        var (deleted, freed) = await Task.Run(() => LargeFileScannerService.DeleteFiles(_results));
        StatusLabel.Text = $"삭제 완료: {deleted}개 파일 · {FormatHelper.FormatBytes(freed)} 확보";

        // Files that could not be deleted stay in the list.
        _results.RemoveAll(f => f.IsSelected && !File.Exists(f.FullPath));
        RenderResults();
        // The status text from the delete stays shown; once the list is empty there is nothing
        // left to tick, so the button hides.
        if (_results.Count == 0) DeleteBtn.Visibility = Visibility.Collapsed;
    }
}
