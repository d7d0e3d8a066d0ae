/*
 * Builds a self-contained HTML snapshot of the machine and saves it to the desktop.
 * GenerateHtmlReport first gathers all data from SystemInfoService, SecurityService,
 * DriverInfoService and StartupService, announcing each stage through the optional status
 * callback. It then appends markup to one StringBuilder in a fixed section order: overview cards,
 * resource table, security results, drivers, startup programs and footer. SaveAndOpen takes the
 * returned string, writes it to a timestamped file and opens it. The two methods share no state,
 * so a caller passes the output of the first to the second.
 */
using System.IO;
using System.Text;
using System.Diagnostics;
using PCOptimizer.Helpers;

namespace PCOptimizer.Services;

public static class SystemReportService
{
    /// <summary>
    /// Every value is collected before any markup is written, so the HTML reflects one pass over
    /// the services. A null onStatus simply skips the progress messages.
    /// </summary>
    public static string GenerateHtmlReport(Action<string>? onStatus = null)
    {
        var sb = new StringBuilder();
        onStatus?.Invoke("시스템 정보 수집 중...");
        var cpu = SystemInfoService.GetCpuPercent();
        var mem = SystemInfoService.GetMemoryInfo();
        // The disk figures always describe drive C:, which matches the fixed "디스크 (C:)" label in
        // the resource table.
        var disk = SystemInfoService.GetDiskInfo("C:\\");
        var score = SystemInfoService.GetSystemScore();
        var procCount = SystemInfoService.GetProcessCount();
        var uptime = SystemInfoService.GetUptimeString();
        var osVer = SystemInfoService.GetOsVersion();

        onStatus?.Invoke("보안 검사 실행 중...");
        var secItems = SecurityService.RunFullScan();
        var secScore = SecurityService.CalculateSecurityScore(secItems);

        onStatus?.Invoke("드라이버 정보 수집 중...");
        var drivers = DriverInfoService.GetDrivers();
        // Only the total, outdated and problem counts are rendered; the unsigned count is
        // unpacked but not shown.
        var (totalDrv, outdatedDrv, unsignedDrv, problemDrv) = DriverInfoService.GetSummary(drivers);

        onStatus?.Invoke("시작프로그램 정보 수집 중...");
        var startupItems = StartupService.ListStartupItems();

        onStatus?.Invoke("리포트 생성 중...");

        // This timestamp is taken after collection finishes and is reused in both the subtitle and
        // the footer, so the two always show the same time.
        var now = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        // There are three color tiers with different cutoffs. A system score of 55 gets the middle
        // color, because it is at least 40 but below 60. A security score of 55 also gets the
        // middle color, but the security score needs 70 to reach the first color.
        var scoreColor = score >= 60 ? "#06D6A0" : score >= 40 ? "#FFD166" : "#EF476F";
        var secColor = secScore >= 70 ? "#06D6A0" : secScore >= 40 ? "#FFD166" : "#EF476F";

        sb.AppendLine("<!DOCTYPE html>");
        sb.AppendLine("<html lang='ko'><head><meta charset='UTF-8'>");
        sb.AppendLine("<title>PC 매니저 Pro - 시스템 리포트</title>");
        sb.AppendLine("<style>");
        sb.AppendLine(@"
* { margin:0; padding:0; box-sizing:border-box; }
body { font-family:'Segoe UI','맑은 고딕',sans-serif; background:#0D1117; color:#E6EDF3; padding:40px; }
.container { max-width:900px; margin:0 auto; }
h1 { font-size:28px; margin-bottom:8px; }
h1 span { color:#4361EE; }
.subtitle { color:#8B949E; font-size:13px; margin-bottom:32px; }
.section { background:#161B22; border:1px solid #21262D; border-radius:12px; padding:24px; margin-bottom:20px; }
.section-title { font-size:17px; font-weight:700; margin-bottom:16px; color:#E6EDF3; }
.grid { display:grid; grid-template-columns:repeat(auto-fit,minmax(180px,1fr)); gap:16px; }
.stat-card { background:#0D1117; border:1px solid #21262D; border-radius:10px; padding:16px; text-align:center; }
.stat-value { font-size:28px; font-weight:700; }
.stat-label { font-size:12px; color:#8B949E; margin-top:4px; }
table { width:100%; border-collapse:collapse; margin-top:12px; }
th { text-align:left; padding:10px 12px; background:#0D1117; color:#8B949E; font-size:12px; font-weight:600; border-bottom:1px solid #21262D; }
td { padding:10px 12px; border-bottom:1px solid #21262D; font-size:13px; }
.badge { display:inline-block; padding:2px 8px; border-radius:12px; font-size:11px; font-weight:600; }
.badge-safe { background:#06D6A020; color:#06D6A0; }
.badge-warn { background:#FFD16620; color:#FFD166; }
.badge-danger { background:#EF476F20; color:#EF476F; }
.badge-info { background:#4361EE20; color:#4361EE; }
.footer { text-align:center; color:#484F58; font-size:11px; margin-top:32px; padding-top:20px; border-top:1px solid #21262D; }
");
        sb.AppendLine("</style></head><body><div class='container'>");

        sb.AppendLine($"<h1>PC <span>매니저</span> Pro 시스템 리포트</h1>");
        sb.AppendLine($"<div class='subtitle'>생성 시각: {now} | {osVer} | 가동 시간: {uptime}</div>");

        // Overview cards
        sb.AppendLine("<div class='section'><div class='section-title'>📊 시스템 개요</div><div class='grid'>");
        sb.AppendLine($"<div class='stat-card'><div class='stat-value' style='color:{scoreColor}'>{score}</div><div class='stat-label'>시스템 점수</div></div>");
        sb.AppendLine($"<div class='stat-card'><div class='stat-value' style='color:{secColor}'>{secScore}</div><div class='stat-label'>보안 점수</div></div>");
        // The cast truncates rather than rounds, so a reading of 47.9 is shown as 47%. The same
        // applies to the memory and disk percentages.
        sb.AppendLine($"<div class='stat-card'><div class='stat-value'>{(int)cpu}%</div><div class='stat-label'>CPU 사용률</div></div>");
        sb.AppendLine($"<div class='stat-card'><div class='stat-value'>{(int)mem.Pct}%</div><div class='stat-label'>메모리 사용률</div></div>");
        sb.AppendLine($"<div class='stat-card'><div class='stat-value'>{(int)disk.Pct}%</div><div class='stat-label'>디스크 사용률</div></div>");
        sb.AppendLine($"<div class='stat-card'><div class='stat-value'>{procCount}</div><div class='stat-label'>실행 프로세스</div></div>");
        sb.AppendLine("</div></div>");

        // Resources
        sb.AppendLine("<div class='section'><div class='section-title'>💾 리소스 상세</div>");
        sb.AppendLine("<table><tr><th>항목</th><th>전체</th><th>사용 중</th><th>여유</th><th>사용률</th></tr>");
        sb.AppendLine($"<tr><td>RAM</td><td>{FormatHelper.FormatBytes(mem.Total)}</td><td>{FormatHelper.FormatBytes(mem.Used)}</td><td>{FormatHelper.FormatBytes(mem.Free)}</td><td>{(int)mem.Pct}%</td></tr>");
        sb.AppendLine($"<tr><td>디스크 (C:)</td><td>{FormatHelper.FormatBytes(disk.Total)}</td><td>{FormatHelper.FormatBytes(disk.Used)}</td><td>{FormatHelper.FormatBytes(disk.Free)}</td><td>{(int)disk.Pct}%</td></tr>");
        sb.AppendLine("</table></div>");

        // Security
        sb.AppendLine("<div class='section'><div class='section-title'>🛡 보안 검사 결과</div>");
        sb.AppendLine("<table><tr><th>항목</th><th>상태</th><th>설명</th></tr>");
        foreach (var item in secItems)
        {
            // Any status other than Safe, Warning or Danger falls through to the info badge
            // labelled "알 수 없음".
            string badge = item.Status switch
            {
                Models.SecurityStatus.Safe => "<span class='badge badge-safe'>안전</span>",
                Models.SecurityStatus.Warning => "<span class='badge badge-warn'>주의</span>",
                Models.SecurityStatus.Danger => "<span class='badge badge-danger'>위험</span>",
                _ => "<span class='badge badge-info'>알 수 없음</span>"
            };
            sb.AppendLine($"<tr><td>{item.Title}</td><td>{badge}</td><td>{item.Description}</td></tr>");
        }
        sb.AppendLine("</table></div>");

        // Drivers
        sb.AppendLine("<div class='section'><div class='section-title'>🔧 드라이버 현황</div>");
        sb.AppendLine($"<div class='grid' style='margin-bottom:16px'>");
        sb.AppendLine($"<div class='stat-card'><div class='stat-value' style='color:#4361EE'>{totalDrv}</div><div class='stat-label'>전체 드라이버</div></div>");
        sb.AppendLine($"<div class='stat-card'><div class='stat-value' style='color:#FFD166'>{outdatedDrv}</div><div class='stat-label'>오래된 드라이버</div></div>");
        sb.AppendLine($"<div class='stat-card'><div class='stat-value' style='color:#EF476F'>{problemDrv}</div><div class='stat-label'>문제 드라이버</div></div>");
        sb.AppendLine("</div>");
        // A driver is listed if it is outdated, has a problem, or both. The table is capped at 20
        // rows, while the stat cards above it still show the full counts from GetSummary.
        var problems = drivers.Where(d => d.HasProblem || d.IsOutdated).ToList();
        if (problems.Count > 0)
        {
            sb.AppendLine("<table><tr><th>장치</th><th>버전</th><th>날짜</th><th>상태</th></tr>");
            foreach (var d in problems.Take(20))
            {
                // HasProblem is checked first, so a driver that is both outdated and problematic
                // is badged as 문제.
                var st = d.HasProblem ? "<span class='badge badge-danger'>문제</span>" : "<span class='badge badge-warn'>오래됨</span>";
                sb.AppendLine($"<tr><td>{d.DeviceName}</td><td>{d.DriverVersion}</td><td>{d.DriverDate}</td><td>{st}</td></tr>");
            }
            sb.AppendLine("</table>");
        }
        else sb.AppendLine("<p style='color:#06D6A0;font-size:13px'>✓ 모든 드라이버가 정상 상태입니다</p>");
        sb.AppendLine("</div>");

        // Startup
        sb.AppendLine("<div class='section'><div class='section-title'>🚀 시작프로그램</div>");
        sb.AppendLine("<table><tr><th>이름</th><th>명령어</th><th>소스</th><th>상태</th></tr>");
        // Only the first 30 startup items are rendered. Unlike the driver section, there is no
        // empty-state message, so an empty list produces a table with only its header row.
        foreach (var s in startupItems.Take(30))
        {
            var st = s.Enabled ? "<span class='badge badge-info'>활성</span>" : "<span class='badge badge-warn'>비활성</span>";
            // Commands longer than 60 characters are cut to their first 57 characters plus "...",
            // so the result is exactly 60. For example, a 75-character command becomes 57 + 3 = 60
            // characters, and a command of exactly 60 is kept whole. Encoding happens after
            // truncation, so an HTML entity is never split.
            var cmd = s.Command.Length > 60 ? s.Command[..57] + "..." : s.Command;
            sb.AppendLine($"<tr><td>{s.Name}</td><td style='font-size:11px;color:#8B949E'>{System.Net.WebUtility.HtmlEncode(cmd)}</td><td>{s.Source}</td><td>{st}</td></tr>");
        }
        sb.AppendLine("</table></div>");

        sb.AppendLine($"<div class='footer'>PC 매니저 Pro v2.0 · 리포트 자동 생성 · {now}</div>");
        sb.AppendLine("</div></body></html>");
        return sb.ToString();
    }

    /// <summary>
    /// The second tuple element is the file path on success but the exception message on failure,
    /// so callers must check success before using it as a path. If the write succeeds but opening
    /// fails, the file remains on disk even though false is returned.
    /// </summary>
    public static (bool success, string path) SaveAndOpen(string html)
    {
        try
        {
            var desktop = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            // The name is only precise to the second. Two saves within the same second produce the
            // same name, and WriteAllText overwrites the earlier file.
            var fileName = $"PC매니저_리포트_{DateTime.Now:yyyyMMdd_HHmmss}.html";
            var path = Path.Combine(desktop, fileName);
            // Encoding.UTF8 writes a byte-order mark, which agrees with the UTF-8 meta charset
            // declared in the head so the Korean text displays correctly.
            File.WriteAllText(path, html, Encoding.UTF8);
            // UseShellExecute must be true to open the .html file through its associated program
            // instead of trying to run it as an executable. Without it, this call would throw, and
            // the method would return false.
            Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
            return (true, path);
        }
        catch (Exception ex) { return (false, ex.Message); }
    }
}
