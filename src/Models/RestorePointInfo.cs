namespace PCOptimizer.Models;

public class RestorePointInfo
{
    public int SequenceNumber { get; set; }
    public string Description { get; set; } = "";
    public DateTime CreationTime { get; set; }
    public string Type { get; set; } = "";
    /// <summary>A time that was not parsed stays at DateTime.MinValue and shows as unknown.</summary>
    public string CreationTimeDisplay => CreationTime == DateTime.MinValue
        ? "알 수 없음"
        : CreationTime.ToString("yyyy-MM-dd HH:mm");
}
