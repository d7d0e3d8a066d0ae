/*
 * Lists installed drivers as cards grouped under category headers, with badges for problem,
 * outdated and unsigned status. ScanAsync loads the list on a background task when the view loads
 * or the scan button is pressed, fills the summary counters from the full list, and then calls
 * ApplyFilter. ApplyFilter picks a subset by the selected combo item's Tag and hands it to
 * RenderDrivers, which clears and rebuilds the whole panel each time. _allDrivers holds the last
 * scan and is shared by all three steps.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using PCOptimizer.Helpers;
using PCOptimizer.Models;
using PCOptimizer.Services;

namespace PCOptimizer.Views;

public partial class DriverInfoView : UserControl
{
    /// <summary>
    /// Empty until the first scan finishes; each scan replaces it.
    /// </summary>
    private List<DriverInfoItem> _allDrivers = new();

    public DriverInfoView()
    {
        InitializeComponent();
        // The scan runs every time Loaded fires, so reattaching the view to the visual tree
        // triggers a new scan.
        Loaded += async (_, _) => await ScanAsync();
    }

    private async Task ScanAsync()
    {
        ScanBtn.IsEnabled = false;
        ScanBtn.Content = "⏳ 스캔 중...";

        _allDrivers = await Task.Run(() => DriverInfoService.GetDrivers());

        // Counters come from the full list, so they do not change with the filter.
        var (total, outdated, unsigned, problem) = DriverInfoService.GetSummary(_allDrivers);
        TotalText.Text = $"{total}";
        OutdatedText.Text = $"{outdated}";
        UnsignedText.Text = $"{unsigned}";
        ProblemText.Text = $"{problem}";

        ApplyFilter();
        ScanBtn.IsEnabled = true;
        ScanBtn.Content = "🔄 스캔";
    }

    private void ApplyFilter()
    {
        // With no selected item or a missing Tag, every driver is shown; an unknown tag also falls
        // through to the full list.
        var filter = "all";
        if (FilterCombo.SelectedItem is ComboBoxItem item)
            filter = item.Tag?.ToString() ?? "all";

        var filtered = filter switch
        {
            "problem" => _allDrivers.Where(d => d.HasProblem).ToList(),
            "outdated" => _allDrivers.Where(d => d.IsOutdated).ToList(),
            "unsigned" => _allDrivers.Where(d => !d.IsSigned).ToList(),
            _ => _allDrivers
        };

        RenderDrivers(filtered);
    }

    private void RenderDrivers(List<DriverInfoItem> drivers)
    {
        DriverPanel.Children.Clear();
        // A header is written whenever the category differs from the previous driver's, so the
        // grouping depends on the order of the list; a category split into two separate runs gets
        // two headers.
        string currentCategory = "";

        // 카테고리별 아이콘
        var categoryIcons = new Dictionary<string, string>
        {
            ["그래픽"] = "🖥",
            ["네트워크"] = "🌐",
            ["오디오"] = "🔊",
            ["저장장치"] = "💿",
            ["USB"] = "🔌",
            ["입력장치"] = "⌨",
            ["프린터/스캐너"] = "🖨",
            ["카메라"] = "📷",
            ["시스템"] = "⚙",
            ["기타"] = "📦"
        };

        foreach (var d in drivers)
        {
            // 카테고리 헤더
            if (d.Category != currentCategory)
            {
                currentCategory = d.Category;
                // Categories missing from the table get the same box icon as the "other" category.
                var icon = categoryIcons.GetValueOrDefault(currentCategory, "📦");

                var header = new TextBlock
                {
                    Text = $" {icon} {currentCategory}",
                    FontFamily = new FontFamily("맑은 고딕"),
                    FontSize = 14,
                    FontWeight = FontWeights.Bold,
                    Foreground = (Brush)FindResource("TextPrimary"),
                    Margin = new Thickness(0, 12, 0, 6)
                };
                DriverPanel.Children.Add(header);
            }

            var card = new Border
            {
                Background = (Brush)FindResource("BgCard"),
                CornerRadius = new CornerRadius(10),
                Padding = new Thickness(16, 10, 16, 10),
                Margin = new Thickness(0, 0, 0, 3)
            };

            var dock = new DockPanel();

            var statusStack = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
            // Each card gets exactly one of the problem or normal badges, plus an outdated and an
            // unsigned badge when those apply.
            if (d.HasProblem)
                statusStack.Children.Add(MakeBadge("문제", "#FFEF476F"));
            else
                statusStack.Children.Add(MakeBadge("정상", "#FF06D6A0"));

            if (d.IsOutdated)
                statusStack.Children.Add(MakeBadge("오래됨", "#FFFFD166", true));
            if (!d.IsSigned)
                statusStack.Children.Add(MakeBadge("미서명", "#FFEF476F"));

            // The status stack is docked right and added before the info stack, so the info stack,
            // as the last child, fills the remaining width.
            DockPanel.SetDock(statusStack, Dock.Right);
            dock.Children.Add(statusStack);

            var infoStack = new StackPanel();
            infoStack.Children.Add(new TextBlock
            {
                Text = d.DeviceName,
                FontFamily = new FontFamily("맑은 고딕"),
                FontSize = 13,
                FontWeight = FontWeights.SemiBold,
                Foreground = (Brush)FindResource("TextPrimary"),
                TextTrimming = TextTrimming.CharacterEllipsis
            });
            infoStack.Children.Add(new TextBlock
            {
                Text = $"{d.Manufacturer}  ·  v{d.DriverVersion}  ·  {d.DriverDate}",
                FontFamily = new FontFamily("맑은 고딕"),
                FontSize = 11,
                Foreground = (Brush)FindResource("TextSecondary"),
                TextTrimming = TextTrimming.CharacterEllipsis
            });
            dock.Children.Add(infoStack);

            card.Child = dock;
            DriverPanel.Children.Add(card);
        }

        // Added after the loop, so the message appears only when the filtered list is empty.
        if (drivers.Count == 0)
        {
            DriverPanel.Children.Add(new TextBlock
            {
                Text = "해당 조건의 드라이버가 없습니다",
                FontFamily = new FontFamily("맑은 고딕"),
                FontSize = 13,
                Foreground = (Brush)FindResource("TextSecondary"),
                HorizontalAlignment = HorizontalAlignment.Center,
                Margin = new Thickness(0, 40, 0, 0)
            });
        }
    }

    /// <summary>
    /// Parses an ARGB hex string and uses its RGB at alpha 48 of 255 for a faint background. The
    /// text uses the full color, or a fixed dark color when dark is set; for example, "#FFFFD166"
    /// gives a background of (255, 209, 102) at alpha 48 with dark text.
    /// </summary>
    private static Border MakeBadge(string text, string colorHex, bool dark = false)
    {
        var color = (Color)ColorConverter.ConvertFromString(colorHex);
        return new Border
        {
            Background = new SolidColorBrush(Color.FromArgb(48, color.R, color.G, color.B)),
            CornerRadius = new CornerRadius(4),
            Padding = new Thickness(6, 1, 6, 1),
            Margin = new Thickness(4, 0, 0, 0),
            Child = new TextBlock
            {
                Text = text,
                FontFamily = new FontFamily("맑은 고딕"),
                FontSize = 10,
                FontWeight = FontWeights.SemiBold,
                Foreground = dark
                    ? new SolidColorBrush(Color.FromRgb(26, 26, 46))
                    : new SolidColorBrush(color)
            }
        };
    }

    private async void ScanBtn_Click(object sender, RoutedEventArgs e)
    {
        await ScanAsync();
    }

    private void FilterCombo_Changed(object sender, SelectionChangedEventArgs e)
    {
        // A filter change does nothing while no drivers are loaded, so the panel keeps its current
        // content.
        if (_allDrivers.Count > 0) ApplyFilter();
    }
}
