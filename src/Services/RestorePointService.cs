/*
 * Reads and creates Windows System Restore points and checks related system state.
 * ListRestorePoints queries the WMI SystemRestore class, CreateRestorePoint runs PowerShell's
 * Checkpoint-Computer, IsSystemRestoreEnabled reads a registry value, and GetDiskUsage parses
 * vssadmin output. Each method returns an empty list, false or a message on error instead of
 * throwing.
 */
using System.Management;
using Microsoft.Win32;
using PCOptimizer.Models;

namespace PCOptimizer.Services;

public static class RestorePointService
{
    /// <summary>저장된 시스템 복원 지점 목록 조회</summary>
    public static List<RestorePointInfo> ListRestorePoints()
    {
        var list = new List<RestorePointInfo>();
        try
        {
            using var searcher = new ManagementObjectSearcher(
                @"root\default", "SELECT * FROM SystemRestore");
            foreach (ManagementObject obj in searcher.Get())
            {
                var rp = new RestorePointInfo
                {
                    SequenceNumber = Convert.ToInt32(obj["SequenceNumber"]),
                    Description    = obj["Description"]?.ToString() ?? "",
                };
                var creationText = obj["CreationTime"]?.ToString() ?? "";
                // CreationTime is a WMI DMTF date string; shorter strings are skipped, leaving the
                // property at its default, and a failed parse sets DateTime.MinValue.
                if (creationText.Length >= 14)
                {
                    try { rp.CreationTime = ManagementDateTimeConverter.ToDateTime(creationText); }
                    catch { rp.CreationTime = DateTime.MinValue; }
                }
                // Known type codes map to labels; any other code shows its number, so 5 becomes
                // "기타 (5)".
                var typeVal = Convert.ToInt32(obj["RestorePointType"]);
                rp.Type = typeVal switch
                {
                    0  => "응용 프로그램 설치",
                    1  => "응용 프로그램 제거",
                    6  => "복원",
                    7  => "체크포인트",
                    10 => "장치 드라이버 설치",
                    12 => "수동 체크포인트",
                    13 => "Windows 업데이트",
                    _  => $"기타 ({typeVal})",
                };
                list.Add(rp);
            }
        }
        catch { }
        // Newest first; points whose time is DateTime.MinValue sort last.
        return list.OrderByDescending(p => p.CreationTime).ToList();
    }

    /// <summary>수동 복원 지점 생성</summary>
    public static (bool Success, string Message) CreateRestorePoint(string description)
    {
        try
        {
            var startInfo = new System.Diagnostics.ProcessStartInfo(
                "powershell",
                "-NoProfile -Command \"Checkpoint-Computer -Description $env:RESTORE_POINT_DESCRIPTION -RestorePointType 'MODIFY_SETTINGS'\"")
            {
                CreateNoWindow         = true,
                RedirectStandardOutput = true,
                RedirectStandardError  = true,
                UseShellExecute        = false,
            };
            // The description reaches PowerShell through an environment variable rather than the
            // command text, so quotes inside it cannot change the command.
            startInfo.Environment["RESTORE_POINT_DESCRIPTION"] = description;
            using var proc = System.Diagnostics.Process.Start(startInfo);
            if (proc == null) return (false, "프로세스 시작 실패");
            // Standard error is read to the end before waiting, so the child cannot stall on a
            // full error pipe.
            var error = proc.StandardError.ReadToEnd();
            // If the process is still running after 60 s, reading ExitCode throws and the catch
            // returns the error message.
            proc.WaitForExit(60000);
            if (proc.ExitCode == 0)
                return (true, "복원 지점이 생성되었습니다");
            // Error text containing "frequency" is reported as the creation-frequency limit.
            if (error.Contains("frequency"))
                return (false, "24시간 내 이미 복원 지점이 생성되었습니다. 레지스트리 제한으로 더 생성할 수 없습니다.");
            return (false, $"생성 실패: {(string.IsNullOrEmpty(error) ? "관리자 권한이 필요합니다" : error.Trim())}");
        }
        catch (Exception ex)
        {
            return (false, $"오류: {ex.Message}");
        }
    }

    /// <summary>시스템 복원 사용 여부 확인</summary>
    public static bool IsSystemRestoreEnabled()
    {
        try
        {
            using var key = Registry.LocalMachine.OpenSubKey(
                @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\SystemRestore");
            // A missing key or value defaults to 1, meaning enabled, and only 0 means disabled; a
            // value that is not an int makes the cast throw, so the result is false.
            var val = (int)(key?.GetValue("RPSessionInterval") ?? 1);
            return val != 0;
        }
        catch { return false; }
    }

    /// <summary>볼륨 섀도 복사 저장소 상태 조회</summary>
    public static string GetDiskUsage()
    {
        try
        {
            var startInfo = new System.Diagnostics.ProcessStartInfo(
                "vssadmin", "list shadowstorage")
            {
                CreateNoWindow         = true,
                RedirectStandardOutput = true,
                UseShellExecute        = false,
            };
            using var proc = System.Diagnostics.Process.Start(startInfo);
            if (proc == null) return "확인 불가";
            var output = proc.StandardOutput.ReadToEnd();
            proc.WaitForExit(5000);
            // Takes the text between the first colon and the first parenthesis on the matching
            // line: "Used Shadow Copy Storage space: 1.2 GB (3%)" gives "1.2 GB".
            var lines = output.Split('\n');
            foreach (var line in lines)
            {
                if (line.Contains("Used Shadow Copy Storage space", StringComparison.OrdinalIgnoreCase))
                {
                    var parts = line.Split(':');
                    if (parts.Length >= 2) return parts[1].Trim().Split('(')[0].Trim();
                }
            }
            return "확인 불가";
        }
        catch { return "확인 불가"; }
    }
}
