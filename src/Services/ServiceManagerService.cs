using System.ServiceProcess;
using PCOptimizer.Models;

namespace PCOptimizer.Services;

/// <summary>
/// Windows 서비스 목록 및 중지/비활성화/활성화.
/// </summary>
public static class ServiceManagerService
{
    /// <summary>Services that are often switched off, by group; all others are "기타".</summary>
    private static readonly Dictionary<string, string> Categories = new(StringComparer.OrdinalIgnoreCase)
    {
        ["DiagTrack"] = "원격 분석", ["dmwappushservice"] = "원격 분석", ["WerSvc"] = "원격 분석",
        ["diagnosticshub.standardcollector.service"] = "원격 분석",
        ["XblAuthManager"] = "Xbox", ["XblGameSave"] = "Xbox", ["XboxNetApiSvc"] = "Xbox", ["XboxGipSvc"] = "Xbox",
        ["Spooler"] = "인쇄", ["PrintNotify"] = "인쇄", ["Fax"] = "인쇄",
        ["RemoteRegistry"] = "원격 접속", ["TermService"] = "원격 접속", ["SessionEnv"] = "원격 접속",
        ["UmRdpService"] = "원격 접속", ["RemoteAccess"] = "원격 접속",
    };

    /// <summary>Services Windows needs to run; they are listed but never changed.</summary>
    private static readonly HashSet<string> EssentialServices = new(StringComparer.OrdinalIgnoreCase)
    {
        "RpcSs", "RpcEptMapper", "DcomLaunch", "EventLog", "EventSystem", "Power", "PlugPlay", "LSM",
        "SamSs", "BrokerInfrastructure", "CoreMessagingRegistrar", "SystemEventsBroker", "Schedule",
        "ProfSvc", "UserManager", "Winmgmt", "CryptSvc", "Dhcp", "Dnscache", "nsi", "BFE", "mpssvc",
        "WinDefend", "gpsvc", "AudioEndpointBuilder", "Audiosrv", "Themes", "LanmanWorkstation",
    };

    public static List<ServiceItem> ListServices()
    {
        var list = new List<ServiceItem>();
        foreach (var sc in ServiceController.GetServices())
        {
            using (sc)
            {
                // A service removed or locked during the listing is left out.
                try
                {
                    list.Add(new ServiceItem
                    {
                        Name = sc.ServiceName,
                        DisplayName = sc.DisplayName,
                        Status = sc.Status switch
                        {
                            ServiceControllerStatus.Running => "실행 중",
                            ServiceControllerStatus.Stopped => "중지됨",
                            ServiceControllerStatus.Paused => "일시 중지됨",
                            _ => "변경 중",
                        },
                        StartType = sc.StartType switch
                        {
                            ServiceStartMode.Automatic => "자동",
                            ServiceStartMode.Disabled => "비활성화",
                            _ => "수동",
                        },
                        Category = Categories.GetValueOrDefault(sc.ServiceName, "기타"),
                        IsEssential = EssentialServices.Contains(sc.ServiceName),
                    });
                }
                catch { }
            }
        }
        return list.OrderBy(s => s.DisplayName).ToList();
    }

    public static (bool ok, string msg) StopService(string name)
    {
        if (EssentialServices.Contains(name)) return (false, "필수 서비스는 변경할 수 없습니다");
        try
        {
            using var sc = new ServiceController(name);
            if (sc.Status == ServiceControllerStatus.Stopped) return (true, "이미 중지되어 있습니다");
            if (!sc.CanStop) return (false, "중지할 수 없는 서비스입니다");
            sc.Stop();
            sc.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(15));
            return (true, "서비스를 중지했습니다");
        }
        catch (Exception ex) { return (false, "중지 실패 (관리자 권한이 필요할 수 있습니다): " + ex.Message); }
    }

    public static (bool ok, string msg) DisableService(string name)
        => SetStartType(name, "disabled", "시작 유형을 '비활성화'로 변경했습니다");

    /// <summary>An enabled service starts on demand (manual), not at boot.</summary>
    public static (bool ok, string msg) EnableService(string name)
        => SetStartType(name, "demand", "시작 유형을 '수동'으로 변경했습니다");

    private static (bool ok, string msg) SetStartType(string name, string mode, string done)
    {
        if (EssentialServices.Contains(name)) return (false, "필수 서비스는 변경할 수 없습니다");
        try
        {
            // sc config changes the service manager's record at once, so the next scan shows it.
            var (code, output) = SecurityFixService.RunCmd("sc", $"config \"{name}\" start= {mode}");
            if (code == 0) return (true, done);
            // Exit code 5 is ERROR_ACCESS_DENIED.
            return (false, code == 5 ? "관리자 권한이 필요합니다" : $"변경 실패 ({code}): {output.Trim()}");
        }
        catch (Exception ex) { return (false, "변경 실패: " + ex.Message); }
    }
}
