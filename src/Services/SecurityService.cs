/*
 * Runs a set of local Windows security checks and turns each into a SecurityCheckItem with a
 * Status, a short Description and a Detail text. Each check gathers its evidence from WMI, the
 * registry, files on disk or the text output of child processes such as sc, netstat, net and
 * powershell. Each check catches its own exceptions, so a failed probe becomes an Unknown item
 * rather than an error. RunFullScan calls nine checks in a fixed order, and CalculateSecurityScore
 * folds their statuses into a score from 0 to 100. The class holds no fields, so calls share no
 * state and can run in any order.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Net.Sockets;
using Microsoft.Win32;
using PCOptimizer.Models;

namespace PCOptimizer.Services;

public static class SecurityService
{
    // ── 전체 보안 검사 ──
    public static List<SecurityCheckItem> RunFullScan()
    {
        // The checks run synchronously one after another. The list order therefore matches the
        // call order here, and the total time is the sum of every probe, including the child
        // processes that some of them wait on.
        return new List<SecurityCheckItem>
        {
            CheckWindowsDefender(),
            CheckFirewall(),
            CheckUac(),
            CheckWindowsUpdate(),
            CheckHostsFile(),
            CheckSuspiciousProcesses(),
            CheckOpenPorts(),
            CheckSystemIntegrity(),
            CheckPasswordPolicy()
        };
    }

    public static int CalculateSecurityScore(List<SecurityCheckItem> items)
    {
        // An empty list returns 0 here, which also keeps the division below from dividing by zero.
        if (items.Count == 0) return 0;
        int totalScore = 0;
        foreach (var item in items)
        {
            // Any status other than the three listed, such as Unknown, earns 3 points. An
            // unreadable check therefore lowers the score more than a Warning but less than a
            // Danger.
            totalScore += item.Status switch
            {
                SecurityStatus.Safe => 10,
                SecurityStatus.Warning => 5,
                SecurityStatus.Danger => 0,
                _ => 3
            };
        }
        // Points are scaled against a maximum of 10 per item using integer division, which
        // truncates. For nine items with six Safe, two Warning and one Danger, 70 * 100 / 90 gives
        // 77. Clamp keeps the result between 0 and 100 in any case.
        return Math.Clamp(totalScore * 100 / (items.Count * 10), 0, 100);
    }

    // ── 1. Windows Defender / 백신 확인 ──
    public static SecurityCheckItem CheckWindowsDefender()
    {
        // The identifying fields are filled before the try block, so an Unknown result still
        // carries its Key, Category, Title and Icon. The other checks follow the same pattern.
        var item = new SecurityCheckItem { Key = "defender", Category = "바이러스 보호", Title = "Windows Defender", Icon = "shield" };
        try
        {
            // SecurityCenter2 WMI로 설치된 백신 확인
            using var searcher = new ManagementObjectSearcher(@"root\SecurityCenter2",
                "SELECT * FROM AntiVirusProduct");
            var results = searcher.Get();
            bool defenderActive = false;
            bool otherActive = false;
            var productNames = new List<string>();

            // Every product that SecurityCenter2 reports is inspected, and an inactive one adds
            // nothing. A query with no active results therefore falls through to Danger.
            foreach (ManagementObject mo in results)
            {
                var name = mo["displayName"]?.ToString() ?? "";
                // As a worked case for the bit test below, a productState of 0x1000 shifts to 1
                // and counts as active, while 0x0000 shifts to 0 and does not.
                var state = Convert.ToUInt32(mo["productState"]);
                // productState 12번 비트 = 실시간 보호 활성 여부
                bool isActive = ((state >> 12) & 0x01) == 0x01;
                if (isActive)
                {
                    productNames.Add(name);
                    // Microsoft products set defenderActive and all others set otherActive. Both
                    // flags lead to the same Safe result below, so the split only matters if that
                    // branch changes.
                    if (name.Contains("Defender", StringComparison.OrdinalIgnoreCase) ||
                        name.Contains("Microsoft", StringComparison.OrdinalIgnoreCase))
                        defenderActive = true;
                    else
                        otherActive = true;
                }
            }

            if (defenderActive || otherActive)
            {
                item.Status = SecurityStatus.Safe;
                item.Description = "실시간 보호가 활성화되어 있습니다";
                // Only active products are named in Detail, joined with commas.
                item.Detail = $"활성 백신: {string.Join(", ", productNames)}";
            }
            else
            {
                item.Status = SecurityStatus.Danger;
                item.Description = "실시간 보호가 비활성화되어 있습니다";
                item.Detail = "Windows 보안에서 바이러스 보호를 활성화하세요";
            }
        }
        catch
        {
            // WMI 실패 시 Defender 레지스트리 직접 확인
            try
            {
                // This fallback runs after any failure above, including a WMI namespace that
                // cannot be opened or queried. A missing key or value reads as 0 and is reported
                // as Safe. A value that is not a DWORD fails the int cast and lands in the inner
                // catch as Unknown.
                using var key = Registry.LocalMachine.OpenSubKey(
                    @"SOFTWARE\Microsoft\Windows Defender\Real-Time Protection");
                var disabled = (int)(key?.GetValue("DisableRealtimeMonitoring") ?? 0);
                if (disabled == 0)
                {
                    item.Status = SecurityStatus.Safe;
                    item.Description = "Windows Defender 실시간 보호 활성";
                    item.Detail = "레지스트리 기반 확인";
                }
                else
                {
                    item.Status = SecurityStatus.Danger;
                    item.Description = "Windows Defender 실시간 보호 비활성";
                    item.Detail = "Windows 보안에서 실시간 보호를 켜세요";
                }
            }
            catch
            {
                item.Status = SecurityStatus.Unknown;
                item.Description = "백신 상태를 확인할 수 없습니다";
                item.Detail = "WMI 서비스를 확인하세요";
            }
        }
        return item;
    }

    // ── 2. 방화벽 확인 ──
    public static SecurityCheckItem CheckFirewall()
    {
        var item = new SecurityCheckItem { Key = "firewall", Category = "네트워크 보호", Title = "Windows 방화벽", Icon = "firewall" };
        try
        {
            int profilesActive = 0;
            // The profile keys and their display labels are paired by index, so the two arrays
            // must keep the same length and order.
            string[] profiles = { "DomainProfile", "StandardProfile", "PublicProfile" };
            string[] profileNames = { "도메인", "개인", "공용" };
            var details = new List<string>();

            for (int i = 0; i < profiles.Length; i++)
            {
                using var key = Registry.LocalMachine.OpenSubKey(
                    $@"SYSTEM\CurrentControlSet\Services\SharedAccess\Parameters\FirewallPolicy\{profiles[i]}");
                // A missing profile key or EnableFirewall value reads as 0 and counts as off.
                var enabled = (int)(key?.GetValue("EnableFirewall") ?? 0);
                if (enabled == 1)
                {
                    profilesActive++;
                    details.Add($"{profileNames[i]}: 켜짐");
                }
                else
                {
                    details.Add($"{profileNames[i]}: 꺼짐");
                }
            }

            // Three profiles on gives Safe, one or two gives Warning, and none gives Danger. In
            // every case the per-profile on/off list is written to Detail, joined with " | ".
            if (profilesActive == 3)
            {
                item.Status = SecurityStatus.Safe;
                item.Description = "모든 네트워크 프로필에서 방화벽이 활성화되어 있습니다";
            }
            else if (profilesActive > 0)
            {
                item.Status = SecurityStatus.Warning;
                item.Description = "일부 네트워크 프로필에서 방화벽이 비활성화되어 있습니다";
            }
            else
            {
                item.Status = SecurityStatus.Danger;
                item.Description = "방화벽이 비활성화되어 있습니다";
            }
            item.Detail = string.Join(" | ", details);
        }
        catch
        {
            // This branch leaves Detail unset, because Detail is only assigned inside the try.
            item.Status = SecurityStatus.Unknown;
            item.Description = "방화벽 상태를 확인할 수 없습니다";
        }
        return item;
    }

    // ── 3. UAC(사용자 계정 컨트롤) 확인 ──
    public static SecurityCheckItem CheckUac()
    {
        var item = new SecurityCheckItem { Key = "uac", Category = "시스템 보호", Title = "사용자 계정 컨트롤 (UAC)", Icon = "uac" };
        try
        {
            using var key = Registry.LocalMachine.OpenSubKey(
                @"SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\System");
            // A missing EnableLUA counts as 0 and gives Danger. A missing
            // ConsentPromptBehaviorAdmin defaults to 5, the Windows default, shown as "보통".
            var enableLUA = (int)(key?.GetValue("EnableLUA") ?? 0);
            var consentBehavior = (int)(key?.GetValue("ConsentPromptBehaviorAdmin") ?? 5);

            if (enableLUA == 1)
            {
                // Value 0 (no prompt) gives Warning, 1 and 2 (prompt on the secure desktop) show
                // "높음", and 3 or above shows "보통".
                if (consentBehavior >= 1)
                {
                    item.Status = SecurityStatus.Safe;
                    item.Description = "UAC가 활성화되어 있습니다";
                    item.Detail = consentBehavior <= 2 ? "알림 수준: 높음" : "알림 수준: 보통";
                }
                else
                {
                    item.Status = SecurityStatus.Warning;
                    item.Description = "UAC가 활성화되어 있지만 알림 수준이 낮습니다";
                    item.Detail = "설정에서 UAC 알림 수준을 높이는 것을 권장합니다";
                }
            }
            else
            {
                item.Status = SecurityStatus.Danger;
                item.Description = "UAC가 비활성화되어 있습니다";
                item.Detail = "악성 프로그램이 관리자 권한을 무단 획득할 수 있습니다";
            }
        }
        catch
        {
            // A registry value of an unexpected type fails one of the int casts above and is
            // reported here as Unknown.
            item.Status = SecurityStatus.Unknown;
            item.Description = "UAC 상태를 확인할 수 없습니다";
        }
        return item;
    }

    // ── 4. Windows 업데이트 확인 ──
    public static SecurityCheckItem CheckWindowsUpdate()
    {
        var item = new SecurityCheckItem { Key = "update", Category = "시스템 보호", Title = "Windows 업데이트", Icon = "update" };
        try
        {
            // Windows Update 서비스 상태 확인
            var psi = new ProcessStartInfo("sc", "query wuauserv") { CreateNoWindow = true, RedirectStandardOutput = true, UseShellExecute = false };
            using var proc = Process.Start(psi);
            // If no process could be started, the method returns at once with Unknown and skips
            // the registry reads.
            if (proc == null) { item.Status = SecurityStatus.Unknown; item.Description = "확인 실패"; return item; }

            // The output is read to the end before waiting, so a full pipe buffer cannot stall the
            // child while this code waits for it to exit. The wait itself is capped at five
            // seconds.
            var output = proc.StandardOutput.ReadToEnd();
            proc.WaitForExit(5000);

            // Running state is detected by the text "RUNNING" in sc's output. A demand-start
            // service (Start = 3) that is idle counts as running too: Windows starts it on demand.
            using var svcKey = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\wuauserv");
            bool isRunning = output.Contains("RUNNING") || svcKey?.GetValue("Start") is 3;

            // 자동 업데이트 설정 확인
            using var auKey = Registry.LocalMachine.OpenSubKey(
                @"SOFTWARE\Policies\Microsoft\Windows\WindowsUpdate\AU");
            // NoAutoUpdate is a policy value. When the policy key or value is absent it reads as
            // 0, which counts as automatic updates being on.
            var noAutoUpdate = (int)(auKey?.GetValue("NoAutoUpdate") ?? 0);
            bool autoUpdateEnabled = noAutoUpdate == 0;

            // A stopped service gives Danger whatever the auto update setting is. Warning arises
            // only when the service counts as running but NoAutoUpdate is nonzero.
            if (isRunning && autoUpdateEnabled)
            {
                item.Status = SecurityStatus.Safe;
                item.Description = "Windows 업데이트 서비스가 정상 동작 중입니다";
                item.Detail = "자동 업데이트: 활성";
            }
            else if (!isRunning)
            {
                item.Status = SecurityStatus.Danger;
                item.Description = "Windows 업데이트 서비스가 중지되어 있습니다";
                item.Detail = "보안 패치를 받으려면 서비스를 활성화하세요";
            }
            else
            {
                item.Status = SecurityStatus.Warning;
                item.Description = "자동 업데이트가 비활성화되어 있습니다";
                item.Detail = "수동으로 정기적 업데이트를 권장합니다";
            }
        }
        catch
        {
            item.Status = SecurityStatus.Unknown;
            item.Description = "Windows 업데이트 상태를 확인할 수 없습니다";
        }
        return item;
    }

    // ── 5. hosts 파일 무결성 ──
    public static SecurityCheckItem CheckHostsFile()
    {
        var item = new SecurityCheckItem { Key = "hosts", Category = "네트워크 보호", Title = "Hosts 파일 무결성", Icon = "hosts" };
        try
        {
            // SpecialFolder.System is the System32 directory, so this resolves to
            // System32\drivers\etc\hosts.
            string hostsPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "drivers", "etc", "hosts");
            if (!File.Exists(hostsPath))
            {
                // A missing hosts file returns Warning without reaching the parsing below.
                item.Status = SecurityStatus.Warning;
                item.Description = "hosts 파일을 찾을 수 없습니다";
                return item;
            }

            // Splitting on '\n' leaves a trailing carriage return on Windows line endings. The
            // Trim in the next step removes it along with other padding.
            var lines = File.ReadAllText(hostsPath).Split('\n');
            var suspicious = new List<string>();
            // Blank lines and lines whose first non-space character is # are dropped. A comment
            // after an entry on the same line is kept but has no effect, since only the first two
            // tokens are read.
            var entries = lines.Select(l => l.Trim())
                .Where(l => !string.IsNullOrEmpty(l) && !l.StartsWith('#'))
                .ToList();

            // 기본적으로 127.0.0.1 등의 엔트리 외에 의심스러운 항목 탐지
            var safeHosts = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            {
                "localhost", "broadcasthost", "ip6-localhost", "ip6-loopback",
                "ip6-allnodes", "ip6-allrouters", "ip6-mcastprefix"
            };

            foreach (var entry in entries)
            {
                var parts = entry.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length >= 2)
                {
                    var ip = parts[0];
                    var host = parts[1].ToLower();
                    if (!safeHosts.Contains(host))
                    {
                        suspicious.Add($"{ip} → {host}");
                    }
                }
            }

            // No custom entries gives Safe. One to five gives Warning and lists them all. Six or
            // more gives Danger with the first five and a count of the rest: eight entries show
            // five lines followed by "... 외 3개".
            if (suspicious.Count == 0)
            {
                item.Status = SecurityStatus.Safe;
                item.Description = "hosts 파일이 정상 상태입니다";
                item.Detail = $"항목 수: {entries.Count}개 (모두 기본값)";
            }
            else if (suspicious.Count <= 5)
            {
                item.Status = SecurityStatus.Warning;
                item.Description = $"hosts 파일에 사용자 정의 항목 {suspicious.Count}개가 있습니다";
                item.Detail = string.Join("\n", suspicious.Take(5));
            }
            else
            {
                item.Status = SecurityStatus.Danger;
                item.Description = $"hosts 파일에 의심스러운 항목 {suspicious.Count}개가 발견되었습니다";
                item.Detail = string.Join("\n", suspicious.Take(5)) + $"\n... 외 {suspicious.Count - 5}개";
            }
        }
        catch
        {
            item.Status = SecurityStatus.Unknown;
            item.Description = "hosts 파일을 확인할 수 없습니다";
        }
        return item;
    }

    // ── 6. 의심 프로세스 탐지 ──
    public static SecurityCheckItem CheckSuspiciousProcesses()
    {
        var item = new SecurityCheckItem { Key = "processes", Category = "프로세스 보호", Title = "의심 프로세스 탐지", Icon = "process" };
        try
        {
            // Matching compares whole process names. For example, "poison" flags a process of that
            // name, not every process whose name contains it.
            var patterns = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            {
                "cryptominer", "xmrig", "minerd", "minergate", "coinhive", "kryptex",
                "nicehash", "keylogger", "hookexe", "darkcomet", "poison", "njrat",
                "remcos", "quasar", "asyncrat", "nanocore", "orcus", "warzone"
            };

            var suspiciousNames = new List<string>();
            var highSuspicion = new List<string>();
            // Each Process object is disposed in the finally block. An error reading one process,
            // such as it exiting mid-scan or denying access, is swallowed so the scan moves on to
            // the next.
            foreach (var proc in Process.GetProcesses())
            {
                try
                {
                    var name = proc.ProcessName.ToLower();
                    // Only an exact, case-insensitive match counts. The break stops at the first
                    // matching pattern, so a process is listed once in suspiciousNames.
                    foreach (var pattern in patterns)
                    {
                        if (name.Equals(pattern, StringComparison.OrdinalIgnoreCase))
                        {
                            suspiciousNames.Add($"{proc.ProcessName} (PID: {proc.Id})");
                            break;
                        }
                    }
                    // 이상한 프로세스명 (랜덤 문자열) 검사
                    if (proc.WorkingSet64 > 500 * 1024 * 1024 && name.Length >= 8 && IsRandomName(name))
                    {
                        // This runs independently of the name match above. It requires a working
                        // set above 500 MiB (524,288,000 bytes), a name of eight or more
                        // characters, and a run of four consonants. One process can therefore
                        // appear in both lists and be counted twice.
                        highSuspicion.Add($"{proc.ProcessName} (PID: {proc.Id}, 메모리: {proc.WorkingSet64 / 1024 / 1024}MB)");
                    }
                }
                catch { }
                finally { proc.Dispose(); }
            }

            // The total counts list entries, not distinct processes. Any hit at all gives Danger,
            // because this check has no Warning tier.
            int totalSuspicious = suspiciousNames.Count + highSuspicion.Count;
            if (totalSuspicious == 0)
            {
                item.Status = SecurityStatus.Safe;
                item.Description = "의심스러운 프로세스가 발견되지 않았습니다";
                // The count shown comes from a fresh enumeration of processes, so it can differ
                // from the number scanned above.
                item.Detail = $"검사된 프로세스: {Process.GetProcesses().Length}개";
            }
            else
            {
                item.Status = SecurityStatus.Danger;
                item.Description = $"의심스러운 프로세스 {totalSuspicious}개 발견";
                var allSuspicious = new List<string>();
                allSuspicious.AddRange(suspiciousNames);
                allSuspicious.AddRange(highSuspicion);
                // Exact-name matches are listed before memory-based ones, and only the first five
                // entries are shown.
                item.Detail = string.Join("\n", allSuspicious.Take(5));
            }
        }
        catch
        {
            item.Status = SecurityStatus.Unknown;
            item.Description = "프로세스 검사에 실패했습니다";
        }
        return item;
    }

    /// <summary>
    /// Counts consecutive letters other than a, e, i, o and u, and returns true as soon as the run
    /// reaches four. A vowel, digit or any other non-letter resets the run, and y counts as a
    /// consonant. For example, 'xkrtpqab' returns true at its fourth character, while
    /// 'chrome_helper' never gets past a run of three.
    /// </summary>
    private static bool IsRandomName(string name)
    {
        // 자음이 4개 이상 연속되면 랜덤 이름으로 간주
        int consonants = 0;
        var vowels = new HashSet<char> { 'a', 'e', 'i', 'o', 'u' };
        foreach (var c in name.ToLower())
        {
            if (char.IsLetter(c) && !vowels.Contains(c)) consonants++;
            else consonants = 0;
            if (consonants >= 4) return true;
        }
        return false;
    }

    // ── 7. 시작프로그램 디지털 서명 확인 ──
    public static SecurityCheckItem CheckStartupSignatures()
    {
        var item = new SecurityCheckItem { Key = "signatures", Category = "시작프로그램 보호", Title = "시작프로그램 디지털 서명", Icon = "signature" };
        try
        {
            // Only enabled startup entries from StartupService are examined.
            var startupItems = StartupService.ListStartupItems().Where(s => s.Enabled).ToList();
            var unsigned = new List<string>();
            int totalChecked = 0;

            foreach (var si in startupItems)
            {
                var exePath = ExtractExePath(si.Command);
                // Entries whose command gives no path, or a path that is not an existing file, are
                // skipped and left out of totalChecked.
                if (string.IsNullOrEmpty(exePath) || !File.Exists(exePath))
                    continue;
                totalChecked++;

                if (!IsDigitallySigned(exePath))
                    unsigned.Add(si.Name);
            }

            // No unsigned entries gives Safe. One or two gives Warning with every name listed.
            // Three or more gives Danger with the first five names.
            if (unsigned.Count == 0)
            {
                item.Status = SecurityStatus.Safe;
                item.Description = "모든 시작프로그램의 디지털 서명이 확인되었습니다";
                item.Detail = $"검증된 프로그램: {totalChecked}개";
            }
            else if (unsigned.Count <= 2)
            {
                item.Status = SecurityStatus.Warning;
                item.Description = $"서명되지 않은 시작프로그램 {unsigned.Count}개";
                item.Detail = string.Join(", ", unsigned);
            }
            else
            {
                item.Status = SecurityStatus.Danger;
                item.Description = $"서명되지 않은 시작프로그램 {unsigned.Count}개 발견";
                item.Detail = string.Join(", ", unsigned.Take(5));
            }
        }
        catch
        {
            item.Status = SecurityStatus.Unknown;
            item.Description = "시작프로그램 서명을 확인할 수 없습니다";
        }
        return item;
    }

    /// <summary>
    /// Returns the executable part of a command line. A quoted command yields the text between the
    /// opening quote and the next one, or an empty string if that quote is never closed. For
    /// example, "C:\Tools\app.exe" -x gives C:\Tools\app.exe.
    /// </summary>
    internal static string ExtractExePath(string command)
    {
        if (string.IsNullOrEmpty(command)) return "";
        // "C:\path\to\file.exe" args 형태 또는 C:\path\to\file.exe args 형태
        if (command.StartsWith('"'))
        {
            var end = command.IndexOf('"', 1);
            return end > 0 ? command.Substring(1, end - 1) : "";
        }
        // An unquoted command is cut at its first space, and a leading space makes the index 0, so
        // the whole command is kept. For example, C:\Tools\app -x gives C:\Tools\app, or
        // C:\Tools\app.exe if that file exists.
        var spaceIdx = command.IndexOf(' ');
        var path = spaceIdx > 0 ? command.Substring(0, spaceIdx) : command;
        // 확장자 .exe 없이 적혀 있을 수 있음
        if (!path.EndsWith(".exe", StringComparison.OrdinalIgnoreCase) && File.Exists(path + ".exe"))
            return path + ".exe";
        return path;
    }

    private static bool IsDigitallySigned(string filePath)
    {
        try
        {
            // PowerShell Get-AuthenticodeSignature 사용
            var escapedPath = filePath.Replace("'", "''");
            // Single quotes in the path are doubled so it stays one PowerShell single-quoted
            // string. -LiteralPath keeps wildcard characters in a file name from being expanded.
            var psi = new ProcessStartInfo("powershell",
                $"-NoProfile -Command \"(Get-AuthenticodeSignature -LiteralPath '{escapedPath}').Status\"")
            {
                CreateNoWindow = true,
                RedirectStandardOutput = true,
                UseShellExecute = false
            };
            using var proc = Process.Start(psi);
            if (proc == null) return true; // 프로세스 시작 실패 → 오탐 방지: 서명된 것으로 간주
            var output = proc.StandardOutput.ReadToEnd().Trim();
            proc.WaitForExit(5000);
            // Only output that contains Valid counts as signed. Any other status text, such as
            // NotSigned, or empty output returns false.
            return output.Contains("Valid");
        }
        catch
        {
            return true; // 오탐 방지: 예외 발생 시 서명된 것으로 간주
        }
    }

    // ── 8. 열린 포트 확인 ──
    public static SecurityCheckItem CheckOpenPorts()
    {
        var item = new SecurityCheckItem { Key = "ports", Category = "네트워크 보호", Title = "네트워크 연결 모니터", Icon = "network" };
        try
        {
            var connections = GetActiveConnections();
            // GetActiveConnections swallows its own errors and returns whatever it parsed. A
            // netstat failure therefore shows up here as fewer or no connections rather than as
            // Unknown.
            var suspicious = connections.Where(c => c.IsSuspicious).ToList();

            if (suspicious.Count == 0)
            {
                item.Status = SecurityStatus.Safe;
                item.Description = "의심스러운 네트워크 연결이 없습니다";
                item.Detail = $"활성 연결: {connections.Count}개";
            }
            else
            {
                // Suspicious connections lower the result to Warning only, and at most three of
                // them are listed.
                item.Status = SecurityStatus.Warning;
                item.Description = $"의심스러운 연결 {suspicious.Count}개 발견";
                item.Detail = string.Join("\n", suspicious.Take(3).Select(c => $"{c.ProcessName}: {c.RemoteAddress} ({c.State})"));
            }
        }
        catch
        {
            item.Status = SecurityStatus.Unknown;
            item.Description = "네트워크 연결을 확인할 수 없습니다";
        }
        return item;
    }

    /// <summary>
    /// Parses the text of netstat -ano into one NetworkConnectionInfo per TCP or UDP line.
    /// Established connections whose remote port is in a fixed set are flagged as suspicious.
    /// </summary>
    public static List<NetworkConnectionInfo> GetActiveConnections()
    {
        var connections = new List<NetworkConnectionInfo>();
        try
        {
            var psi = new ProcessStartInfo("netstat", "-ano")
            {
                CreateNoWindow = true,
                RedirectStandardOutput = true,
                UseShellExecute = false
            };
            using var proc = Process.Start(psi);
            if (proc == null) return connections;

            var output = proc.StandardOutput.ReadToEnd();
            proc.WaitForExit(5000);

            var suspiciousPorts = new HashSet<int> { 4444, 5555, 6666, 7777, 8888, 9999, 1337, 31337, 3389 };
            // PID로 프로세스명을 미리 조회하여 캐시
            var pidNameCache = new Dictionary<int, string>();

            foreach (var line in output.Split('\n'))
            {
                var trimmed = line.Trim();
                // Header and blank lines are skipped, so only lines whose trimmed text begins with
                // TCP or UDP are parsed.
                if (!trimmed.StartsWith("TCP") && !trimmed.StartsWith("UDP")) continue;

                var parts = trimmed.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                // TCP lines carry protocol, local address, remote address, state and PID, while
                // UDP lines have no state. Four tokens is therefore the shortest line accepted.
                // State is filled only for TCP.
                if (parts.Length < 4) continue;

                var conn = new NetworkConnectionInfo
                {
                    Protocol = parts[0],
                    LocalAddress = parts[1],
                    RemoteAddress = parts.Length > 2 ? parts[2] : "",
                    State = parts[0] == "TCP" && parts.Length > 3 ? parts[3] : ""
                };

                // The PID is read from the last token, which fits both the TCP and the UDP layout.
                if (int.TryParse(parts[parts.Length - 1], out int pid))
                {
                    conn.Pid = pid;
                    // The cache limits each PID to one GetProcessById lookup per call. A PID that
                    // cannot be opened, for example because its process has exited, is cached as
                    // Unknown.
                    if (!pidNameCache.TryGetValue(pid, out var processName))
                    {
                        try
                        {
                            using var owner = Process.GetProcessById(pid);
                            processName = owner.ProcessName;
                        }
                        catch { processName = "Unknown"; }
                        pidNameCache[pid] = processName;
                    }
                    conn.ProcessName = processName;
                }

                if (conn.State == "ESTABLISHED" && conn.RemoteAddress != "*:*")
                {
                    var remotePort = int.TryParse(conn.RemoteAddress.Split(':').LastOrDefault() ?? "", out int rp) ? rp : 0;
                    if (suspiciousPorts.Contains(remotePort))
                        conn.IsSuspicious = true;
                }

                connections.Add(conn);
            }
        }
        catch { }
        // After a failure, the connections parsed so far are returned, which may be none.
        return connections;
    }

    // ── 9. 시스템 파일 무결성 검사 핵심 파일 ──
    public static SecurityCheckItem CheckSystemIntegrity()
    {
        var item = new SecurityCheckItem { Key = "integrity", Category = "시스템 보호", Title = "시스템 파일 무결성", Icon = "integrity" };
        try
        {
            var windowsDir = Environment.GetFolderPath(Environment.SpecialFolder.Windows);
            // Only the existence of these eight files is checked, not their contents or versions.
            string[] criticalFiles =
            {
                Path.Combine(windowsDir, "System32", "kernel32.dll"),
                Path.Combine(windowsDir, "System32", "ntdll.dll"),
                Path.Combine(windowsDir, "System32", "advapi32.dll"),
                Path.Combine(windowsDir, "System32", "user32.dll"),
                Path.Combine(windowsDir, "System32", "gdi32.dll"),
                Path.Combine(windowsDir, "System32", "ws2_32.dll"),
                Path.Combine(windowsDir, "System32", "secur32.dll"),
                Path.Combine(windowsDir, "System32", "crypt32.dll")
            };

            var missing = new List<string>();

            foreach (var file in criticalFiles)
            {
                if (!File.Exists(file))
                    missing.Add(Path.GetFileName(file));
            }

            // CBS 로그 수정 시각으로 최근 SFC 실행 여부 확인
            string sfcLog = Path.Combine(windowsDir, "Logs", "CBS", "CBS.log");
            bool sfcRecentlyRun = false;
            // A CBS.log write time within 30 days of the local clock adds a note to the Detail of
            // a Safe result. It never changes Status.
            if (File.Exists(sfcLog))
            {
                var lastModified = File.GetLastWriteTime(sfcLog);
                sfcRecentlyRun = (DateTime.Now - lastModified).TotalDays < 30;
            }

            // Any missing file gives Danger, with the missing names listed and sfc /scannow
            // suggested.
            if (missing.Count == 0)
            {
                item.Status = SecurityStatus.Safe;
                item.Description = "핵심 시스템 파일이 모두 정상입니다";
                item.Detail = $"검사 파일: {criticalFiles.Length}개" + (sfcRecentlyRun ? " | SFC: 최근 실행됨" : "");
            }
            else
            {
                item.Status = SecurityStatus.Danger;
                item.Description = $"시스템 파일 {missing.Count}개가 누락되었습니다";
                item.Detail = "누락: " + string.Join(", ", missing) + "\n'sfc /scannow' 실행을 권장합니다";
            }
        }
        catch
        {
            item.Status = SecurityStatus.Unknown;
            item.Description = "시스템 파일을 확인할 수 없습니다";
        }
        return item;
    }

    // ── 10. 보안 정책 종합 확인 ──
    public static SecurityCheckItem CheckPasswordPolicy()
    {
        var item = new SecurityCheckItem { Key = "account", Category = "계정 보호", Title = "계정 보안", Icon = "account" };
        try
        {
            // Each of the three probes below has its own try. If one fails, its flag stays false
            // and the other probes still run.
            bool isAdmin = false;
            try
            {
                using var identity = System.Security.Principal.WindowsIdentity.GetCurrent();
                var principal = new System.Security.Principal.WindowsPrincipal(identity);
                isAdmin = principal.IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator);
            }
            catch { }

            bool bAutoLogon = false;
            try
            {
                using var key = Registry.LocalMachine.OpenSubKey(
                    @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Winlogon");
                // AutoAdminLogon is read as text, and only the exact value 1 counts as on. A
                // missing key or value reads as "0".
                var val = key?.GetValue("AutoAdminLogon")?.ToString() ?? "0";
                bAutoLogon = val == "1";
            }
            catch { }

            bool bGuestEnabled = false;
            try
            {
                var psi = new ProcessStartInfo("net", "user guest") { CreateNoWindow = true, RedirectStandardOutput = true, UseShellExecute = false };
                // net user guest is waited on for at most three seconds, after its output has been
                // read to the end.
                using var proc = Process.Start(psi);
                if (proc != null)
                {
                    var output = proc.StandardOutput.ReadToEnd();
                    proc.WaitForExit(3000);
                    // Guest counts as enabled when the "Account active" line says "Yes". This
                    // relies on the English wording of the net output.
                    bGuestEnabled = output.Split('\n').Any(l => l.StartsWith("Account active") && l.Contains("Yes"));
                }
            }
            catch { }

            var warnings = new List<string>();
            if (bAutoLogon) warnings.Add("자동 로그인 활성화됨");
            if (bGuestEnabled) warnings.Add("Guest 계정 활성화됨");

            // Auto logon and an active Guest account are the only possible warnings, so a Warning
            // lists one or two items. With neither present the result is Safe, and Detail only
            // reports whether the process runs as an administrator.
            if (warnings.Count == 0)
            {
                item.Status = SecurityStatus.Safe;
                item.Description = "계정 보안 설정이 양호합니다";
                item.Detail = isAdmin ? "관리자 권한으로 실행 중" : "표준 사용자 권한";
            }
            else
            {
                item.Status = SecurityStatus.Warning;
                item.Description = $"계정 보안 주의사항 {warnings.Count}개";
                item.Detail = string.Join(" | ", warnings);
            }
        }
        catch
        {
            item.Status = SecurityStatus.Unknown;
            item.Description = "계정 보안을 확인할 수 없습니다";
        }
        return item;
    }
}
