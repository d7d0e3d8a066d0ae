/*
 * Reports on the first network adapter that is up and is neither loopback nor tunnel, and offers
 * ping, TCP connection and listener queries and a public IP lookup. Transfer speed comes from the
 * adapter's byte counters compared with the counters saved by the previous call in static fields,
 * so speeds appear only from the second call on. Every method catches its own failures and returns
 * a default value or a failure message instead of throwing.
 */
using System.Net.NetworkInformation;

namespace PCOptimizer.Services;

public static class NetworkMonitorService
{
    /// <summary>
    /// Counters and the TickCount64 value from the last successful read; a timestamp of 0 means no
    /// baseline has been taken yet.
    /// </summary>
    private static long _prevSent, _prevRecv, _prevTimestamp;

    /// <summary>네트워크 속도 및 IP 정보 조회</summary>
    public static Models.NetworkSpeedInfo GetNetworkSpeed()
    {
        var info = new Models.NetworkSpeedInfo();
        try
        {
            // The first match in GetAllNetworkInterfaces order decides the adapter, so on machines
            // with several active adapters the chosen one follows that order.
            var adapter = NetworkInterface.GetAllNetworkInterfaces()
                .FirstOrDefault(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback && n.NetworkInterfaceType != NetworkInterfaceType.Tunnel);

            if (adapter == null) { info.IsConnected = false; return info; }

            info.IsConnected = true;
            info.AdapterName = adapter.Name;
            info.MacAddress  = adapter.GetPhysicalAddress().ToString();

            var ipProps = adapter.GetIPProperties();
            var ipv4    = ipProps.UnicastAddresses.FirstOrDefault(a => a.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork);
            info.IpAddress = ipv4?.Address.ToString() ?? "N/A";

            var stats    = adapter.GetIPStatistics();
            var sent     = stats.BytesSent;
            var recv     = stats.BytesReceived;
            var now      = Environment.TickCount64;

            info.BytesSent     = sent;
            info.BytesReceived = recv;

            // Speeds are left unset until a baseline exists. Example: 2,000,000 more bytes
            // received over 2000 ms gives deltaSec 2.0 and a DownloadSpeed of 1,000,000 bytes per
            // second.
            if (_prevTimestamp > 0)
            {
                var deltaSec = (now - _prevTimestamp) / 1000.0;
                if (deltaSec > 0)
                {
                    info.UploadSpeed   = (long)((sent - _prevSent) / deltaSec);
                    info.DownloadSpeed = (long)((recv - _prevRecv) / deltaSec);
                }
            }
            // The baseline is saved on every successful read, including the first, so each call
            // measures against the call before it.
            _prevSent = sent; _prevRecv = recv; _prevTimestamp = now;
        }
        catch { }
        return info;
    }

    /// <summary>핑 테스트</summary>
    public static Models.PingResult DoPing(string host)
    {
        var result = new Models.PingResult { Host = host };
        try
        {
            using var ping  = new Ping();
            // Send blocks the caller for up to 3000 ms per host.
            var reply       = ping.Send(host, timeout: 3000);
            result.Success  = reply.Status == IPStatus.Success;
            result.RoundtripMs = reply.RoundtripTime;
            result.Status   = reply.Status == IPStatus.Success ? "성공" : reply.Status.ToString();
        }
        catch (Exception ex)
        {
            result.Success = false;
            // Uses the inner exception's message when one exists, otherwise the outer one.
            result.Status  = "실패: " + (ex.InnerException?.Message ?? ex.Message);
        }
        return result;
    }

    /// <summary>여러 호스트 핑</summary>
    public static List<Models.PingResult> PingMultiple() =>
        SettingsService.Current.PingHosts
            .Select(DoPing).ToList();

    /// <summary>활성 연결 수</summary>
    public static int GetActiveConnectionCount()
    {
        // A failure also returns 0, so it cannot be told apart from having no connections.
        try { return IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpConnections().Length; }
        catch { return 0; }
    }

    /// <summary>리스닝 포트 목록</summary>
    public static List<int> GetListeningPorts()
    {
        try
        {
            // Ports come out sorted ascending, and duplicates are kept, for example the same port
            // listening on both IPv4 and IPv6.
            return IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners()
                .Select(e => e.Port).OrderBy(p => p).ToList();
        }
        catch { return new(); }
    }

    /// <summary>공인 IP (ipify)</summary>
    public static string GetPublicIp()
    {
        try
        {
            using var http = new System.Net.Http.HttpClient { Timeout = TimeSpan.FromSeconds(5) };
            // Blocks on .Result for at most the 5-second timeout, and trims whitespace from the
            // response body.
            return http.GetStringAsync("https://api.ipify.org").Result.Trim();
        }
        catch { return "확인 불가"; }
    }
}
