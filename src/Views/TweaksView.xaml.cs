/*
 * Builds the tweak list in code each time the control loads. Tweaks from SystemTweakService are
 * grouped under a header whenever their Category changes. Each tweak gets a card with either a run
 * button or a checkbox whose Tag holds the tweak key. Checkbox changes apply or revert the tweak
 * off the UI thread, and run buttons apply it. Both report through the shared result banner.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using PCOptimizer.Services;

namespace PCOptimizer.Views;

public partial class TweaksView : UserControl
{
    public TweaksView()
    {
        InitializeComponent();
        // Loaded can fire again when the control re-enters the visual tree, so the list is rebuilt
        // each time.
        Loaded += (_, _) => LoadTweaks();
    }

    private void LoadTweaks()
    {
        // Clearing first keeps a repeated load from duplicating every header and card.
        TweakPanel.Children.Clear();
        var tweaks = SystemTweakService.GetTweaks();
        string lastCat = "";

        var catIcons = new Dictionary<string, string>
        {
            ["시각 효과"] = "🎨", ["시스템 성능"] = "⚡",
            ["전원 설정"] = "🔋", ["네트워크"] = "🌐"
        };

        foreach (var t in tweaks)
        {
            // A header is emitted only when the category changes, so tweaks must arrive grouped;
            // an order of A, B, A produces three headers.
            if (t.Category != lastCat)
            {
                lastCat = t.Category;
                // Categories missing from the icon table get the gear icon.
                var icon = catIcons.GetValueOrDefault(lastCat, "⚙️");
                var header = new TextBlock
                {
                    Text = $" {icon} {lastCat}",
                    FontFamily = new FontFamily("맑은 고딕"),
                    FontSize = 14, FontWeight = FontWeights.Bold,
                    Foreground = (System.Windows.Media.Brush)FindResource("TextPrimary"),
                    Margin = new Thickness(0, 16, 0, 8)
                };
                TweakPanel.Children.Add(header);
            }

            var card = new Border
            {
                Background = (System.Windows.Media.Brush)FindResource("BgCard"),
                CornerRadius = new CornerRadius(10),
                Padding = new Thickness(16, 10, 16, 10),
                Margin = new Thickness(0, 0, 0, 4)
            };

            var dock = new DockPanel();

            // OneShot tweaks get a button that only ever applies; the rest get a checkbox
            // reflecting whether the tweak is applied.
            if (t.OneShot)
            {
                var btn = new Button
                {
                    Content = "실행",
                    Style = (Style)FindResource("InfoBtn"),
                    Padding = new Thickness(16, 6, 16, 6),
                    FontSize = 12,
                    Tag = t.Key
                };
                btn.Click += OneShotClick;
                // Docked right before the text panel is added, so the text panel, added last,
                // fills the remaining width.
                DockPanel.SetDock(btn, Dock.Right);
                dock.Children.Add(btn);
            }
            else
            {
                // IsChecked is set before the handlers are attached, so building the list does not
                // fire ToggleTweak.
                var cb = new CheckBox
                {
                    IsChecked = t.Applied,
                    VerticalAlignment = VerticalAlignment.Center,
                    Tag = t.Key
                };
                cb.Checked += ToggleTweak;
                cb.Unchecked += ToggleTweak;
                DockPanel.SetDock(cb, Dock.Right);
                dock.Children.Add(cb);
            }

            var textPanel = new StackPanel();
            textPanel.Children.Add(new TextBlock
            {
                Text = t.Label,
                FontFamily = new FontFamily("맑은 고딕"),
                FontSize = 13, FontWeight = FontWeights.SemiBold,
                Foreground = (System.Windows.Media.Brush)FindResource("TextPrimary")
            });
            textPanel.Children.Add(new TextBlock
            {
                Text = t.Description,
                FontFamily = new FontFamily("맑은 고딕"),
                FontSize = 11,
                Foreground = (System.Windows.Media.Brush)FindResource("TextSecondary")
            });
            dock.Children.Add(textPanel);

            card.Child = dock;
            TweakPanel.Children.Add(card);
        }
    }

    private async void ToggleTweak(object sender, RoutedEventArgs e)
    {
        if (sender is not CheckBox cb || cb.Tag is not string key) return;
        // IsChecked is nullable, and only true counts as apply, so an indeterminate state reverts.
        bool apply = cb.IsChecked == true;

        var (ok, msg) = await Task.Run(() =>
            apply ? SystemTweakService.ApplyTweak(key) : SystemTweakService.RevertTweak(key));

        // On failure the checkbox goes back to its old state, without applying or reverting again.
        if (!ok)
        {
            cb.Checked -= ToggleTweak;
            cb.Unchecked -= ToggleTweak;
            // If applying fails after the user checks the box, it is set back to unchecked, and
            // the detached handlers keep RevertTweak from running.
            cb.IsChecked = !apply;
            cb.Checked += ToggleTweak;
            cb.Unchecked += ToggleTweak;
        }

        string action = apply ? "적용" : "복원";
        // The action word follows the requested direction, so a failed revert shows only the
        // failure text.
        ResultText.Text = ok ? $"설정 {action} 완료: {msg}" : $"실패: {msg}";
        ResultText.Foreground = ok ? (System.Windows.Media.Brush)FindResource("Success") : (System.Windows.Media.Brush)FindResource("Danger");
        ResultBanner.Visibility = Visibility.Visible;
    }

    private async void OneShotClick(object sender, RoutedEventArgs e)
    {
        if (sender is not Button btn || btn.Tag is not string key) return;

        // The button stays enabled afterwards, so the same tweak can be run again.
        var (ok, msg) = await Task.Run(() => SystemTweakService.ApplyTweak(key));
        ResultText.Text = ok ? $"실행 완료: {msg}" : $"실패: {msg}";
        ResultText.Foreground = ok ? (System.Windows.Media.Brush)FindResource("Success") : (System.Windows.Media.Brush)FindResource("Danger");
        ResultBanner.Visibility = Visibility.Visible;
    }
}
