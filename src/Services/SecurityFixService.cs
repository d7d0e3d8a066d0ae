/*
 * Applies fixes for security-check items, choosing what to do from each item's Key string. CanFix
 * decides whether an item not marked Safe can be fixed, GetFixLabel gives the action's button
 * text, and Fix sends the item to one private helper per key. Fix turns any exception a helper
 * does not catch into a failure result. Helpers either change settings directly (HKLM registry
 * values, netsh, sc, net, rewriting the hosts file, killing processes) or open a settings page
 * through the shell. Each returns a (success, Korean message) pair, and RunCmd is the shared
 * runner for console tools.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using PCOptimizer.Models;
using Microsoft.Win32;

namespace PCOptimizer.Services
{
    /// <summary>
    /// 보안 점검 항목 중 안전하게 자동 해결 가능한 항목 처리.
    /// </summary>
    public static class SecurityFixService
    {
        public static bool CanFix(SecurityCheckItem item)
        {
            // A Safe item is never fixable, whatever its key.
            if (item.Status == SecurityStatus.Safe) return false;
            // "signatures" and "ports" have labels in GetFixLabel but return false here, and Fix
            // treats them as unsupported.
            return item.Key switch
            {
                "defender" => true,
                "firewall" => true,
                "uac" => true,
                "update" => true,
                "hosts" => true,
                "processes" => true,
                "integrity" => true,
                "account" => true,
                _ => false
            };
        }

        public static string GetFixLabel(SecurityCheckItem item) => item.Key switch
        {
            "defender" => "보안 설정 열기",
            "firewall" => "방화벽 활성화",
            "uac" => "UAC 설정 열기",
            "update" => "업데이트 서비스 시작",
            "hosts" => "hosts 파일 초기화",
            "processes" => "의심 프로세스 종료",
            "signatures" => "시작프로그램 확인",
            "ports" => "연결 상세 보기",
            "integrity" => "시스템 파일 검사",
            "account" => "계정 보안 강화",
            _ => "해결"
        };

        public static (bool ok, string message) Fix(SecurityCheckItem item)
        {
            try
            {
                // Helpers catch most of their own errors; this switch's catch handles the rest,
                // such as Process.GetProcesses failing inside FixSuspiciousProcesses.
                return item.Key switch
                {
                    "defender" => FixDefender(),
                    "firewall" => FixFirewall(),
                    "uac" => FixUac(),
                    "update" => FixWindowsUpdate(),
                    "hosts" => FixHostsFile(),
                    "processes" => FixSuspiciousProcesses(),
                    "integrity" => FixSystemIntegrity(),
                    "account" => FixAccountSecurity(),
                    _ => (false, "이 항목은 자동 해결을 지원하지 않습니다")
                };
            }
            catch (Exception ex)
            {
                return (false, $"오류 발생: {ex.Message}");
            }
        }

        private static (bool, string) FixDefender()
        {
            try
            {
                // Success only means the page was launched, not that protection was turned on; the
                // windowsdefender: URI is tried first and ms-settings is the fallback.
                Process.Start(new ProcessStartInfo("windowsdefender:") { UseShellExecute = true });
                return (true, "Windows 보안 설정을 열었습니다. 실시간 보호를 활성화하세요.");
            }
            catch
            {
                try
                {
                    Process.Start(new ProcessStartInfo("ms-settings:windowsdefender") { UseShellExecute = true });
                    return (true, "Windows 보안 설정을 열었습니다.");
                }
                catch
                {
                    return (false, "Windows 보안 설정을 열 수 없습니다.");
                }
            }
        }

        private static (bool, string) FixFirewall()
        {
            // Counts only profiles switched from 0 to 1, so profiles that were already on add
            // nothing.
            int enabledProfiles = 0;
            foreach (var profile in new[] { "DomainProfile", "StandardProfile", "PublicProfile" })
            {
                try
                {
                    // Opened writable, so this needs administrator rights; a denied open throws
                    // and is swallowed per profile, and the loop moves on.
                    using var key = Registry.LocalMachine.OpenSubKey(
                        $@"SYSTEM\CurrentControlSet\Services\SharedAccess\Parameters\FirewallPolicy\{profile}", true);
                    if (key == null) continue;
                    // A missing value counts as disabled; a value that is not a DWORD makes the
                    // cast throw, which skips that profile.
                    var val = (int)(key.GetValue("EnableFirewall") ?? 0);
                    if (val == 0) { key.SetValue("EnableFirewall", 1, RegistryValueKind.DWord); enabledProfiles++; }
                }
                catch { }
            }
            // Example: Domain=1, Standard=0, Public=0 gives 2, and the message reports two
            // profiles; netsh then runs anyway and its result is ignored.
            if (enabledProfiles > 0)
            {
                try { RunCmd("netsh", "advfirewall set allprofiles state on"); } catch { }
                return (true, $"방화벽 {enabledProfiles}개 프로필 활성화 완료");
            }

            // netsh 사용 시도
            try
            {
                // Reached when no registry write took effect (all already on, keys missing or
                // access denied), so the netsh exit code decides the result.
                var (code, _) = RunCmd("netsh", "advfirewall set allprofiles state on");
                return code == 0 ? (true, "방화벽 전체 프로필 활성화 완료") : (false, "관리자 권한이 필요합니다. 관리자로 실행해주세요.");
            }
            catch
            {
                return (false, "방화벽 활성화 실패. 관리자 권한으로 실행해주세요.");
            }
        }

        private static (bool, string) FixUac()
        {
            try
            {
                // Success means only that the dialog was launched.
                Process.Start(new ProcessStartInfo("UserAccountControlSettings.exe") { UseShellExecute = true });
                return (true, "UAC 설정 창을 열었습니다. 알림 수준을 '항상 알림'으로 설정하세요.");
            }
            catch
            {
                return (false, "UAC 설정을 열 수 없습니다.");
            }
        }

        private static (bool, string) FixWindowsUpdate()
        {
            try
            {
                // sc needs the space after "start=". The exit code of this step is not checked;
                // only the start result below matters.
                RunCmd("sc", "config wuauserv start= auto");
                var (startCode, _) = RunCmd("sc", "start wuauserv");
                // Only a successful start counts. The start type is set to auto first; if starting
                // fails, the settings page is opened instead.
                if (startCode == 0)
                    return (true, "Windows 업데이트 서비스를 시작했습니다.");

                // 설정 창으로 이동
                Process.Start(new ProcessStartInfo("ms-settings:windowsupdate") { UseShellExecute = true });
                return (true, "Windows 업데이트 설정을 열었습니다. 수동으로 활성화하세요.");
            }
            catch
            {
                return (false, "Windows 업데이트 서비스 시작 실패. 관리자 권한이 필요합니다.");
            }
        }

        private static (bool, string) FixHostsFile()
        {
            try
            {
                var hostsPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "drivers", "etc", "hosts");
                // The backup name carries the current local time as yyyyMMdd_HHmmss, and Copy
                // overwrites any file with the same name.
                var backup = hostsPath + $".bak_{DateTime.Now:yyyyMMdd_HHmmss}";
                if (File.Exists(hostsPath))
                    File.Copy(hostsPath, backup, true);

                var defaultContent = "# Copyright (c) 1993-2009 Microsoft Corp.\n#\n# This is a sample HOSTS file used by Microsoft TCP/IP for Windows.\n#\n# This file contains the mappings of IP addresses to host names. Each\n# entry should be kept on an individual line. The IP address should\n# be placed in the first column followed by the corresponding host name.\n#\n# Additionally, comments (such as these) may be inserted on individual\n# lines or following the machine name denoted by a '#' symbol.\n#\n# localhost name resolution is handled within DNS itself.\n#\t127.0.0.1       localhost\n#\t::1             localhost\n";
                // Writes the stock template, whose mapping lines are all commented out, so every
                // custom entry is removed; the backup is the only copy of the old file.
                File.WriteAllText(hostsPath, defaultContent);
                return (true, $"hosts 파일을 초기화했습니다. 백업: {Path.GetFileName(backup)}");
            }
            catch
            {
                return (false, "hosts 파일 수정 실패. 관리자 권한이 필요합니다.");
            }
        }

        private static (bool, string) FixSuspiciousProcesses()
        {
            // Matching compares whole process names, case-insensitively, so "quasar" is killed but
            // a program whose name only contains it is left alone.
            var suspicious = new System.Collections.Generic.HashSet<string>(StringComparer.OrdinalIgnoreCase)
            {
                "cryptominer", "xmrig", "minerd", "minergate", "coinhive", "kryptex", "nicehash",
                "keylogger", "hookexe", "darkcomet", "poison", "njrat", "remcos", "quasar",
                "asyncrat", "nanocore", "orcus", "warzone"
            };

            int killed = 0;
            var names = new System.Collections.Generic.List<string>();
            // Every process is disposed in finally, including ones that could not be read or
            // killed.
            foreach (var proc in Process.GetProcesses())
            {
                try
                {
                    var name = proc.ProcessName.ToLower();
                    foreach (var s in suspicious)
                        if (name.Equals(s, StringComparison.OrdinalIgnoreCase))
                        {
                            // The name is read before Kill, while the process can still be
                            // queried, so the report shows its exact casing.
                            var original = proc.ProcessName;
                            proc.Kill();
                            killed++;
                            names.Add(original);
                            break;
                        }
                }
                catch { }
                finally { proc.Dispose(); }
            }

            // Finding nothing is also reported as success.
            return killed > 0
                ? (true, $"의심 프로세스 {killed}개 종료: {string.Join(", ", names)}")
                : (true, "종료할 의심 프로세스가 없습니다.");
        }

        private static (bool, string) FixSystemIntegrity()
        {
            try
            {
                // The runas verb asks for elevation; if the user declines, Process.Start throws
                // and the failure message is returned. Success is reported at launch, before sfc
                // finishes.
                Process.Start(new ProcessStartInfo("cmd.exe", "/c sfc /scannow")
                    { UseShellExecute = true, Verb = "runas" });
                return (true, "시스템 파일 검사(SFC)를 시작했습니다. 완료까지 수 분이 소요됩니다.");
            }
            catch
            {
                return (false, "시스템 파일 검사 실행 실패. 관리자 권한이 필요합니다.");
            }
        }

        private static (bool, string) FixAccountSecurity()
        {
            var results = new System.Collections.Generic.List<string>();

            // 자동 로그인 비활성화
            try
            {
                using var key = Registry.LocalMachine.OpenSubKey(
                    @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Winlogon", true);
                if (key != null)
                {
                    // AutoAdminLogon is a string value, so it is compared as text; a missing value
                    // counts as "0".
                    var v = key.GetValue("AutoAdminLogon")?.ToString() ?? "0";
                    if (v == "1")
                    {
                        // Writing a string keeps the value's string type.
                        key.SetValue("AutoAdminLogon", "0");
                        results.Add("자동 로그인 비활성화");
                    }
                }
            }
            catch { }

            // Guest 계정 비활성화
            try
            {
                // Exit code 0 counts as disabled, even if the account was already inactive.
                var (code, _) = RunCmd("net", "user guest /active:no");
                if (code == 0) results.Add("Guest 계정 비활성화");
            }
            catch { }

            // The settings page opens only when neither step changed anything, for example when
            // both were already off or rights were missing.
            if (results.Count > 0)
                return (true, "계정 보안 강화 완료: " + string.Join(", ", results));

            // 계정 설정 창 열기
            try
            {
                Process.Start(new ProcessStartInfo("ms-settings:signinoptions") { UseShellExecute = true });
                return (true, "계정 설정을 열었습니다. 로그인 옵션을 확인하세요.");
            }
            catch
            {
                return (false, "계정 보안 설정 변경 실패. 관리자 권한이 필요합니다.");
            }
        }

        internal static (int code, string output) RunCmd(string exe, string args)
        {
            // Output is captured without a console window; stderr is redirected but not read.
            var psi = new ProcessStartInfo(exe, args)
            {
                CreateNoWindow = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false
            };
            using var p = Process.Start(psi);
            // -1 with empty output stands for "no process started".
            if (p == null) return (-1, "");
            // Stdout is read to the end before waiting, so the child cannot block on a full output
            // pipe.
            var output = p.StandardOutput.ReadToEnd();
            // The wait is capped at 10 seconds, after which ExitCode is read.
            p.WaitForExit(10000);
            return (p.ExitCode, output);
        }
    }
}
