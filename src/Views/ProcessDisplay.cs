/*
 * Wraps one process's id, name, memory and classification for display, turning the memory count
 * into formatted text and the classification into a label, an icon and a colour brush.
 */
using System.Windows.Media;
using PCOptimizer.Helpers;
using PCOptimizer.Models;

namespace PCOptimizer.Views;

public class ProcessDisplay
{
    public int Pid { get; set; }
    public long MemoryBytes { get; set; }
    public string MemoryDisplay => FormatHelper.FormatBytes(MemoryBytes);
    public ProcessClassification Classification { get; set; }

    public string ClassificationDisplay => Classification switch
    {
        ProcessClassification.Essential => "필수",
        ProcessClassification.Caution => "주의",
        ProcessClassification.Safe => "안전",
        _ => ""
    };

    public string StatusIcon => Classification switch
    {
        ProcessClassification.Essential => "🔒",
        ProcessClassification.Caution => "⚠\uFE0F",
        ProcessClassification.Safe => "✅",
        _ => ""
    };

    /// <summary>
    /// A new brush is created on every read; a classification outside the three listed falls back
    /// to gray, just as the label and icon fall back to empty text.
    /// </summary>
    public Brush ClassificationColor => Classification switch
    {
        ProcessClassification.Essential => new SolidColorBrush(Color.FromRgb(239, 71, 111)),
        ProcessClassification.Caution => new SolidColorBrush(Color.FromRgb(255, 209, 102)),
        ProcessClassification.Safe => new SolidColorBrush(Color.FromRgb(6, 214, 160)),
        _ => Brushes.Gray
    };

    public string Name { get; set; } = "";
}
