namespace PCOptimizer.Models;

public class CleanupCategory
{
    public string Key { get; set; } = "";
    public string Label { get; set; } = "";
    public bool IsSelected { get; set; } = true;
    /// <summary>Cleaned by its own call (the recycle bin), not through Files.</summary>
    public bool IsSpecial { get; set; }
    public List<string> Files { get; set; } = new();
    public long TotalSize { get; set; }
    public int FileCount { get; set; }
}
