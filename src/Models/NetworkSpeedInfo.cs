namespace PCOptimizer.Models;

public class NetworkSpeedInfo
{
    public bool IsConnected { get; set; }
    public string AdapterName { get; set; } = "";
    public string MacAddress { get; set; } = "";
    public string IpAddress { get; set; } = "";
    public long BytesSent { get; set; }
    public long BytesReceived { get; set; }
    /// <summary>Bytes per second since the previous reading.</summary>
    public long UploadSpeed { get; set; }
    public long DownloadSpeed { get; set; }
}

public class PingResult
{
    public string Host { get; set; } = "";
    public bool Success { get; set; }
    public long RoundtripMs { get; set; }
    public string Status { get; set; } = "";
}
