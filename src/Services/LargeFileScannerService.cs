/*
 * Walks a folder tree for files at or above a size threshold and returns the largest ones, up to
 * maxResults. It skips the recycle bin, System Volume Information, the Windows, program and
 * ProgramData folders, and reparse points. The recursive walk shares one results list and a file
 * counter passed by ref, which triggers progress reports. GetExtensionStats and DeleteFiles work
 * on the returned list.
 */
using System.IO;
using PCOptimizer.Models;

namespace PCOptimizer.Services;

/// <summary>
/// 대용량 파일 스캐닝 서비스
/// </summary>
public static class LargeFileScannerService
{
    /// <summary>
    /// 대용량 파일 찾기
    /// </summary>
    public static List<LargeFileInfo> Scan(string rootPath, long minSizeBytes, int maxResults,
        CancellationToken ct, Action<int>? onProgress = null)
    {
        var results = new List<LargeFileInfo>();
        int scanned = 0;

        try
        {
            var root = new DirectoryInfo(rootPath);
            // Passing scanned by ref keeps one running count across all recursion levels, so
            // progress fires at 500, 1000 and so on overall.
            ScanDirectory(root, minSizeBytes, results, ref scanned, ct, onProgress);
        }
        catch { /* ignore */ }

        // Every match is kept until the walk ends, then sorted by size and cut. A maxResults of 0
        // or less gives an empty list.
        return results
            .OrderByDescending(f => f.Size)
            .Take(maxResults)
            .ToList();
    }

    /// <summary>
    /// 디렉토리 재귀 스캔
    /// </summary>
    private static void ScanDirectory(DirectoryInfo dir, long minSize,
        List<LargeFileInfo> results, ref int scanned, CancellationToken ct, Action<int>? onProgress)
    {
        // Cancellation only stops the walk. Scan still sorts and returns what was found so far.
        if (ct.IsCancellationRequested) return;

        try
        {
            foreach (var file in dir.EnumerateFiles())
            {
                if (ct.IsCancellationRequested) return;
                scanned++;
                if (scanned % 500 == 0) onProgress?.Invoke(scanned);

                try
                {
                    if (file.Length >= minSize)
                    {
                        results.Add(new LargeFileInfo
                        {
                            FullPath = file.FullName,
                            FileName = file.Name,
                            Directory = file.DirectoryName ?? "",
                            Size = file.Length,
                            LastModified = file.LastWriteTime,
                            Extension = file.Extension.ToLower(),
                        });
                    }
                }
                catch { /* ignore */ }
            }

            foreach (var subDir in dir.EnumerateDirectories())
            {
                if (ct.IsCancellationRequested) return;
                var name = subDir.Name.ToLower();
                // Names are compared at every depth, so any folder named "windows" is skipped, not
                // just the system one.
                if (name is "$recycle.bin" or "system volume information" or "windows"
                    or "program files" or "program files (x86)" or "programdata") continue;

                try
                {
                    // Junctions and symbolic links are not followed, which avoids loops and
                    // counting a folder twice.
                    if ((subDir.Attributes & FileAttributes.ReparsePoint) != 0) continue;
                    ScanDirectory(subDir, minSize, results, ref scanned, ct, onProgress);
                }
                catch { /* ignore */ }
            }
        }
        catch { /* ignore */ }
    }

    /// <summary>
    /// 확장자별 통계
    /// </summary>
    public static Dictionary<string, (int count, long totalSize)> GetExtensionStats(List<LargeFileInfo> files)
    {
        // Extensions were lowercased at scan time, so ".MP4" and ".mp4" share one key. Files
        // without an extension are grouped under "(없음)".
        return files
            .GroupBy(f => string.IsNullOrEmpty(f.Extension) ? "(없음)" : f.Extension)
            .ToDictionary(g => g.Key, g => (g.Count(), g.Sum(f => f.Size)));
    }

    /// <summary>
    /// 선택된 파일 삭제
    /// </summary>
    public static (int deleted, long bytesFreed) DeleteFiles(List<LargeFileInfo> files)
    {
        int deleted = 0;
        long bytesFreed = 0;

        // Only selected entries are deleted. Files already gone are skipped and not counted, and
        // delete errors are ignored.
        foreach (var f in files.Where(f => f.IsSelected))
        {
            try
            {
                if (File.Exists(f.FullPath))
                {
                    var size = new FileInfo(f.FullPath).Length;
                    File.Delete(f.FullPath);
                    deleted++;
                    bytesFreed += size;
                }
            }
            catch { /* ignore */ }
        }

        return (deleted, bytesFreed);
    }
}
