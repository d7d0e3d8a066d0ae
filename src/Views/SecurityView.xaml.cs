/*
 * Runs a nine-step security check behind an animated progress overlay, then shows a score, status
 * counts and per-category cards, with single-item and bulk fixes. Scan_Click builds one row per
 * step and runs each SecurityService check in turn on a worker thread. It restyles that row from
 * the result and appends the result to _checkItems. DisplayResults reads only _checkItems and
 * rebuilds the whole result panel, so every path that changes the list ends by calling it: the
 * full scan, a single fix's re-check and the fix-all rescan. FixSingle_Click finds its item
 * through the Tag that CreateCheckCard puts on each fix button, and DrawScanRing and DrawRing turn
 * a 0–1 fraction into an arc on named Path elements.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using PCOptimizer.Models;
using PCOptimizer.Services;

namespace PCOptimizer.Views;

public partial class SecurityView : UserControl
{
    /// <summary>
    /// Stops Scan_Click from starting a second run while one is still awaiting, since an async void
    /// click handler can be entered again by another click before the first finishes.
    /// </summary>
    private bool _isScanning;
    /// <summary>
    /// Holds the results that DisplayResults renders, in scan order; the scan, the single-item
    /// re-check and the fix-all rescan all change this one list in place.
    /// </summary>
    private List<SecurityCheckItem> _checkItems = new();

    /// <summary>
    /// Frozen brushes are read-only, so one static instance can be shared by every SecurityView;
    /// the same RGB values are repeated as raw Colors in CreateCheckCard, so change both together.
    /// </summary>
    private static readonly SolidColorBrush AccentBrush = Freeze(new(Color.FromRgb(67, 97, 238)));
    private static readonly SolidColorBrush SuccessBrush = Freeze(new(Color.FromRgb(6, 214, 160)));
    private static readonly SolidColorBrush WarningBrush = Freeze(new(Color.FromRgb(255, 209, 102)));
    private static readonly SolidColorBrush DangerBrush = Freeze(new(Color.FromRgb(239, 71, 111)));
    private static readonly SolidColorBrush DimBrush = Freeze(new(Color.FromRgb(90, 106, 126)));
    private static readonly SolidColorBrush TextBrush = Freeze(new(Color.FromRgb(232, 232, 232)));
    /// <summary>
    /// Same RGB as SuccessBrush; only the scan ring uses it.
    /// </summary>
    private static readonly SolidColorBrush SecurityGreenBrush = Freeze(new(Color.FromRgb(6, 214, 160)));
    /// <summary>
    /// Freezes the brush in place and returns the same instance so it can be used inline in the
    /// static initializers above.
    /// </summary>
    private static SolidColorBrush Freeze(SolidColorBrush b) { b.Freeze(); return b; }

    public SecurityView()
    {
        InitializeComponent();
    }

    // ── 보안 검사 실행 (애니메이션 포함) ──
    private async void Scan_Click(object sender, RoutedEventArgs e)
    {
        // Works together with disabling ScanBtn below; both are restored only at the very end,
        // after DisplayResults has run.
        if (_isScanning) return;
        _isScanning = true;
        ScanBtn.IsEnabled = false;
        // Cleared before the run so results from an earlier scan never mix with this one; the loop
        // appends exactly one item per step.
        _checkItems.Clear();

        // 검사 단계 정의
        var steps = new[]
        {
            ("Windows Defender 상태", "defender"),
            ("방화벽 상태", "firewall"),
            ("UAC 설정", "uac"),
            ("Windows 업데이트", "update"),
            ("Hosts 파일 무결성", "hosts"),
            ("의심 프로세스 탐지", "processes"),
            ("네트워크 연결 모니터", "ports"),
            ("시스템 파일 무결성", "integrity"),
            ("계정 보안", "account"),
        };

        // 스텝 UI 초기화
        ScanStepsPanel.Children.Clear();
        // The three arrays run parallel to steps: index i holds the icon, label and status text of
        // step i, so a row can be restyled later without searching the panel.
        var stepTexts = new TextBlock[steps.Length];
        var stepIcons = new TextBlock[steps.Length];
        var stepStatuses = new TextBlock[steps.Length];

        for (int i = 0; i < steps.Length; i++)
        {
            // In a DockPanel the last child fills the remaining width, so the status text is
            // docked right and added before the label, which is added last and takes the rest.
            var row = new DockPanel { Margin = new Thickness(0, 3, 0, 3) };

            // White at alpha 18 of 255 gives a faint circle behind the step icon.
            var iconBg = new Border
            {
                Width = 22, Height = 22, CornerRadius = new CornerRadius(11),
                Margin = new Thickness(0, 0, 10, 0),
                VerticalAlignment = VerticalAlignment.Center,
                Background = new SolidColorBrush(Color.FromArgb(18, 255, 255, 255))
            };
            stepIcons[i] = new TextBlock
            {
                Text = "○", FontFamily = new FontFamily("Segoe UI"), FontSize = 10,
                Foreground = DimBrush, HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
            iconBg.Child = stepIcons[i];
            row.Children.Add(iconBg);

            // Starts empty; it shows "검사 중..." while the step runs and the result's StatusText
            // afterwards.
            stepStatuses[i] = new TextBlock
            {
                Text = "", FontFamily = new FontFamily("맑은 고딕"), FontSize = 9,
                Foreground = DimBrush, VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Right
            };
            DockPanel.SetDock(stepStatuses[i], Dock.Right);
            row.Children.Add(stepStatuses[i]);

            stepTexts[i] = new TextBlock
            {
                Text = steps[i].Item1,
                FontFamily = new FontFamily("맑은 고딕"), FontSize = 12,
                Foreground = DimBrush, VerticalAlignment = VerticalAlignment.Center
            };
            row.Children.Add(stepTexts[i]);

            ScanStepsPanel.Children.Add(row);
        }

        // The overlay appears only after every row exists, so all steps show up together in their
        // pending state.
        ScanOverlay.Visibility = Visibility.Visible;

        // 각 단계별 검사 실행
        for (int i = 0; i < steps.Length; i++)
        {
            // 진행률
            int pct = (int)((float)i / steps.Length * 100);
            // The percentage counts the steps finished before this one: with 9 steps, i = 3 gives
            // (int)(3 / 9 * 100) = 33, so the first step shows 0% and the last shows 88%; 100% is
            // set only after the loop.
            ScanPercent.Text = $"{pct}%";
            // Converts back to a fraction for the ring, e.g. 33 becomes 0.33.
            DrawScanRing(pct / 100f);

            // 현재 단계 표시
            ScanDetail.Text = $"{steps[i].Item1} 검사 중...";
            // The current step is marked in the accent colour before its check starts, so the user
            // can see which step is running while the worker thread is busy.
            stepIcons[i].Text = "●";
            stepIcons[i].Foreground = AccentBrush;
            stepTexts[i].Foreground = TextBrush;
            stepTexts[i].FontWeight = FontWeights.SemiBold;
            stepStatuses[i].Text = "검사 중...";
            stepStatuses[i].Foreground = AccentBrush;

            // 실제 검사 실행 (백그라운드)
            int idx = i;
            // The check runs on a thread-pool thread to keep the UI responsive, and the await
            // resumes on the UI thread, so the row updates below can touch controls directly; idx
            // is a fixed copy of the loop variable for the lambda.
            var result = await Task.Run(() =>
            {
                // A key with no case here yields a bare item whose only set property is Status =
                // Unknown, which is later shown as "?" in the dim colour.
                return steps[idx].Item2 switch
                {
                    "defender" => SecurityService.CheckWindowsDefender(),
                    "firewall" => SecurityService.CheckFirewall(),
                    "uac" => SecurityService.CheckUac(),
                    "update" => SecurityService.CheckWindowsUpdate(),
                    "hosts" => SecurityService.CheckHostsFile(),
                    "processes" => SecurityService.CheckSuspiciousProcesses(),
                    "signatures" => SecurityService.CheckStartupSignatures(),
                    "ports" => SecurityService.CheckOpenPorts(),
                    "integrity" => SecurityService.CheckSystemIntegrity(),
                    "account" => SecurityService.CheckPasswordPolicy(),
                    _ => new SecurityCheckItem { Status = SecurityStatus.Unknown },
                };
            });

            // Appended in step order, so _checkItems follows the order of the steps array.
            _checkItems.Add(result);

            // 결과 표시 업데이트
            var resultColor = result.Status switch
            {
                SecurityStatus.Safe => SuccessBrush,
                SecurityStatus.Warning => WarningBrush,
                SecurityStatus.Danger => DangerBrush,
                _ => DimBrush
            };
            // Any status other than Safe, Warning or Danger gets "?" and DimBrush.
            stepIcons[i].Text = result.Status switch
            {
                SecurityStatus.Safe => "✓",
                SecurityStatus.Warning => "!",
                SecurityStatus.Danger => "✕",
                _ => "?"
            };
            stepIcons[i].Foreground = resultColor;
            stepTexts[i].Foreground = resultColor;
            stepStatuses[i].Text = result.StatusText;
            stepStatuses[i].Foreground = resultColor;

            // 각 항목 사이 잠깐 대기 (시각적 효과)
            await Task.Delay(100);
        }

        // 100% 완료
        ScanPercent.Text = "100%";
        // 0.999 rather than 1, because a full turn would put the arc's end on its start point and
        // draw nothing; DrawScanRing clamps to this value anyway.
        DrawScanRing(0.999f);
        ScanDetail.Text = "검사 완료!";

        // The half-second pause keeps 100% on screen before the overlay hides.
        await Task.Delay(500);
        ScanOverlay.Visibility = Visibility.Collapsed;

        // 결과 표시
        DisplayResults();
        // The button and the flag are restored together, only after the results have been drawn.
        ScanBtn.IsEnabled = true;
        _isScanning = false;
    }

    // ── 결과 표시 ──
    private void DisplayResults()
    {
        // Only this score chooses the colour, headline and description below; the individual item
        // statuses do not.
        int score = SecurityService.CalculateSecurityScore(_checkItems);

        // 점수
        ScoreText.Text = $"{score}";
        // Bands: 80 and above is green, 50–79 yellow, below 50 red; for example, 65 gives
        // WarningBrush and the middle headline and description.
        var scoreColor = score >= 80 ? SuccessBrush : score >= 50 ? WarningBrush : DangerBrush;
        ScoreText.Foreground = scoreColor;
        // The score becomes a fraction of the ring, e.g. 65 gives 0.65; DrawRing clamps 0 and 100
        // so the arc stays visible.
        DrawScoreRing(score / 100f, scoreColor);

        ScoreLabel.Text = score >= 80 ? "시스템이 안전합니다"
            : score >= 50 ? "일부 보안 항목에 주의가 필요합니다"
            : "보안 위험이 감지되었습니다";
        ScoreDesc.Text = score >= 80
            ? "모든 주요 보안 기능이 정상 동작하고 있습니다"
            : score >= 50
            ? "아래 항목을 확인하여 보안 수준을 높이세요"
            : "즉시 조치가 필요한 보안 항목이 있습니다";

        // 뱃지
        int safeCount = _checkItems.Count(i => i.Status == SecurityStatus.Safe);
        int warnCount = _checkItems.Count(i => i.Status == SecurityStatus.Warning);
        int dangerCount = _checkItems.Count(i => i.Status == SecurityStatus.Danger);
        // Unknown items fall into none of the three badges, so the three counts can add up to less
        // than _checkItems.Count.
        SafeCount.Text = $"{safeCount}";
        WarnCount.Text = $"{warnCount}";
        DangerCount.Text = $"{dangerCount}";

        // Defender 뱃지
        var defItem = _checkItems.FirstOrDefault(i => i.Key == "defender");
        // If no item has Key "defender", the badge keeps its earlier text; any status other than
        // Safe, Warning included, shows the danger text in red.
        if (defItem != null)
        {
            DefenderBadge.Text = defItem.Status == SecurityStatus.Safe ? "✓ Defender 활성" : "✕ Defender 확인 필요";
            DefenderBadge.Foreground = defItem.Status == SecurityStatus.Safe ? SuccessBrush : DangerBrush;
        }

        // 항목 리스트
        CheckItemsPanel.Children.Clear();
        // The header count includes every item, Unknown ones too.
        SectionHeader.Text = $"보안 검사 결과 ({_checkItems.Count}개 항목)";
        SectionHeader.Visibility = Visibility.Visible;

        // GroupBy keeps groups in the order each Category first appears, and items within a group
        // in list order, so the cards follow scan order inside each category.
        var groups = _checkItems.GroupBy(i => i.Category).ToList();
        foreach (var grp in groups)
        {
            // 그룹 헤더
            var catIcon = grp.Key switch
            {
                "바이러스 보호" => "🛡",
                "네트워크 보호" => "🌐",
                "시스템 보호" => "🔒",
                "프로세스 보호" => "⚡",
                "시작프로그램 보호" => "🚀",
                "계정 보호" => "👤",
                _ => "📋",
            };
            // Category strings not listed above get the generic 📋 icon; the header shows the
            // Category text as is.
            CheckItemsPanel.Children.Add(new TextBlock
            {
                Text = $" {catIcon} {grp.Key}",
                FontFamily = new FontFamily("맑은 고딕"), FontSize = 13, FontWeight = FontWeights.Bold,
                Foreground = TextBrush, Margin = new Thickness(0, 14, 0, 6)
            });

            foreach (var item in grp)
            {
                CheckItemsPanel.Children.Add(CreateCheckCard(item));
            }
        }

        // The time is the local clock at the moment of redraw, not the time the scan finished.
        StatusText.Text = $"마지막 검사: {DateTime.Now:HH:mm:ss} | 보안 점수: {score}/100";

        // 전체 해결 버튼 표시
        int fixableCount = _checkItems.Count(i => SecurityFixService.CanFix(i));
        // Recomputed on every redraw, so the Fix All button hides as soon as no item passes
        // SecurityFixService.CanFix.
        FixAllBtn.Visibility = fixableCount > 0 ? Visibility.Visible : Visibility.Collapsed;
    }

    // ── 항목 카드 ──
    private Border CreateCheckCard(SecurityCheckItem item)
    {
        // The four switches map the status to a brush, an icon, a tinted background and a solid
        // bar colour; every unlisted status falls back to grey. The card uses "⚠" where the scan
        // rows use "!".
        var statusColor = item.Status switch
        {
            SecurityStatus.Safe => SuccessBrush,
            SecurityStatus.Warning => WarningBrush,
            SecurityStatus.Danger => DangerBrush,
            _ => DimBrush
        };
        var statusIcon = item.Status switch
        {
            SecurityStatus.Safe => "✓",
            SecurityStatus.Warning => "⚠",
            SecurityStatus.Danger => "✕",
            _ => "?"
        };
        // Alpha 32 of 255 gives a light tint of the same colour used for the bar and the badge
        // text.
        var statusBg = item.Status switch // 투명도 적용된 배경
        {
            SecurityStatus.Safe => Color.FromArgb(32, 6, 214, 160),
            SecurityStatus.Warning => Color.FromArgb(32, 255, 209, 102),
            SecurityStatus.Danger => Color.FromArgb(32, 239, 71, 111),
            _ => Color.FromArgb(32, 136, 146, 160)
        };
        var statusBorder = item.Status switch
        {
            SecurityStatus.Safe => Color.FromRgb(6, 214, 160),
            SecurityStatus.Warning => Color.FromRgb(255, 209, 102),
            SecurityStatus.Danger => Color.FromRgb(239, 71, 111),
            _ => Color.FromRgb(90, 106, 126)
        };

        // The card is a Grid with a 4-pixel column for the colour bar and a star column holding a
        // DockPanel: buttons and badge on the right, icon on the left, text filling the middle.
        var card = new Border
        {
            CornerRadius = new CornerRadius(14),
            Padding = new Thickness(0),
            Margin = new Thickness(0, 0, 0, 4),
            ClipToBounds = true,
        };
        card.Background = new SolidColorBrush(Color.FromRgb(26, 35, 64));

        var grid = new Grid();
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(4) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

        // 왼쪽 컬러 바
        var colorBar = new Border
        {
            Background = new SolidColorBrush(statusBorder),
            CornerRadius = new CornerRadius(2, 0, 0, 2),
        };
        Grid.SetColumn(colorBar, 0);
        grid.Children.Add(colorBar);

        var inner = new DockPanel { Margin = new Thickness(14, 12, 14, 12) };

        // 버튼 영역 (수정 버튼 + 상태 뱃지)
        var btnPanel = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };

        // 해결 버튼 (해결 가능한 항목만)
        if (SecurityFixService.CanFix(item))
        {
            // Tag carries the item so FixSingle_Click can get it back from the sender;
            // FindResource throws if no "AccentBtn" style is reachable from this control.
            var fixBtn = new Button
            {
                Content = SecurityFixService.GetFixLabel(item),
                Style = (Style)FindResource("AccentBtn"),
                Padding = new Thickness(12, 5, 12, 5), FontSize = 11,
                Margin = new Thickness(0, 0, 8, 0), Tag = item
            };
            fixBtn.Click += FixSingle_Click;
            btnPanel.Children.Add(fixBtn);
        }

        var badge = new Border
        {
            CornerRadius = new CornerRadius(8), Padding = new Thickness(10, 4, 10, 4),
            Background = new SolidColorBrush(statusBg),
            VerticalAlignment = VerticalAlignment.Center
        };
        var badgeContent = new StackPanel { Orientation = Orientation.Horizontal };
        badgeContent.Children.Add(new TextBlock
        {
            Text = statusIcon, FontSize = 11, Foreground = statusColor,
            VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 4, 0)
        });
        badgeContent.Children.Add(new TextBlock
        {
            Text = item.StatusText, FontFamily = new FontFamily("맑은 고딕"),
            FontSize = 11, FontWeight = FontWeights.SemiBold, Foreground = statusColor,
            VerticalAlignment = VerticalAlignment.Center
        });
        badge.Child = badgeContent;
        btnPanel.Children.Add(badge);
        // Docked right and added first, so the text panel, added last, fills the space between the
        // icon and the badge.
        DockPanel.SetDock(btnPanel, Dock.Right);
        inner.Children.Add(btnPanel);

        // 아이콘
        var icon = item.Key switch
        {
            "defender" => "🛡", "firewall" => "🌐", "uac" => "🔐",
            "update" => "🔄", "hosts" => "📋", "processes" => "⚡",
            "signatures" => "🔏", "ports" => "📡", "integrity" => "🔒",
            "account" => "👤", _ => "📋"
        };
        // The icon background is the bar colour at alpha 18.
        var iconBg = new Border
        {
            Width = 32, Height = 32, CornerRadius = new CornerRadius(10),
            Background = new SolidColorBrush(Color.FromArgb(18, statusBorder.R, statusBorder.G, statusBorder.B)),
            Margin = new Thickness(0, 0, 12, 0), VerticalAlignment = VerticalAlignment.Center
        };
        iconBg.Child = new TextBlock
        {
            Text = icon, FontSize = 15, HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        };
        DockPanel.SetDock(iconBg, Dock.Left);
        inner.Children.Add(iconBg);

        var textPanel = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
        textPanel.Children.Add(new TextBlock
        {
            Text = item.Title, FontFamily = new FontFamily("맑은 고딕"), FontSize = 13,
            FontWeight = FontWeights.SemiBold, Foreground = TextBrush
        });
        textPanel.Children.Add(new TextBlock
        {
            Text = item.Description, FontFamily = new FontFamily("맑은 고딕"), FontSize = 11,
            Foreground = DimBrush, Margin = new Thickness(0, 2, 0, 0),
            TextWrapping = TextWrapping.Wrap
        });
        // The extra detail line is added only when Detail is non-empty, in a monospace font.
        if (!string.IsNullOrEmpty(item.Detail))
        {
            textPanel.Children.Add(new TextBlock
            {
                Text = item.Detail, FontFamily = new FontFamily("Consolas"), FontSize = 10,
                Foreground = new SolidColorBrush(Color.FromRgb(74, 85, 104)),
                Margin = new Thickness(0, 3, 0, 0), TextWrapping = TextWrapping.Wrap
            });
        }
        // Added last, so under DockPanel's last-child fill it takes the remaining width.
        inner.Children.Add(textPanel);

        Grid.SetColumn(inner, 1);
        grid.Children.Add(inner);
        card.Child = grid;
        return card;
    }

    // ── 개별 보안 항목 수정 ──
    private async void FixSingle_Click(object sender, RoutedEventArgs e)
    {
        // Returns silently unless the sender is a Button whose Tag holds a SecurityCheckItem.
        if (sender is not Button btn || btn.Tag is not SecurityCheckItem item) return;
        btn.IsEnabled = false;
        btn.Content = "처리 중...";

        // The fix runs on a worker thread and returns a success flag plus a message; the message
        // reaches StatusText at the end whether the fix succeeded or not.
        var (success, message) = await Task.Run(() => SecurityFixService.Fix(item));

        if (success)
        {
            btn.Content = "✓ 완료";
            btn.Background = SuccessBrush;
            // 해결 후 항목 재검사
            await Task.Delay(1000);
            // After a one-second pause that shows the success state, the item's own check runs
            // again; keys without a case here keep the existing item unchanged.
            var reChecked = await Task.Run(() =>
            {
                return item.Key switch
                {
                    "defender" => SecurityService.CheckWindowsDefender(),
                    "firewall" => SecurityService.CheckFirewall(),
                    "uac" => SecurityService.CheckUac(),
                    "update" => SecurityService.CheckWindowsUpdate(),
                    "hosts" => SecurityService.CheckHostsFile(),
                    "processes" => SecurityService.CheckSuspiciousProcesses(),
                    "integrity" => SecurityService.CheckSystemIntegrity(),
                    "account" => SecurityService.CheckPasswordPolicy(),
                    _ => item
                };
            });
            // Replaces the first entry with the same Key; if none matches, the list is left as it
            // is. DisplayResults still rebuilds every card, which discards this button too.
            int idx = _checkItems.FindIndex(i => i.Key == item.Key);
            if (idx >= 0) _checkItems[idx] = reChecked;
            DisplayResults();
        }
        else
        {
            // On failure the button is re-enabled so the fix can be tried again.
            btn.Content = "실패";
            btn.IsEnabled = true;
        }
        StatusText.Text = (success ? "✓" : "✕") + $" {message}";
    }

    // ── 전체 자동 해결 ──
    private async void FixAll_Click(object sender, RoutedEventArgs e)
    {
        // A snapshot of the fixable items is taken before any fix runs; the fixes then run one at
        // a time in list order, and a failure does not stop the loop.
        var fixable = _checkItems.Where(i => SecurityFixService.CanFix(i)).ToList();
        if (fixable.Count == 0) return;

        // Only FixAllBtn is disabled while this runs; the per-item fix buttons stay clickable.
        FixAllBtn.IsEnabled = false;
        int fixedCount = 0;
        int failed = 0;
        var messages = new List<string>();

        foreach (var item in fixable)
        {
            StatusText.Text = $"해결 중: {item.Title}...";

            var (success, message) = await Task.Run(() => SecurityFixService.Fix(item));
            if (success) { fixedCount++; messages.Add($"✓ {item.Title}"); }
            else { failed++; messages.Add($"✕ {item.Title}: {message}"); }

            // A 300 ms pause between fixes keeps each "해결 중" status readable.
            await Task.Delay(300);
        }

        StatusText.Text = $"전체 해결 완료: {fixedCount}개 성공, {failed}개 실패";

        // The 1.5-second pause keeps the success/failure summary visible before the rescan
        // replaces the status line.
        await Task.Delay(1500);

        // 전체 재검사
        _checkItems.Clear();
        // A full rescan through RunFullScan rather than the step loop, so there is no overlay or
        // progress; _checkItems is already empty while this awaits.
        var recheck = await Task.Run(() => SecurityService.RunFullScan());
        _checkItems.AddRange(recheck);
        DisplayResults();
        // DisplayResults has already set the button's visibility from the new items; this only
        // re-enables it.
        FixAllBtn.IsEnabled = true;
    }

    // ── 점수 링 ──
    private void DrawScoreRing(float frac, SolidColorBrush stroke)
    {
        // Centre (90, 90) and radius 76 in the score Paths' own coordinate space; the glow path
        // shares the same geometry and stroke.
        DrawRing(ScoreArc, ScoreGlow, frac, stroke, 90, 90, 76);
    }

    private void DrawScanRing(float frac)
    {
        // The clamp keeps the start and end points apart: a fraction of 0 or 1 puts the end on the
        // start point, where an arc draws nothing.
        frac = Math.Clamp(frac, 0.001f, 0.999f);
        double cx = 75, cy = 75, r = 61;
        // −π/2 is the top of the circle because screen y grows downward; the arc then runs
        // clockwise from there.
        double startAngle = -Math.PI / 2;
        // For example, frac 0.25 gives an end angle of 0, which is the point (cx + r, cy) on the
        // right side.
        double endAngle = startAngle + 2 * Math.PI * frac;

        var fig = new PathFigure
        {
            StartPoint = new Point(cx + r * Math.Cos(startAngle), cy + r * Math.Sin(startAngle)),
            IsClosed = false
        };
        // IsLargeArc must be true past one half, because WPF otherwise draws the shorter of the
        // two arcs between the points; at 0.75 you would get only the missing quarter.
        fig.Segments.Add(new ArcSegment
        {
            Point = new Point(cx + r * Math.Cos(endAngle), cy + r * Math.Sin(endAngle)),
            Size = new Size(r, r), IsLargeArc = frac > 0.5,
            SweepDirection = SweepDirection.Clockwise, IsStroked = true
        });
        var geom = new PathGeometry();
        geom.Figures.Add(fig);
        // The same geometry object is given to both the arc and its glow, so the two always match.
        ScanArc.Data = geom;
        ScanArc.Stroke = SecurityGreenBrush;
        ScanGlow.Data = geom;
        ScanGlow.Stroke = SecurityGreenBrush;
    }

    private void DrawRing(System.Windows.Shapes.Path arc, System.Windows.Shapes.Path? glow,
                           float frac, SolidColorBrush stroke, double cx, double cy, double r)
    {
        // Same arc math as DrawScanRing, with the centre, radius and stroke passed in; the glow
        // path is optional.
        frac = Math.Clamp(frac, 0.001f, 0.999f);
        double startAngle = -Math.PI / 2;
        double endAngle = startAngle + 2 * Math.PI * frac;

        var fig = new PathFigure
        {
            StartPoint = new Point(cx + r * Math.Cos(startAngle), cy + r * Math.Sin(startAngle)),
            IsClosed = false
        };
        fig.Segments.Add(new ArcSegment
        {
            Point = new Point(cx + r * Math.Cos(endAngle), cy + r * Math.Sin(endAngle)),
            Size = new Size(r, r), IsLargeArc = frac > 0.5,
            SweepDirection = SweepDirection.Clockwise, IsStroked = true
        });
        var geom = new PathGeometry();
        geom.Figures.Add(fig);
        arc.Data = geom;
        arc.Stroke = stroke;
        // With a null glow, only the main arc is updated.
        if (glow != null) { glow.Data = geom; glow.Stroke = stroke; }
    }
}
