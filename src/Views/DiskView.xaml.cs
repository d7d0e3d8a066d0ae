/*
 * Lists disk-cleanup categories, scans each one for reclaimable files, and deletes the files of
 * the selected categories. The view keeps one list of display rows built from
 * DiskCleanerService.GetCategories. Scan_Click fills each row's size, count and file list one
 * category at a time. Clean_Click deletes only the file lists a scan stored, and can also empty
 * the recycle bin. It then starts a rescan through the same handler, so the shown sizes reflect
 * what is left.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using PCOptimizer.Helpers;
using PCOptimizer.Models;
using PCOptimizer.Services;

namespace PCOptimizer.Views;

public class DiskCategoryDisplay
{
    public string Key { get; set; } = "";
    public string Label { get; set; } = "";
    public bool IsSelected { get; set; } = true;
    public long TotalSize { get; set; }
    public int FileCount { get; set; }
    public bool IsSpecial { get; set; }
    public bool IsScanned { get; set; }
    public List<string> Files { get; set; } = new();

    /// <summary>
    /// Shows a waiting text before a scan, a no-items text when the scan found nothing, and
    /// otherwise the formatted size followed by the file count.
    /// </summary>
    public string SizeDisplay => IsScanned
        ? (TotalSize > 0 ? $"{FormatHelper.FormatBytes(TotalSize)} ({FileCount}개)" : "항목 없음")
        : "스캔 대기 중...";

    /// <summary>
    /// Gray before a scan, green when a scan found nothing and yellow when there is something to
    /// clean; a new brush is built on each read.
    /// </summary>
    public Brush SizeColor => IsScanned
        ? (TotalSize > 0 ? new SolidColorBrush(Color.FromRgb(255, 209, 102)) : new SolidColorBrush(Color.FromRgb(6, 214, 160)))
        : new SolidColorBrush(Color.FromRgb(74, 85, 104));
}

public partial class DiskView : UserControl
{
    /// <summary>
    /// One row per service category, in the order the service returns them; scans update these same
    /// instances rather than replacing them.
    /// </summary>
    private List<DiskCategoryDisplay> _categories = new();

    public DiskView()
    {
        InitializeComponent();
        // IsSelected is copied from the service, so its default selection decides what a clean
        // removes until the user changes it.
        _categories = DiskCleanerService.GetCategories()
            .Select(c => new DiskCategoryDisplay
            {
                Key = c.Key,
                Label = c.Label,
                IsSpecial = c.IsSpecial,
                IsSelected = c.IsSelected
            }).ToList();
        CategoryList.ItemsSource = _categories;
    }

    private async void Scan_Click(object sender, RoutedEventArgs e)
    {
        ScanBtn.Content = "  ⟳  스캔 중...";
        ScanBtn.IsEnabled = false;
        // Only a scan from the scan button hides the banner, so the rescan after cleaning keeps
        // its result shown.
        if (sender == ScanBtn) ResultBanner.Visibility = Visibility.Collapsed;

        for (var i = 0; i < _categories.Count; i++)
        {
            var cat = _categories[i];
            StatusText.Text = $"스캔 중... ({i + 1}/{_categories.Count}) {cat.Label}";

            var model = new CleanupCategory { Key = cat.Key, IsSpecial = cat.IsSpecial };
            // Each category is scanned off the UI thread, and the next waits for this one; the
            // continuation resumes on the UI thread, so copying the model's results into the row
            // below is done there.
            await Task.Run(() => DiskCleanerService.ScanCategory(model));

            cat.TotalSize = model.TotalSize;
            cat.FileCount = model.FileCount;
            cat.Files = model.Files;
            cat.IsScanned = true;

            // The rows raise no change notifications, so the list is detached and reattached to
            // make it re-read every row after each category.
            CategoryList.ItemsSource = null;
            CategoryList.ItemsSource = _categories;
        }

        // The total counts only selected rows, while the status line counts files across all rows.
        var totalSize = _categories.Where(c => c.IsSelected).Sum(c => c.TotalSize);
        TotalText.Text = "총 " + FormatHelper.FormatBytes(totalSize) + " 정리 가능";
        StatusText.Text = $"스캔 완료 - {_categories.Sum(c => c.FileCount)}개 항목";

        ScanBtn.Content = "  ▶  디스크 스캔";
        ScanBtn.IsEnabled = true;
        CleanBtn.IsEnabled = true;
    }

    private async void Clean_Click(object sender, RoutedEventArgs e)
    {
        var selected = _categories.Where(c => c.IsSelected).ToList();
        if (selected.Count == 0) return;

        CleanBtn.IsEnabled = false;

        // 임시 파일 등 일반 카테고리 삭제
        var allFiles = selected.Where(c => !c.IsSpecial).SelectMany(c => c.Files).ToList();
        var hasRecycleBin = selected.Any(c => c.Key == "recycle_bin");

        var (deleted, freed, skipped) = await Task.Run(() =>
        {
            var result = DiskCleanerService.CleanFiles(allFiles);

            // 휴지통 비우기
            if (hasRecycleBin)
                DiskCleanerService.EmptyRecycleBin();

            return result;
        });

        ResultTitle.Text = "디스크 정리 완료";
        ResultDetail.Text = $"{deleted}개 파일 삭제 | {FormatHelper.FormatBytes(freed)} 확보 | 건너뜀: {skipped}개";
        ResultBanner.Visibility = Visibility.Visible;
        TotalText.Text = "";
        CleanBtn.IsEnabled = true;

        // The clean button is passed on as sender, so the rescan keeps the result banner visible;
        // the call is not awaited and returns while the rescan runs.
        Scan_Click(sender, e);
    }
}
