namespace PCOptimizer.Models;

/// <summary>What SettingsService stores as JSON.</summary>
public class AppSettings
{
    public bool AutoStart { get; set; }
    public bool AutoOptimize { get; set; }
    public int AutoOptimizeIntervalMinutes { get; set; } = 30;
    public int OptimizationBonus { get; set; }
    public DateTime? LastOptimized { get; set; }
    /// <summary>Process names SmartFilter always treats as Essential.</summary>
    public List<string> Whitelist { get; set; } = new();
    public List<string> PingHosts { get; set; } = new() { "8.8.8.8", "1.1.1.1", "google.com", "naver.com" };
}
