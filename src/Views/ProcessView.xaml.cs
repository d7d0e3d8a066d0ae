/*
 * Scans running processes on a background thread, keeps the full result in _allProcesses and shows
 * a copy filtered by the search box in ProcessList. Selecting rows updates a memory estimate that
 * leaves out Essential processes. Ending processes kills the selected non-Essential ones, shows a
 * result banner, then rescans after a short pause. _isScanning stops scans from overlapping, and
 * CleanBtn is first enabled by a successful scan.
 */
using System.Windows;
using System.Windows.Controls;
using PCOptimizer.Helpers;
using PCOptimizer.Models;
using PCOptimizer.Services;

namespace PCOptimizer.Views;

public partial class ProcessView : UserControl
{
    /// <summary>
    /// Set for the whole scan, failures included, and cleared only in the finally block, so a click
    /// during a scan returns at once.
    /// </summary>
    private bool _isScanning;
    /// <summary>
    /// Unfiltered scan result; ApplyFilter always builds the shown list from this, so clearing the
    /// search brings every scanned process back.
    /// </summary>
    private List<ProcessDisplay> _allProcesses = new();

    public ProcessView()
    {
        InitializeComponent();
    }

    private async void Scan_Click(object sender, RoutedEventArgs e)
    {
        if (_isScanning) return;
        _isScanning = true;

        ScanBtn.Content = "  ⟳  스캔 중...";
        ScanBtn.IsEnabled = false;
        // Only a scan from the scan button hides the banner, so the rescan after ending processes
        // keeps their result shown.
        if (sender == ScanBtn) ResultBanner.Visibility = Visibility.Collapsed;

        try
        {
            // The scan runs on a thread-pool thread so the UI stays responsive; the code after the
            // await runs back on the UI thread.
            var processes = await Task.Run(() => ProcessService.ScanProcesses());

            _allProcesses = processes.Select(p => new ProcessDisplay
            {
                Pid = p.Pid,
                Name = p.Name,
                MemoryBytes = p.MemoryBytes,
                Classification = p.Classification
            }).ToList();

            // Applies the current search text again, so a rescan keeps the user's filter.
            ApplyFilter();

            int total = processes.Count;
            // Counts only Safe entries, so processes with any other non-Essential classification
            // are selectable for ending but not included in this figure.
            int safe = processes.Count(p => p.Classification == ProcessClassification.Safe);

            StatusText.Text = $"총 {total}개 프로세스  ·  종료 가능: {safe}개";
            CleanBtn.IsEnabled = true;
        }
        catch (Exception ex)
        {
            StatusText.Text = "스캔 실패: " + ex.Message;
        }
        finally
        {
            ScanBtn.Content = "  ▶  프로세스 스캔";
            ScanBtn.IsEnabled = true;
            _isScanning = false;
        }
    }

    private void ApplyFilter()
    {
        // The null checks let this run before the named controls exist; an empty search shows
        // every process.
        string search = SearchBox?.Text?.ToLower() ?? "";
        var filtered = _allProcesses.AsEnumerable();

        if (!string.IsNullOrEmpty(search))
            filtered = filtered.Where(p => p.Name.Contains(search, StringComparison.OrdinalIgnoreCase));

        // Clears the old binding before the freshly built list is assigned.
        ProcessList.ItemsSource = null;
        ProcessList.ItemsSource = filtered.ToList();
    }

    private void Search_Changed(object sender, TextChangedEventArgs e)
    {
        if (SearchPlaceholder != null)
            SearchPlaceholder.Visibility = string.IsNullOrEmpty(SearchBox.Text) ? Visibility.Visible : Visibility.Collapsed;
        ApplyFilter();
    }

    private void Selection_Changed(object sender, SelectionChangedEventArgs e)
    {
        try
        {
            // Uses the same filter as Clean_Click, so the estimate covers only what would be
            // ended; for example, rows of 100 MB and 50 MB plus one Essential row give a count of
            // 2 and 150 MB.
            var selected = ProcessList.SelectedItems.Cast<ProcessDisplay>()
                .Where(p => p.Classification != ProcessClassification.Essential).ToList();
            long totalMemory = selected.Sum(p => p.MemoryBytes);

            EstimateText.Text = selected.Count > 0
                ? $"선택: {selected.Count}개  ·  예상 회수: {FormatHelper.FormatBytes(totalMemory)}"
                : "";
        }
        catch { }
    }

    private async void Clean_Click(object sender, RoutedEventArgs e)
    {
        List<int> selected;
        try
        {
            // The count shown in the confirmation prompt comes from this filtered list, not from
            // the raw selection.
            selected = ProcessList.SelectedItems.Cast<ProcessDisplay>()
                .Where(p => p.Classification != ProcessClassification.Essential)
                .Select(p => p.Pid).ToList();
        }
        catch { return; }

        // An empty list here also covers a selection made up only of Essential processes.
        if (selected.Count == 0)
        {
            MessageBox.Show("종료할 프로세스를 선택하세요.", "알림", MessageBoxButton.OK, MessageBoxImage.Information);
            return;
        }

        var result = MessageBox.Show(
            $"{selected.Count}개 프로세스를 종료하시겠습니까?\n\n필수 프로세스는 자동으로 보호됩니다.",
            "프로세스 종료 확인", MessageBoxButton.YesNo, MessageBoxImage.Warning);

        if (result != MessageBoxResult.Yes) return;

        // Only the success path of the rescan below sets CleanBtn back to enabled.
        CleanBtn.IsEnabled = false;

        try
        {
            // The kill runs off the UI thread and returns how many processes were ended, how many
            // were skipped and the bytes freed.
            var (killed, skipped, memoryFreed) = await Task.Run(() =>
                ProcessService.KillProcesses(selected));

            ResultTitle.Text = "프로세스 정리 완료";
            ResultTitle.Foreground = (System.Windows.Media.Brush)FindResource("Success");
            ResultDetail.Text = $"{killed}개 종료  ·  메모리 {FormatHelper.FormatBytes(memoryFreed)} 확보  ·  건너뜀: {skipped}개";
            ResultBanner.Visibility = Visibility.Visible;
        }
        catch (Exception ex)
        {
            ResultTitle.Text = "오류 발생";
            ResultDetail.Text = ex.Message;
            ResultTitle.Foreground = new System.Windows.Media.SolidColorBrush(
                System.Windows.Media.Color.FromRgb(0xEF, 0x47, 0x6F));
            ResultBanner.Visibility = Visibility.Visible;
        }

        // The rescan gets this sender, which is not ScanBtn, so the banner just shown stays
        // visible; if a scan is already running it returns at once.
        await Task.Delay(500);
        Scan_Click(sender, e);
    }
}
