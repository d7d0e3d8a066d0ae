using PCOptimizer.Models;

namespace PCOptimizer.Services;

/// <summary>
/// 프로세스 분류: 필수(Essential) / 주의(Caution) / 안전(Safe).
/// Quick and auto optimize end every windowless Safe process, so a name is Safe only when listed.
/// </summary>
public static class SmartFilter
{
    /// <summary>Windows' own processes, which are never ended.</summary>
    private static readonly HashSet<string> EssentialNames = new(StringComparer.OrdinalIgnoreCase)
    {
        "system", "idle", "registry", "memory compression", "secure system", "smss", "csrss",
        "wininit", "winlogon", "services", "lsass", "lsaiso", "svchost", "dwm", "explorer",
        "fontdrvhost", "sihost", "ctfmon", "conhost", "taskhostw", "runtimebroker", "dllhost",
        "spoolsv", "audiodg", "wudfhost", "searchhost", "searchindexer", "startmenuexperiencehost",
        "shellexperiencehost", "textinputhost", "applicationframehost", "securityhealthservice",
        "msmpeng", "nissrv", "smartscreen", "wmiprvse", "dashost", "userinit",
    };

    /// <summary>Background updaters and tray helpers that can be ended without harm.</summary>
    private static readonly HashSet<string> SafeNames = new(StringComparer.OrdinalIgnoreCase)
    {
        "googleupdate", "microsoftedgeupdate", "onedrivestandaloneupdater", "adobearm",
        "jusched", "jucheck", "ituneshelper", "acrotray", "igfxtray", "hkcmd", "igfxpers",
    };

    public static ProcessClassification Classify(string exeName, int pid)
    {
        var name = StripExe(exeName);
        // PID 0 and 4 are the idle and System processes whatever name they report.
        if (pid is 0 or 4 || EssentialNames.Contains(name) || IsWhitelisted(name))
            return ProcessClassification.Essential;
        return SafeNames.Contains(name) ? ProcessClassification.Safe : ProcessClassification.Caution;
    }

    public static List<string> GetWhitelist() => new(SettingsService.Current.Whitelist);

    /// <summary>Adding a name that is already listed, with or without ".exe", keeps one entry.</summary>
    public static void AddWhitelist(string name)
    {
        if (!IsWhitelisted(StripExe(name)))
            SettingsService.Current.Whitelist.Add(name);
    }

    public static void RemoveWhitelist(string name)
        => SettingsService.Current.Whitelist.RemoveAll(w => StripExe(w).Equals(StripExe(name), StringComparison.OrdinalIgnoreCase));

    private static bool IsWhitelisted(string name)
        => SettingsService.Current.Whitelist.Any(w => StripExe(w).Equals(name, StringComparison.OrdinalIgnoreCase));

    private static string StripExe(string name)
        => name.EndsWith(".exe", StringComparison.OrdinalIgnoreCase) ? name[..^4] : name;
}
