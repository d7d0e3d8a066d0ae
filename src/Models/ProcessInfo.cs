namespace PCOptimizer.Models;

/// <summary>Essential: never ended; Caution: unknown, ended only by hand; Safe: may be ended.</summary>
public enum ProcessClassification { Essential, Caution, Safe }

public class ProcessInfo
{
    public int Pid { get; set; }
    public string Name { get; set; } = "";
    public long MemoryBytes { get; set; }
    public ProcessClassification Classification { get; set; }
    public bool HasWindow { get; set; }
    public bool IsUserSession { get; set; }
    public bool IsSelected { get; set; }
}
