namespace PCOptimizer.Helpers;

public static class FormatHelper
{
    /// <summary>
    /// Binary units: 512 gives "512 B", 1536 "1.5 KB", 5242880 "5.0 MB"; gigabytes get two
    /// decimals.
    /// </summary>
    public static string FormatBytes(long bytes) => bytes switch
    {
        < 1024 => $"{bytes} B",
        < 1024 * 1024 => $"{bytes / 1024.0:F1} KB",
        < 1024L * 1024 * 1024 => $"{bytes / (1024.0 * 1024):F1} MB",
        _ => $"{bytes / (1024.0 * 1024 * 1024):F2} GB"
    };
}
