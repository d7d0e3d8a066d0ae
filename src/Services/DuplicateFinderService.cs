/*
 * Finds groups of identical files under a folder in three passes. First it collects files at or
 * above a minimum size, keyed by exact length. Then it hashes only the lengths shared by two or
 * more files. Finally it keeps the hashes that two or more files share. Each group lists its files
 * oldest first, marks the oldest as the original, and groups are ordered by reclaimable space.
 * Cancellation is checked throughout and returns an empty list, not partial results.
 */
using System.IO;
using System.Security.Cryptography;
using PCOptimizer.Models;

namespace PCOptimizer.Services;

/// <summary>
/// 중복 파일 검색 서비스
/// </summary>
public static class DuplicateFinderService
{
    /// <summary>
    /// 중복 파일 검색
    /// </summary>
    public static List<DuplicateFileGroup> Scan(string rootPath, long minSizeBytes,
        CancellationToken ct, Action<string>? onStatus = null)
    {
        onStatus?.Invoke("파일 목록 수집 중...");

        // 1단계: 파일 크기별 그룹핑
        var sizeGroups = new Dictionary<long, List<string>>();
        // A file whose length no other file shares cannot have a duplicate. Grouping by length
        // first means only files that share a length are read and hashed.
        CollectFiles(new DirectoryInfo(rootPath), minSizeBytes, sizeGroups, ct);

        if (ct.IsCancellationRequested) return [];

        // 2단계: 후보 그룹 필터링 (2개 이상)
        var candidates = sizeGroups.Where(g => g.Value.Count >= 2).ToList();
        onStatus?.Invoke($"해시 비교 대상: {candidates.Sum(g => g.Value.Count)}개 파일");

        // 3단계: 해시 기반 중복 검색
        var hashGroups = new Dictionary<string, List<(string path, long size, DateTime modified)>>();
        int processed = 0;
        int totalCandidates = candidates.Sum(g => g.Value.Count);

        foreach (var (size, paths) in candidates)
        {
            if (ct.IsCancellationRequested) return [];

            foreach (var filePath in paths)
            {
                if (ct.IsCancellationRequested) return [];
                processed++;
                // Status is reported on every 50th file, so 120 candidates produce reports at 50
                // and 100.
                if (processed % 50 == 0)
                    onStatus?.Invoke($"해시 계산 중... ({processed}/{totalCandidates})");

                try
                {
                    // A file that cannot be opened or hashed is left out. If that leaves its group
                    // with a single file, the group is dropped below.
                    var hash = ComputeFileHash(filePath);
                    var fi = new FileInfo(filePath);
                    if (!hashGroups.ContainsKey(hash))
                        hashGroups[hash] = [];
                    hashGroups[hash].Add((filePath, fi.Length, fi.LastWriteTime));
                }
                catch { /* ignore */ }
            }
        }

        // 결과 변환
        var result = new List<DuplicateFileGroup>();
        foreach (var (hash, files) in hashGroups)
        {
            if (files.Count < 2) continue;

            // Oldest LastWriteTime comes first and becomes the original, which DeleteSelected
            // never removes.
            var sorted = files.OrderBy(f => f.modified).ToList();
            var group = new DuplicateFileGroup
            {
                Hash = hash[..8],
                FileSize = sorted[0].size,
            };

            for (int i = 0; i < sorted.Count; i++)
            {
                var (path, size, modified) = sorted[i];
                group.Files.Add(new DuplicateFileEntry
                {
                    FullPath = path,
                    FileName = Path.GetFileName(path),
                    Directory = Path.GetDirectoryName(path) ?? "",
                    LastModified = modified,
                    IsOriginal = i == 0,
                });
            }

            result.Add(group);
        }

        // Groups are ranked by FileSize × (Count − 1). For example, FileSize 100 MB with Count 3
        // scores 200 MB and ranks above FileSize 150 MB with Count 2, which scores 150 MB.
        return result.OrderByDescending(g => g.FileSize * (g.Count - 1)).ToList();
    }

    /// <summary>
    /// 파일 수집 (크기별 그룹핑)
    /// </summary>
    private static void CollectFiles(DirectoryInfo dir, long minSize,
        Dictionary<long, List<string>> sizeGroups, CancellationToken ct)
    {
        if (ct.IsCancellationRequested) return;

        // If a folder cannot be listed it is skipped. An error partway through ends that folder's
        // remaining files and subfolders only.
        try
        {
            foreach (var file in dir.EnumerateFiles())
            {
                if (ct.IsCancellationRequested) return;
                try
                {
                    // With minSize 0, empty files are included. They all share length 0 and the
                    // same hash, so they form one group.
                    if (file.Length >= minSize)
                    {
                        if (!sizeGroups.ContainsKey(file.Length))
                            sizeGroups[file.Length] = [];
                        sizeGroups[file.Length].Add(file.FullName);
                    }
                }
                catch { /* ignore */ }
            }

            foreach (var subDir in dir.EnumerateDirectories())
            {
                if (ct.IsCancellationRequested) return;
                var name = subDir.Name.ToLower();
                // Names are lowercased so the comparison ignores case, and these two folders are
                // skipped at any depth.
                if (name is "$recycle.bin" or "system volume information") continue;
                try
                {
                    // Junctions and symbolic links are not followed, so a link back up the tree
                    // cannot cause endless recursion or scan a folder twice.
                    if ((subDir.Attributes & FileAttributes.ReparsePoint) != 0) continue;
                    CollectFiles(subDir, minSize, sizeGroups, ct);
                }
                catch { /* ignore */ }
            }
        }
        catch { /* ignore */ }
    }

    /// <summary>
    /// MD5 파일 해시 계산 (대용량 부분 해시)
    /// </summary>
    private static string ComputeFileHash(string filePath)
    {
        using var stream = File.OpenRead(filePath);
        var fileSize = stream.Length;

        // Above 10 MiB (10,485,760 bytes), the file is hashed 8 KiB at a time from start to end,
        // so every byte decides equality for large files too.
        if (fileSize > 10L * 1024 * 1024)
        {
            using var md5 = MD5.Create();
            var chunk = new byte[8192];

            int read;
            while ((read = stream.Read(chunk, 0, chunk.Length)) > 0)
                md5.TransformBlock(chunk, 0, read, chunk, 0);
            // A zero-length final block completes the digest after all data has gone through
            // TransformBlock; md5.Hash is only available after this call.
            md5.TransformFinalBlock(chunk, 0, 0);

            return Convert.ToHexString(md5.Hash!);
        }
        else
        {
            // Both branches produce the uppercase hex MD5 of the whole file content, so files of
            // any size are compared by the same kind of key.
            return Convert.ToHexString(MD5.HashData(stream));
        }
    }

    /// <summary>
    /// 선택된 중복 파일 삭제 (원본 제외)
    /// </summary>
    public static (int cleaned, long bytesFreed) DeleteSelected(List<DuplicateFileGroup> groups)
    {
        int cleaned = 0;
        long bytesFreed = 0;

        foreach (var group in groups)
        {
            // Entries marked as the original are never deleted, even if they are selected.
            var selected = group.Files.Where(f => f.IsSelected && !f.IsOriginal).ToList();
            foreach (var f in selected)
            {
                try
                {
                    // Files already gone are skipped and not counted. Other errors are ignored and
                    // not reported.
                    if (File.Exists(f.FullPath))
                    {
                        var size = new FileInfo(f.FullPath).Length;
                        File.Delete(f.FullPath);
                        cleaned++;
                        bytesFreed += size;
                    }
                }
                catch { /* ignore */ }
            }
        }

        return (cleaned, bytesFreed);
    }
}
