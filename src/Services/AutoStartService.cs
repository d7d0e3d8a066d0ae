/*
 * Adds, checks and removes a value named PCManagerPro under the current user's Run registry key.
 * The value's data is the quoted path of the running executable followed by --minimized. Each
 * method returns false instead of throwing when the key cannot be opened or any exception occurs.
 */
using Microsoft.Win32;

namespace PCOptimizer.Services;

/// <summary>
/// Windows 시작 시 자동 실행 등록/해제 (HKCU Run 레지스트리).
/// </summary>
public static class AutoStartService
{
    private const string AppName = "PCManagerPro";
    private const string RunKeyPath = @"Software\Microsoft\Windows\CurrentVersion\Run";

    public static bool IsRegistered()
    {
        try
        {
            using var key = Registry.CurrentUser.OpenSubKey(RunKeyPath, false);
            // Only the value's presence is checked, not whether it points at the current
            // executable.
            return key?.GetValue(AppName) != null;
        }
        catch { return false; }
    }

    public static bool Register()
    {
        try
        {
            // An unavailable main module path makes Register return false without touching the
            // registry.
            string exePath = System.Diagnostics.Process.GetCurrentProcess().MainModule?.FileName ?? "";
            if (string.IsNullOrEmpty(exePath)) return false;

            using var key = Registry.CurrentUser.OpenSubKey(RunKeyPath, true);
            if (key == null) return false;
            key.SetValue(AppName, $"\"{exePath}\" --minimized");
            return true;
        }
        catch { return false; }
    }

    public static bool Unregister()
    {
        try
        {
            using var key = Registry.CurrentUser.OpenSubKey(RunKeyPath, true);
            if (key == null) return false;
            // Passing false means a missing value is not an error, so unregistering twice still
            // returns true.
            key.DeleteValue(AppName, false);
            return true;
        }
        catch { return false; }
    }
}
