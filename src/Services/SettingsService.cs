using System.IO;
using System.Text.Json;
using PCOptimizer.Models;

namespace PCOptimizer.Services;

/// <summary>
/// 설정 저장/불러오기 (%AppData%\PCManagerPro\settings.json).
/// </summary>
public static class SettingsService
{
    private static readonly JsonSerializerOptions Options = new() { WriteIndented = true };

    public static AppSettings Current { get; private set; } = new();

    private static string FilePath => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "PCManagerPro", "settings.json");

    /// <summary>A missing or unreadable file loads the defaults.</summary>
    public static void Load()
    {
        try
        {
            Current = JsonSerializer.Deserialize<AppSettings>(File.ReadAllText(FilePath), Options) ?? new();
        }
        catch { Current = new(); }
    }

    /// <summary>Called on exit without a try/catch, so a failed write is dropped silently.</summary>
    public static void Save()
    {
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Current, Options));
        }
        catch { }
    }
}
