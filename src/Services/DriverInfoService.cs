/*
 * Lists installed device drivers from the WMI class Win32_PnPSignedDriver. Each one becomes a
 * DriverInfoItem with its version, manufacturer, signing, status and date, plus a category guessed
 * from keywords. Old, unsigned or non-OK drivers are flagged. GetDrivers returns the list grouped
 * by category, with problem drivers first and then by name, and GetSummary counts flags over such
 * a list. If the query itself fails the result is empty; a failure on one device drops only that
 * device.
 */
using System.Management;
using PCOptimizer.Models;

namespace PCOptimizer.Services;

/// <summary>
/// 드라이버 정보 조회 서비스
/// </summary>
public static class DriverInfoService
{
    /// <summary>
    /// 드라이버 목록 조회
    /// </summary>
    public static List<DriverInfoItem> GetDrivers()
    {
        var drivers = new List<DriverInfoItem>();

        try
        {
            // The query already excludes null names, and the loop below also drops empty or
            // whitespace names.
            using var searcher = new ManagementObjectSearcher(
                "SELECT * FROM Win32_PnPSignedDriver WHERE DeviceName IS NOT NULL");

            foreach (ManagementObject obj in searcher.Get())
            {
                try
                {
                    var name = obj["DeviceName"]?.ToString() ?? "";
                    if (string.IsNullOrWhiteSpace(name)) continue;

                    // The `is true` pattern treats a null or non-boolean IsSigned value as
                    // unsigned. Missing text fields get fixed placeholder strings.
                    var driver = new DriverInfoItem
                    {
                        DeviceName = name,
                        DriverVersion = obj["DriverVersion"]?.ToString() ?? "N/A",
                        Manufacturer = obj["Manufacturer"]?.ToString() ?? "알 수 없음",
                        IsSigned = obj["IsSigned"] is true,
                        Status = obj["Status"]?.ToString() ?? "Unknown",
                    };

                    // 드라이버 날짜
                    var dateStr = obj["DriverDate"]?.ToString() ?? "";
                    // DriverDate arrives as a DMTF datetime string. Anything shorter than 8
                    // characters cannot hold the year-month-day part, so it is shown as N/A
                    // without parsing.
                    if (dateStr.Length >= 8)
                    {
                        try
                        {
                            var dt = ManagementDateTimeConverter.ToDateTime(dateStr);
                            driver.DriverDate = dt.ToString("yyyy-MM-dd");
                            // 730 days is two 365-day years. A driver dated 800 days back is
                            // flagged outdated and one dated 700 days back is not. Unparsable
                            // dates leave IsOutdated unset.
                            var days = (DateTime.Now - dt).TotalDays;
                            if (days > 730) driver.IsOutdated = true;
                        }
                        catch { driver.DriverDate = "N/A"; }
                    }
                    else
                    {
                        driver.DriverDate = "N/A";
                    }

                    // 분류
                    var devClass = obj["DeviceClass"]?.ToString() ?? "";
                    driver.Category = ClassifyDevice(devClass, name);
                    // Any status other than exactly "OK", including the "Unknown" fallback, counts
                    // as a problem, as does an unsigned driver.
                    driver.HasProblem = driver.Status != "OK" || !driver.IsSigned;

                    drivers.Add(driver);
                }
                catch { /* ignore individual errors */ }
            }
        }
        catch { /* ignore */ }

        // Sorting descending on a bool puts true first, so problem drivers lead each category.
        return drivers
            .OrderBy(d => d.Category)
            .ThenByDescending(d => d.HasProblem)
            .ThenBy(d => d.DeviceName)
            .ToList();
    }

    /// <summary>
    /// 장치 카테고리 분류
    /// </summary>
    private static string ClassifyDevice(string devClass, string name)
    {
        // Class and name are joined and lowercased so a keyword can match either one. Checks run
        // in order and the first match wins. For example, "Net Realtek PCIe GbE Family Controller"
        // hits "net" and becomes network before the audio rule, which also matches "realtek".
        var lower = $"{devClass} {name}".ToLower();

        if (lower.Contains("display") || lower.Contains("gpu") || lower.Contains("graphics")
            || lower.Contains("nvidia") || lower.Contains("radeon")
            || (lower.Contains("intel") && lower.Contains("hd"))) return "그래픽";

        if (lower.Contains("net") || lower.Contains("wifi") || lower.Contains("ethernet")
            || lower.Contains("wireless") || lower.Contains("lan")
            || lower.Contains("bluetooth")) return "네트워크";

        if (lower.Contains("audio") || lower.Contains("sound") || lower.Contains("realtek")) return "오디오";

        if (lower.Contains("disk") || lower.Contains("storage")
            || lower.Contains("sata") || lower.Contains("nvme") || lower.Contains("scsi")) return "저장장치";

        // This check runs after the storage rule, so "USB Mass Storage Device" is classed as
        // storage, not USB.
        if (lower.Contains("usb")) return "USB";

        if (lower.Contains("keyboard") || lower.Contains("mouse") || lower.Contains("hid")
            || lower.Contains("touchpad")) return "입력장치";

        if (lower.Contains("print") || lower.Contains("scanner")) return "프린터/스캐너";

        if (lower.Contains("camera") || lower.Contains("webcam") || lower.Contains("imaging")) return "카메라";

        if (lower.Contains("processor") || lower.Contains("acpi")) return "시스템";

        return "기타";
    }

    /// <summary>
    /// 드라이버 요약 정보
    /// </summary>
    public static (int total, int outdated, int unsigned, int problem) GetSummary(List<DriverInfoItem> drivers)
    {
        // The counts overlap: an unsigned driver is counted both as unsigned and as a problem.
        return (
            drivers.Count,
            drivers.Count(d => d.IsOutdated),
            drivers.Count(d => !d.IsSigned),
            drivers.Count(d => d.HasProblem)
        );
    }
}
