namespace PCOptimizer.Models;

public class StartupItem
{
    public string Name { get; set; } = "";
    public string Command { get; set; } = "";
    /// <summary>Where the entry came from, shown as a badge.</summary>
    public string Source { get; set; } = "";
    /// <summary>"높음", "보통" or "낮음".</summary>
    public string Impact { get; set; } = "";
    public bool Enabled { get; set; }
    /// <summary>HKLM rather than HKCU.</summary>
    public bool IsMachine { get; set; }
    /// <summary>A file in the Startup folder rather than a Run value.</summary>
    public bool IsFolder { get; set; }
    /// <summary>The Run value name, or the file name in the Startup folder.</summary>
    public string ValueName { get; set; } = "";
}
