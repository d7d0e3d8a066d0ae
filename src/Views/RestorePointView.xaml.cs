/*
 * Shows the system restore points and lets the user create a new one. LoadDataAsync gets the list,
 * whether System Restore is enabled and a disk-usage string on one background task, then fills the
 * summary texts and rebuilds the card list. It runs on every Loaded event, on refresh and after a
 * successful create. RenderList builds each card in code from theme brushes looked up with
 * FindResource, so those resource keys must be reachable from this control.
 */
using System.Windows;
using System.Windows.Controls;
using PCOptimizer.Services;

namespace PCOptimizer.Views;

public partial class RestorePointView : UserControl
{
    public RestorePointView()
    {
        InitializeComponent();
        // Loaded is raised each time the control enters the visual tree, so the data is reloaded
        // whenever the view is shown.
        Loaded += async (_, _) => await LoadDataAsync();
    }

    private async Task LoadDataAsync()
    {
        // The three service calls run one after another inside a single Task.Run, and their
        // results come back to the UI thread as one tuple.
        var (points, enabled, diskUsage) = await Task.Run(() =>
        {
            var pts = RestorePointService.ListRestorePoints();
            var en = RestorePointService.IsSystemRestoreEnabled();
            var du = RestorePointService.GetDiskUsage();
            return (pts, en, du);
        });

        CountText.Text = $"{points.Count}";
        EnabledText.Text = enabled ? "활성화" : "비활성화";
        EnabledText.Foreground = enabled 
            ? (System.Windows.Media.Brush)FindResource("Success") 
            : (System.Windows.Media.Brush)FindResource("Danger");
        // The disk usage is shown exactly as the service formats it.
        DiskUsageText.Text = diskUsage;

        RenderList(points);
    }

    private void RenderList(List<Models.RestorePointInfo> points)
    {
        // Clearing first makes each reload replace the cards instead of adding to them.
        ListPanel.Children.Clear();

        // An empty list gets a single hint card and no restore point cards.
        if (points.Count == 0)
        {
            ListPanel.Children.Add(new Border
            {
                Background = (System.Windows.Media.Brush)FindResource("BgCard"),
                CornerRadius = new CornerRadius(10),
                Padding = new Thickness(20, 30, 20, 30),
                Child = new TextBlock
                {
                    Text = "복원 지점이 없습니다.\n'복원 지점 생성' 버튼으로 새 복원 지점을 만드세요.",
                    FontFamily = new System.Windows.Media.FontFamily("맑은 고딕"),
                    FontSize = 13,
                    Foreground = (System.Windows.Media.Brush)FindResource("TextSecondary"),
                    TextAlignment = TextAlignment.Center,
                    LineHeight = 22
                }
            });
            return;
        }

        // One card per restore point, in the order the service returned them.
        foreach (var rp in points)
        {
            var card = new Border
            {
                Background = (System.Windows.Media.Brush)FindResource("BgCard"),
                CornerRadius = new CornerRadius(10),
                Padding = new Thickness(16, 12, 16, 12),
                Margin = new Thickness(0, 0, 0, 4)
            };

            var dock = new DockPanel();

            // Type badge
            var typeBadge = new Border
            {
                Background = new System.Windows.Media.SolidColorBrush(
                    System.Windows.Media.Color.FromRgb(0x11, 0x8A, 0xB2)),
                CornerRadius = new CornerRadius(6),
                Padding = new Thickness(8, 2, 8, 2),
                VerticalAlignment = VerticalAlignment.Center,
                Child = new TextBlock
                {
                    Text = rp.Type,
                    FontFamily = new System.Windows.Media.FontFamily("맑은 고딕"),
                    FontSize = 10,
                    Foreground = System.Windows.Media.Brushes.White
                }
            };
            // The badge is added before textPanel because a DockPanel lets its last child fill the
            // remaining space; the text then takes the width left of the badge, and a long
            // description is trimmed with an ellipsis.
            DockPanel.SetDock(typeBadge, Dock.Right);
            dock.Children.Add(typeBadge);

            var textPanel = new StackPanel();

            var descText = new TextBlock
            {
                Text = rp.Description,
                FontFamily = new System.Windows.Media.FontFamily("맑은 고딕"),
                FontSize = 13,
                FontWeight = FontWeights.SemiBold,
                Foreground = (System.Windows.Media.Brush)FindResource("TextPrimary"),
                TextTrimming = TextTrimming.CharacterEllipsis
            };

            var timeText = new TextBlock
            {
                Text = "📅 " + rp.CreationTimeDisplay,
                FontFamily = new System.Windows.Media.FontFamily("맑은 고딕"),
                FontSize = 11,
                Foreground = (System.Windows.Media.Brush)FindResource("TextSecondary"),
                Margin = new Thickness(0, 0, 16, 0)
            };

            var seqText = new TextBlock
            {
                Text = $"#  {rp.SequenceNumber}",
                FontFamily = new System.Windows.Media.FontFamily("Segoe UI"),
                FontSize = 11,
                Foreground = (System.Windows.Media.Brush)FindResource("TextSecondary")
            };

            var infoSp = new StackPanel { Orientation = Orientation.Horizontal };
            infoSp.Children.Add(timeText);
            infoSp.Children.Add(seqText);

            textPanel.Children.Add(descText);
            textPanel.Children.Add(infoSp);

            // Added last so it fills the space beside the right-docked badge.
            dock.Children.Add(textPanel);

            card.Child = dock;
            ListPanel.Children.Add(card);
        }
    }

    private async void CreateBtn_Click(object sender, RoutedEventArgs e)
    {
        // The button stays disabled while the create runs, which blocks a second request at the
        // same time.
        CreateBtn.IsEnabled = false;
        CreateBtn.Content = "⏳ 생성 중...";
        StatusBanner.Visibility = Visibility.Visible;
        StatusLabel.Text = "복원 지점 생성 중... (최대 1분 소요)";
        StatusLabel.Foreground = (System.Windows.Media.Brush)FindResource("TextSecondary");

        // The description carries the local time to the minute, so two points created within the
        // same minute get the same description.
        string desc = $"PC 매니저 Pro - {DateTime.Now:yyyy-MM-dd HH:mm}";

        // The service reports success and a message; the message is shown in both cases, in the
        // success or danger colour.
        var (success, message) = await Task.Run(() => RestorePointService.CreateRestorePoint(desc));

        StatusLabel.Text = message;
        StatusLabel.Foreground = success 
            ? (System.Windows.Media.Brush)FindResource("Success") 
            : (System.Windows.Media.Brush)FindResource("Danger");

        // Only a successful create reloads the list; the button is enabled again after that reload
        // has finished.
        if (success) await LoadDataAsync();

        CreateBtn.IsEnabled = true;
        CreateBtn.Content = "➕ 복원 지점 생성";
    }

    /// <summary>
    /// Reloads the count, the enabled state, the disk usage and the cards in one pass.
    /// </summary>
    private async void RefreshBtn_Click(object sender, RoutedEventArgs e)
    {
        await LoadDataAsync();
    }
}
