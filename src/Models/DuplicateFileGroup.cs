using PCOptimizer.Helpers;

namespace PCOptimizer.Models;

public class DuplicateFileGroup
{
    public string Hash { get; set; } = "";
    public long FileSize { get; set; }
    public List<DuplicateFileEntry> Files { get; set; } = new();
    public int Count => Files.Count;
    public string SizeDisplay => FormatHelper.FormatBytes(FileSize);
    /// <summary>Every copy but one is wasted space.</summary>
    public string WastedDisplay => FormatHelper.FormatBytes(FileSize * (Count - 1));
}

public class DuplicateFileEntry
{
    public string FullPath { get; set; } = "";
    public string FileName { get; set; } = "";
    public string Directory { get; set; } = "";
    public DateTime LastModified { get; set; }
    public bool IsOriginal { get; set; }
    public bool IsSelected { get; set; }
}
