namespace PCOptimizer.Models;

public enum SecurityStatus { Safe, Warning, Danger, Unknown }

public class SecurityCheckItem
{
    public string Key { get; set; } = "";
    public string Category { get; set; } = "";
    public string Title { get; set; } = "";
    public string Icon { get; set; } = "";
    public SecurityStatus Status { get; set; } = SecurityStatus.Unknown;
    public string Description { get; set; } = "";
    public string Detail { get; set; } = "";
    public string StatusText => Status switch
    {
        SecurityStatus.Safe => "안전",
        SecurityStatus.Warning => "주의",
        SecurityStatus.Danger => "위험",
        _ => "알 수 없음"
    };
}

public class NetworkConnectionInfo
{
    public string Protocol { get; set; } = "";
    public string LocalAddress { get; set; } = "";
    public string RemoteAddress { get; set; } = "";
    public string State { get; set; } = "";
    public int Pid { get; set; }
    public string ProcessName { get; set; } = "";
    public bool IsSuspicious { get; set; }
}
