/*
 * Builds a fixed list of cleanup categories and scans one category at a time, filling it with the
 * files it would remove, their count and their total size. It also deletes a given list of files
 * or empties the recycle bin through shell32. ScanCategory first resets the category, then follows
 * one of three paths. The recycle bin is only measured through a shell call and gets no file
 * paths. Windows.old is walked in full. Every other key maps to a set of folders and file patterns
 * that are searched recursively. Unreadable files and folders are skipped silently, so the totals
 * cover only what could be read.
 */
using System.IO;
using System.Runtime.InteropServices;
using PCOptimizer.Models;

namespace PCOptimizer.Services;

/// <summary>
/// 디스크 정리 서비스
/// </summary>
public static class DiskCleanerService
{
    // 휴지통 관련 P/Invoke
    [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
    private static extern int SHEmptyRecycleBin(IntPtr hwnd, string? pszRootPath, uint dwFlags);

    /// <summary>
    /// Called with a null root path below, which asks for the combined size and item count of the
    /// recycle bins on all drives.
    /// </summary>
    [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
    private static extern int SHQueryRecycleBin(string? pszRootPath, ref SHQUERYRBINFO pSHQueryRBInfo);

    /// <summary>
    /// Sequential layout keeps the fields in the order the native call writes them: a size field
    /// followed by two 64-bit counters.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct SHQUERYRBINFO
    {
        /// <summary>
        /// Must be set to the struct's own byte size before the call, as ScanCategory does with
        /// Marshal.SizeOf.
        /// </summary>
        public int cbSize;
        public long i64Size;
        public long i64NumItems;
    }

    /// <summary>
    /// 사용 가능한 정리 카테고리 목록
    /// </summary>
    public static List<CleanupCategory> GetCategories()
    {
        // A new list is built on every call, so a caller may change IsSelected on the returned
        // items without affecting later calls. Windows.old is explicitly created unselected. The
        // recycle bin is flagged IsSpecial because ScanCategory only measures it and lists no file
        // paths for it.
        return
        [
            new() { Key = "windows_temp", Label = "Windows 임시 파일" },
            new() { Key = "system_cache", Label = "시스템 캐시" },
            new() { Key = "log_files", Label = "로그 파일" },
            new() { Key = "crash_dumps", Label = "크래시 덤프" },
            new() { Key = "update_cache", Label = "Windows 업데이트 캐시" },
            new() { Key = "browser_cache", Label = "브라우저 캐시" },
            new() { Key = "windows_old", Label = "이전 Windows 설치 (Windows.old)", IsSelected = false },
            new() { Key = "recycle_bin", Label = "휴지통", IsSpecial = true },
        ];
    }

    /// <summary>
    /// 카테고리별 대상 파일 스캔
    /// </summary>
    public static CleanupCategory ScanCategory(CleanupCategory cat)
    {
        var tempPath = Path.GetTempPath();
        var winDir = Environment.GetFolderPath(Environment.SpecialFolder.Windows);
        var localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

        // Clearing first makes a rescan replace earlier results instead of adding to them. Each
        // branch returns the same instance it was given.
        cat.Files.Clear();
        cat.TotalSize = 0;
        cat.FileCount = 0;

        if (cat.Key == "recycle_bin")
        {
            var info = new SHQUERYRBINFO { cbSize = Marshal.SizeOf<SHQUERYRBINFO>() };
            // A return of 0 (S_OK) means success. On any other result the category keeps zero size
            // and zero count.
            if (SHQueryRecycleBin(null, ref info) == 0)
            {
                cat.TotalSize = info.i64Size;
                cat.FileCount = (int)info.i64NumItems;
            }
            return cat;
        }

        if (cat.Key == "windows_old")
        {
            // Windows.old sits at the root of the drive Windows is on. For example, C:\Windows
            // gives the root C:\ and the target C:\Windows.old. The C:\ fallback is used only when
            // no root can be taken.
            var drive = Path.GetPathRoot(winDir) ?? "C:\\";
            var windowsOld = Path.Combine(drive, "Windows.old");
            if (Directory.Exists(windowsOld))
            {
                // An exception during enumeration, such as a denied subfolder, ends the walk.
                // Paths already added to Files stay there, but TotalSize and FileCount stay zero
                // because they are assigned only after the loop completes.
                try
                {
                    long totalSize = 0;
                    int count = 0;
                    foreach (var f in Directory.EnumerateFiles(windowsOld, "*", SearchOption.AllDirectories))
                    {
                        try
                        {
                            var fi = new FileInfo(f);
                            totalSize += fi.Length;
                            count++;
                            cat.Files.Add(f);
                        }
                        catch { /* ignore */ }
                    }
                    cat.TotalSize = totalSize;
                    cat.FileCount = count;
                }
                catch { /* ignore */ }
            }
            return cat;
        }

        // Unknown keys get an empty array, so the loops below find nothing and the category comes
        // back with zero totals.
        var scanDirs = cat.Key switch
        {
            "windows_temp" => new[] { tempPath, Path.Combine(winDir, "Temp") },
            "system_cache" => new[]
            {
                Path.Combine(localAppData, "Microsoft", "Windows", "Explorer"),
            },
            "log_files" => new[]
            {
                Path.Combine(winDir, "Logs"),
                tempPath,
            },
            "crash_dumps" => new[]
            {
                Path.Combine(localAppData, "CrashDumps"),
            },
            "update_cache" => new[]
            {
                Path.Combine(winDir, "SoftwareDistribution", "Download"),
            },
            "browser_cache" => new[]
            {
                Path.Combine(localAppData, "Google", "Chrome", "User Data", "Default", "Cache"),
                Path.Combine(localAppData, "Google", "Chrome", "User Data", "Default", "Code Cache"),
                Path.Combine(localAppData, "Microsoft", "Edge", "User Data", "Default", "Cache"),
                Path.Combine(localAppData, "Microsoft", "Edge", "User Data", "Default", "Code Cache"),
                Path.Combine(localAppData, "Naver", "Naver Whale", "User Data", "Default", "Cache"),
            },
            _ => Array.Empty<string>(),
        };

        // Categories without a pattern entry take every file. Because windows_temp and log_files
        // both include the temp folder, a .log file there is counted in both categories.
        var filePatterns = cat.Key switch
        {
            "log_files" => new[] { "*.log" },
            "crash_dumps" => new[] { "*.dmp", "*.mdmp" },
            "system_cache" => new[] { "thumbcache_*.db", "iconcache_*.db" },
            _ => new[] { "*" },
        };

        foreach (var scanDir in scanDirs)
        {
            // Folders that do not exist, such as those of a browser that is not installed, are
            // skipped without error.
            if (!Directory.Exists(scanDir)) continue;
            // An enumeration error ends only the current folder's remaining patterns, and the next
            // folder is still scanned. Unlike the Windows.old branch, totals here are updated per
            // file, so files counted before the error are kept.
            try
            {
                foreach (var pattern in filePatterns)
                {
                    foreach (var f in Directory.EnumerateFiles(scanDir, pattern, SearchOption.AllDirectories))
                    {
                        try
                        {
                            var fi = new FileInfo(f);
                            cat.Files.Add(f);
                            cat.TotalSize += fi.Length;
                            cat.FileCount++;
                        }
                        catch { /* ignore */ }
                    }
                }
            }
            catch { /* ignore */ }
        }

        return cat;
    }

    /// <summary>
    /// 선택된 파일 정리 (삭제)
    /// </summary>
    public static (int cleaned, long bytesFreed, int errors) CleanFiles(List<string> files)
    {
        // Each file is handled on its own.
        int cleaned = 0;
        int errors = 0;
        long bytesFreed = 0;

        foreach (var file in files)
        {
            try
            {
                var fi = new FileInfo(file);
                // The size is read before Delete because it cannot be read once the file is gone.
                // A missing, locked or denied file adds one to errors and nothing to bytesFreed.
                long size = fi.Length;
                fi.Delete();
                cleaned++;
                bytesFreed += size;
            }
            catch
            {
                errors++;
            }
        }

        return (cleaned, bytesFreed, errors);
    }

    /// <summary>
    /// 휴지통 비우기
    /// </summary>
    public static bool EmptyRecycleBin()
    {
        try
        {
            // A null root empties the bins of all drives. Only a result of 0 (S_OK) returns true;
            // any other result or an exception returns false.
            var result = SHEmptyRecycleBin(IntPtr.Zero, null,
                0x0001 | 0x0002 | 0x0004); // NOCONFIRMATION | NOPROGRESSUI | NOSOUND
            return result == 0;
        }
        catch
        {
            return false;
        }
    }
}
