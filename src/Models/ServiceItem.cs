namespace PCOptimizer.Models;

public class ServiceItem
{
    public string Name { get; set; } = "";
    public string DisplayName { get; set; } = "";
    /// <summary>"실행 중" when running.</summary>
    public string Status { get; set; } = "";
    /// <summary>"자동", "수동" or "비활성화".</summary>
    public string StartType { get; set; } = "";
    /// <summary>"기타" unless the service is in one of the known groups.</summary>
    public string Category { get; set; } = "";
    public bool IsEssential { get; set; }
}
