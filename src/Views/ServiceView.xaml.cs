/*
 * Lists services in a category-filterable list and lets the user stop, disable or enable one from
 * its row. A scan runs ServiceManagerService.ListServices off the UI thread and wraps each entry
 * in a ServiceDisplay. That row model's computed brushes and visibilities decide how the row looks
 * and which action buttons appear. The scan stores the result in _allServices, and ApplyFilter
 * rebinds the list from it. Each action handler runs its service call in the background, shows the
 * outcome in the result banner, waits 300 ms and rescans with its own button as sender so the
 * banner stays visible.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using PCOptimizer.Services;
using PCOptimizer.Models;

namespace PCOptimizer.Views
{
    /// <summary>
    /// Row model for one service. Status, StartType and Category are compared with exact string
    /// literals, so every computed property depends on the text the service list supplies; each
    /// brush property builds a new brush on every read.
    /// </summary>
    public class ServiceDisplay
    {
        public string Name { get; set; } = "";
        public string DisplayName { get; set; } = "";
        public string Status { get; set; } = "";
        public string StartType { get; set; } = "";
        public string Category { get; set; } = "";
        public bool IsEssential { get; set; }
        /// <summary>
        /// Essential services get a red name and all others a near-white one.
        /// </summary>
        public Brush NameColor => IsEssential ? new SolidColorBrush(Color.FromRgb(239, 71, 111)) : new SolidColorBrush(Color.FromRgb(232, 232, 232));
        /// <summary>
        /// Only the running literal gets green; any other status is grey, and the badge uses the
        /// same colours at low alpha (48 or 32).
        /// </summary>
        public Brush StatusColor => Status == "실행 중" ? new SolidColorBrush(Color.FromRgb(6, 214, 160)) : new SolidColorBrush(Color.FromRgb(0x88, 0x92, 0xA0));
        public Brush StatusBadgeBg => Status == "실행 중" ? new SolidColorBrush(Color.FromArgb(48, 6, 214, 160)) : new SolidColorBrush(Color.FromArgb(32, 0x88, 0x92, 0xA0));
        /// <summary>
        /// Category "기타" counts as uncategorized: dim text, a transparent badge, and CategoryVis
        /// hides the badge entirely.
        /// </summary>
        public Brush CategoryColor => Category != "기타" ? new SolidColorBrush(Color.FromRgb(255, 209, 102)) : new SolidColorBrush(Color.FromRgb(0x4A, 0x55, 0x68));
        public Brush CategoryBadgeBg => Category != "기타" ? new SolidColorBrush(Color.FromArgb(48, 255, 209, 102)) : Brushes.Transparent;
        public Visibility CategoryVis => Category != "기타" ? Visibility.Visible : Visibility.Collapsed;
        /// <summary>
        /// Essential services show none of the three buttons. Otherwise Stop needs the running
        /// status, and exactly one of Disable/Enable shows, e.g. a running, disabled service shows
        /// Stop and Enable.
        /// </summary>
        public Visibility CanStopVis => IsEssential || Status != "실행 중" ? Visibility.Collapsed : Visibility.Visible;
        public Visibility CanDisableVis => IsEssential || StartType == "비활성화" ? Visibility.Collapsed : Visibility.Visible;
        public Visibility CanEnableVis => IsEssential || StartType != "비활성화" ? Visibility.Collapsed : Visibility.Visible;
    }

    public partial class ServiceView : UserControl
    {
        /// <summary>
        /// Set for the whole scan and cleared in the finally block, so even a failed scan releases
        /// it.
        /// </summary>
        private bool _isScanning;
        /// <summary>
        /// Full scan result that ApplyFilter filters; a failed scan leaves the previous list in
        /// place.
        /// </summary>
        private List<ServiceDisplay> _allServices = new();
        public ServiceView() { InitializeComponent(); }

        /// <summary>
        /// Also called directly by the action handlers, with the action's row button as sender.
        /// </summary>
        private async void Scan_Click(object sender, RoutedEventArgs e)
        {
            // A rescan requested while another scan is running is dropped, not queued.
            if (_isScanning) return;
            _isScanning = true;
            ScanBtn.Content = "  ⟳  스캔 중...";
            ScanBtn.IsEnabled = false;
            // Only a scan from the scan button hides the banner; the rescan after an action keeps
            // its result shown.
            if (sender == ScanBtn) ResultBanner.Visibility = Visibility.Collapsed;
            try
            {
                // The await resumes on the UI thread, so the lines after it may touch controls.
                var raw = await System.Threading.Tasks.Task.Run(() => ServiceManagerService.ListServices());
                _allServices = raw.Select(s => new ServiceDisplay
                {
                    Name = s.Name, DisplayName = s.DisplayName, Status = s.Status,
                    StartType = s.StartType, Category = s.Category, IsEssential = s.IsEssential
                }).ToList();
                ApplyFilter();
                // Shows the total from the scan, not the number left after filtering.
                StatusText.Text = $"총 {raw.Count}개 서비스";
            }
            catch (Exception ex) { StatusText.Text = "스캔 실패: " + ex.Message; }
            finally { ScanBtn.Content = "  ▶  서비스 스캔"; ScanBtn.IsEnabled = true; _isScanning = false; }
        }

        private void ApplyFilter()
        {
            try
            {
                // With no selection, or before CategoryFilter exists, the filter falls back to
                // "전체" and shows everything; otherwise the item's content text must equal a
                // service's Category exactly.
                var cat = (CategoryFilter?.SelectedItem as ComboBoxItem)?.Content?.ToString() ?? "전체";
                var filtered = cat == "전체" ? _allServices : _allServices.Where(s => s.Category == cat).ToList();
                // Clearing first makes the list regenerate even when filtered is the same list
                // object as before.
                ServiceList.ItemsSource = null;
                ServiceList.ItemsSource = filtered;
            }
            catch { }
        }

        private void Category_Changed(object sender, SelectionChangedEventArgs e)
        {
            // Before the first scan there is nothing to filter.
            if (_allServices.Count > 0) ApplyFilter();
        }

        private async void Stop_Click(object sender, RoutedEventArgs e)
        {
            // The row button's Tag carries the service name; anything else is ignored.
            if (sender is not Button btn || btn.Tag is not string name) return;
            try
            {
                // Disabling the clicked button blocks repeat clicks until the rescan rebuilds the
                // rows.
                btn.IsEnabled = false;
                var (ok, msg) = await System.Threading.Tasks.Task.Run(() => ServiceManagerService.StopService(name));
                ShowResult(ok, name + " 중지", msg);
                // Passing the button as sender makes Scan_Click keep the result banner shown.
                await System.Threading.Tasks.Task.Delay(300);
                Scan_Click(sender, e);
            }
            catch (Exception ex) { ShowResult(false, name, ex.Message); }
        }

        /// <summary>
        /// Same flow as Stop_Click, calling DisableService.
        /// </summary>
        private async void Disable_Click(object sender, RoutedEventArgs e)
        {
            if (sender is not Button btn || btn.Tag is not string name) return;
            try
            {
                btn.IsEnabled = false;
                var (ok, msg) = await System.Threading.Tasks.Task.Run(() => ServiceManagerService.DisableService(name));
                ShowResult(ok, name + " 비활성화", msg);
                await System.Threading.Tasks.Task.Delay(300);
                Scan_Click(sender, e);
            }
            catch (Exception ex) { ShowResult(false, name, ex.Message); }
        }

        /// <summary>
        /// Same flow as Stop_Click, calling EnableService.
        /// </summary>
        private async void Enable_Click(object sender, RoutedEventArgs e)
        {
            if (sender is not Button btn || btn.Tag is not string name) return;
            try
            {
                btn.IsEnabled = false;
                var (ok, msg) = await System.Threading.Tasks.Task.Run(() => ServiceManagerService.EnableService(name));
                ShowResult(ok, name + " 활성화", msg);
                await System.Threading.Tasks.Task.Delay(300);
                Scan_Click(sender, e);
            }
            catch (Exception ex) { ShowResult(false, name, ex.Message); }
        }

        /// <summary>
        /// The banner stays visible until the next scan from the scan button collapses it.
        /// </summary>
        private void ShowResult(bool ok, string action, string msg)
        {
            try
            {
                // Green title on success and red on failure; the detail reads "<action>: <msg>",
                // e.g. "X 중지: msg".
                ResultTitle.Text = ok ? "서비스 변경 완료" : "변경 실패";
                ResultTitle.Foreground = ok ? new SolidColorBrush(Color.FromRgb(6, 214, 160)) : new SolidColorBrush(Color.FromRgb(239, 71, 111));
                ResultDetail.Text = action + ": " + msg;
                ResultBanner.Visibility = Visibility.Visible;
            }
            catch { }
        }
    }
}
