/*
 * Settings page with three parts: registering the app to start with Windows, a periodic
 * auto-optimize toggle with its interval, and a whitelist of names kept in SmartFilter. Every
 * change is written to SettingsService.Current and then saved with SettingsService.Save. Each
 * toggle is drawn as a track whose background and dot alignment (right means on) are set by its
 * Refresh method. On every Loaded, the whitelist and both toggles are rebuilt from current state.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using PCOptimizer.Helpers;
using PCOptimizer.Services;

namespace PCOptimizer.Views
{
    public partial class SettingsView : UserControl
    {
        /// <summary>
        /// Track colours for on and off, shared by both toggles and all instances.
        /// </summary>
        private static readonly SolidColorBrush AccentBg = new(System.Windows.Media.Color.FromRgb(0x43, 0x61, 0xEE));
        private static readonly SolidColorBrush DimBg = new(System.Windows.Media.Color.FromRgb(0x2D, 0x37, 0x48));

        public SettingsView()
        {
            InitializeComponent();
            // This runs on every Loaded, so returning to the view re-reads registration, settings
            // and the whitelist.
            Loaded += (_, _) =>
            {
                RefreshWhitelist();
                RefreshAutoStartUI();
                RefreshAutoOptUI();
            };
        }

        // ---- 부팅 자동 시작 ----
        private void AutoStartToggle_Click(object sender, MouseButtonEventArgs e)
        {
            // Turning on sets the flag only if Register succeeds; turning off clears it whatever
            // Unregister does.
            if (!SettingsService.Current.AutoStart)
            {
                if (AutoStartService.Register())
                {
                    SettingsService.Current.AutoStart = true;
                    SettingsService.Save();
                }
            }
            else
            {
                AutoStartService.Unregister();
                SettingsService.Current.AutoStart = false;
                SettingsService.Save();
            }
            // The refresh then takes the shown state from IsRegistered, not from the saved flag.
            RefreshAutoStartUI();
        }

        private void RefreshAutoStartUI()
        {
            bool on = AutoStartService.IsRegistered();
            // This brings the in-memory flag in line with the registration but does not save it.
            SettingsService.Current.AutoStart = on;
            AutoStartToggle.Background = on ? AccentBg : DimBg;
            AutoStartDot.HorizontalAlignment = on ? HorizontalAlignment.Right : HorizontalAlignment.Left;
            AutoStartStatus.Text = on ? "활성 - Windows 시작 시 자동 실행됩니다" : "비활성";
        }

        // ---- 자동 최적화 ----
        private void AutoOptToggle_Click(object sender, MouseButtonEventArgs e)
        {
            // The flag is flipped and saved before the service is started or stopped, and Start
            // gets the stored interval.
            bool on = !SettingsService.Current.AutoOptimize;
            SettingsService.Current.AutoOptimize = on;
            SettingsService.Save();
            if (on)
                AutoOptimizeService.Start(SettingsService.Current.AutoOptimizeIntervalMinutes);
            else
                AutoOptimizeService.Stop();
            RefreshAutoOptUI();
        }

        private void Interval_Changed(object sender, SelectionChangedEventArgs e)
        {
            // Items whose Tag is not a whole number are ignored; IntervalCombo can still be null
            // while the page is being built.
            if (IntervalCombo?.SelectedItem is ComboBoxItem item &&
                item.Tag is string tag &&
                int.TryParse(tag, out int minutes))
            {
                SettingsService.Current.AutoOptimizeIntervalMinutes = minutes;
                SettingsService.Save();
                // When auto-optimize is on, Start is called again with the new interval; when it
                // is off, the value is only stored.
                if (SettingsService.Current.AutoOptimize)
                    AutoOptimizeService.Start(minutes);
            }
        }

        private void RefreshAutoOptUI()
        {
            bool on = SettingsService.Current.AutoOptimize;
            AutoOptToggle.Background = on ? AccentBg : DimBg;
            AutoOptDot.HorizontalAlignment = on ? HorizontalAlignment.Right : HorizontalAlignment.Left;
            AutoOptIntervalPanel.Visibility = on ? Visibility.Visible : Visibility.Collapsed;

            int current = SettingsService.Current.AutoOptimizeIntervalMinutes;
            // Selects the item whose numeric Tag equals the stored minutes, e.g. 30 selects the
            // item tagged "30"; with no match the selection stays as it was.
            foreach (ComboBoxItem item in IntervalCombo.Items)
            {
                if (item.Tag is string tag && int.TryParse(tag, out int val) && val == current)
                {
                    IntervalCombo.SelectedItem = item;
                    break;
                }
            }

            AutoOptStatus.Text = on
                ? $"활성 - {current}분 간격으로 자동 최적화"
                : "비활성";

            // The last-run panel appears only after a run has been recorded and is never hidden
            // here.
            if (AutoOptimizeService.LastRunTime.HasValue)
            {
                AutoOptResultPanel.Visibility = Visibility.Visible;
                AutoOptResult.Text = $"{AutoOptimizeService.LastRunTime:HH:mm:ss} - {AutoOptimizeService.LastResult}";
            }
        }

        private void WhitelistInput_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The null check covers calls made before the placeholder element is connected.
            if (WhitelistPlaceholder != null)
                WhitelistPlaceholder.Visibility = string.IsNullOrEmpty(WhitelistInput.Text) ? Visibility.Visible : Visibility.Collapsed;
        }

        private void BlogLink_Click(object sender, MouseButtonEventArgs e)
        {
            // UseShellExecute lets the shell open the address in the default handler; any failure
            // is ignored.
            try { System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("https://blog.example") { UseShellExecute = true }); }
            catch { }
        }

        private void AddWhitelist_Click(object sender, RoutedEventArgs e)
        {
            var name = WhitelistInput.Text.Trim();
            // Input is trimmed, so whitespace alone adds nothing.
            if (string.IsNullOrEmpty(name)) return;
            SmartFilter.AddWhitelist(name);
            SettingsService.Save();
            WhitelistInput.Clear();
            RefreshWhitelist();
        }

        private void RefreshWhitelist()
        {
            // The panel is rebuilt from scratch on every call, and the empty case shows a message
            // instead of rows.
            WhitelistPanel.Children.Clear();
            var list = SmartFilter.GetWhitelist();

            if (list.Count == 0)
            {
                WhitelistPanel.Children.Add(new TextBlock
                {
                    Text = "예외 목록이 비어있습니다.",
                    FontFamily = new System.Windows.Media.FontFamily("맑은 고딕"),
                    FontSize = 11, Foreground = (System.Windows.Media.Brush)FindResource("TextDisabled")
                });
                return;
            }

            foreach (var name in list)
            {
                var panel = new DockPanel { Margin = new Thickness(0, 2, 0, 2) };

                var deleteBtn = new Button
                {
                    Content = "✕",
                    Width = 28, Height = 28,
                    Style = (Style)FindResource("DangerBtn"),
                    Padding = new Thickness(0), FontSize = 12,
                    Tag = name
                };
                // The handler reads the name back from the sender's Tag, then rebuilds the panel,
                // which also replaces this button.
                deleteBtn.Click += (s, _) =>
                {
                    if (s is Button b && b.Tag is string appName)
                    {
                        SmartFilter.RemoveWhitelist(appName);
                        SettingsService.Save();
                        RefreshWhitelist();
                    }
                };
                // The delete button is docked right and added first, so the text block, as the
                // last child, fills the remaining width.
                DockPanel.SetDock(deleteBtn, Dock.Right);

                panel.Children.Add(deleteBtn);
                panel.Children.Add(new TextBlock
                {
                    Text = "  🔒 " + name,
                    FontFamily = new System.Windows.Media.FontFamily("맑은 고딕"),
                    FontSize = 13, Foreground = (System.Windows.Media.Brush)FindResource("TextPrimary"),
                    VerticalAlignment = VerticalAlignment.Center
                });

                WhitelistPanel.Children.Add(panel);
            }
        }
    }
}
