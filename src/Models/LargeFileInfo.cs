namespace PCOptimizer.Models;

public class LargeFileInfo
{
    public string FullPath { get; set; } = "";
    public string FileName { get; set; } = "";
    public string Directory { get; set; } = "";
    public long Size { get; set; }
    public DateTime LastModified { get; set; }
    public string Extension { get; set; } = "";
    public bool IsSelected { get; set; }
}
