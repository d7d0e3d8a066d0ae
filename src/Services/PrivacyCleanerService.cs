/*
 * Finds browser profile folders and Windows activity-history folders and measures them without
 * deleting anything. GetInstalledBrowsers yields name-to-profile-path pairs that are meant to be
 * fed to ScanBrowserData, which sums file sizes per data category and collects the matching paths.
 * ScanWindowsPrivacy does the same for recent documents, jump lists and the internet cache. Files
 * that cannot be read are skipped, so each total covers only the paths it lists, except in the two
 * top-level folder scans described below.
 */
using System.IO;

namespace PCOptimizer.Services;

/// <summary>브라우저 데이터 항목 (크기 + 파일 경로 목록)</summary>
public record BrowserDataItem(long Size, List<string> Paths);

/// <summary>
/// 개인정보 정리 서비스: 브라우저 데이터/Windows 활동 기록 스캔
/// </summary>
public static class PrivacyCleanerService
{
    /// <summary>설치된 브라우저와 프로필 경로 감지</summary>
    public static Dictionary<string, string> GetInstalledBrowsers()
    {
        var localApp = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        var appData  = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        // Chromium-based browsers point straight at their Default profile, while Firefox points at
        // the parent Profiles folder, which is resolved below.
        var candidates = new Dictionary<string, string>
        {
            ["Chrome"]  = Path.Combine(localApp, "Google", "Chrome", "User Data", "Default"),
            ["Edge"]    = Path.Combine(localApp, "Microsoft", "Edge", "User Data", "Default"),
            ["Whale"]   = Path.Combine(localApp, "Naver", "Naver Whale", "User Data", "Default"),
            ["Firefox"] = Path.Combine(appData,  "Mozilla", "Firefox", "Profiles"),
        };

        var result = new Dictionary<string, string>();
        foreach (var (name, path) in candidates)
        {
            if (name == "Firefox")
            {
                if (Directory.Exists(path))
                {
                    // Only the first profile folder returned is used; GetDirectories gives no sort
                    // guarantee, so with several Firefox profiles only one is scanned.
                    var dirs = Directory.GetDirectories(path);
                    if (dirs.Length > 0) result[name] = dirs[0];
                }
            }
            else
            {
                // Browsers whose folder does not exist are left out, so the result is empty when
                // none are found.
                if (Directory.Exists(path)) result[name] = path;
            }
        }
        return result;
    }

    /// <summary>브라우저 데이터 항목별 크기 및 파일 경로 스캔</summary>
    public static Dictionary<string, BrowserDataItem> ScanBrowserData(string browserName, string browserPath)
    {
        var result = new Dictionary<string, BrowserDataItem>();

        Dictionary<string, string[]> pathPatterns;
        // Any other name, including unrecognised ones, falls back to the Firefox file names, which
        // have no cache category.
        if (browserName is "Chrome" or "Edge" or "Whale")
        {
            pathPatterns = new()
            {
                ["방문기록"]   = new[] { "History", "History-journal" },
                ["쿠키"]       = new[] { "Cookies", "Cookies-journal" },
                ["캐시"]       = new[] { "Cache", "Code Cache", "GPUCache" },
                ["자동완성"]   = new[] { "Web Data", "Web Data-journal" },
            };
        }
        else
        {
            pathPatterns = new()
            {
                ["방문기록"] = new[] { "places.sqlite", "places.sqlite-wal" },
                ["쿠키"]     = new[] { "cookies.sqlite", "cookies.sqlite-wal" },
                ["자동완성"] = new[] { "formhistory.sqlite" },
            };
        }

        // Every category gets an entry even when nothing is found, with size 0 and an empty path
        // list.
        foreach (var (categoryName, patterns) in pathPatterns)
        {
            long   size  = 0;
            var    paths = new List<string>();

            foreach (var pattern in patterns)
            {
                var target = Path.Combine(browserPath, pattern);
                // A pattern can name a folder, such as a cache directory, which is walked
                // recursively, or a single file.
                if (Directory.Exists(target))
                {
                    // Only per-file errors are caught inside this loop; an exception raised by the
                    // enumeration itself leaves the method.
                    foreach (var file in Directory.EnumerateFiles(target, "*", SearchOption.AllDirectories))
                    {
                        // The size and the path are added in the same step, so the list and the
                        // total always agree.
                        try { size += new FileInfo(file).Length; paths.Add(file); } catch { }
                    }
                }
                else if (File.Exists(target))
                {
                    try { size += new FileInfo(target).Length; paths.Add(target); } catch { }
                }
            }
            result[categoryName] = new BrowserDataItem(size, paths);
        }
        return result;
    }

    /// <summary>Windows 개인정보 항목 스캔 (바이트, 파일 수, 파일 경로 목록)</summary>
    public static Dictionary<string, (long Bytes, int Count, List<string> Paths)> ScanWindowsPrivacy()
    {
        var result  = new Dictionary<string, (long, int, List<string>)>();
        var appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        var localApp = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

        // 최근 문서 폴더
        var recentDocs = Path.Combine(appData, "Microsoft", "Windows", "Recent");
        // GetFiles reads only the top level, so the jump-list subfolder below is measured
        // separately rather than included here.
        if (Directory.Exists(recentDocs))
        {
            var files     = Directory.GetFiles(recentDocs).ToList();
            // An unreadable file adds 0 bytes but is still counted and listed, unlike the
            // recursive scans.
            var recentDocsBytes = files.Sum(f => { try { return new FileInfo(f).Length; } catch { return 0L; } });
            result["최근 문서"] = (recentDocsBytes, files.Count, files);
        }

        // 점프 목록
        var jumpList = Path.Combine(recentDocs, "AutomaticDestinations");
        // This folder sits inside Recent, but its files are not in the recent-documents entry
        // because that scan is top-level only.
        if (Directory.Exists(jumpList))
        {
            var files     = Directory.GetFiles(jumpList).ToList();
            var jumpBytes = files.Sum(f => { try { return new FileInfo(f).Length; } catch { return 0L; } });
            result["점프 리스트"] = (jumpBytes, files.Count, files);
        }

        // 인터넷 캐시
        var inetCache = Path.Combine(localApp, "Microsoft", "Windows", "INetCache");
        if (Directory.Exists(inetCache))
        {
            var files = new List<string>();
            long bytes = 0;
            // The outer catch stops enumeration at the first folder-level error but keeps what was
            // gathered, so a partial total is still stored.
            try
            {
                foreach (var file in Directory.EnumerateFiles(inetCache, "*", SearchOption.AllDirectories))
                {
                    try { bytes += new FileInfo(file).Length; files.Add(file); } catch { }
                }
            }
            catch { }
            // The key is present whenever the folder exists, even if it holds no readable files.
            result["인터넷 캐시"] = (bytes, files.Count, files);
        }

        return result;
    }
}
