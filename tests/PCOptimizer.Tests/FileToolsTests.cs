/*
 * Runs the file services on files written under a fresh temp root. It covers duplicate grouping
 * and deletion, the largest-file scanner with extension stats and deletion of selected entries,
 * temp-folder cleaning, and browser-profile discovery. TempEnvironment points TMPDIR, HOME and the
 * XDG folders into that root, so the services find the test's files rather than the machine's.
 * Because those variables are process-wide, the class runs in the non-parallel collection.
 */
using PCOptimizer.Models;
using PCOptimizer.Services;

namespace PCOptimizer.Tests;

[Collection("environment")]
public class FileToolsTests
{
    /// <summary>
    /// Gives size copies of one byte value; the same size with a different fill makes files that
    /// match in length but not in content.
    /// </summary>
    private static byte[] Bytes(int size, byte fill) => Enumerable.Repeat(fill, size).ToArray();

    [Fact]
    public void DuplicateFinder_GroupsIdenticalFiles_DeletesCopiesKeepsOriginal()
    {
        using var env = new TempEnvironment();
        var root = Path.Combine(env.Root, "dup");
        // The test expects the 2020 copy, which has the earliest write time, to be the one marked
        // original.
        var original = env.WriteFile("dup/a/photo.jpg", Bytes(4096, 1), new DateTime(2020, 1, 1));
        var copy1 = env.WriteFile("dup/b/photo (1).jpg", Bytes(4096, 1), new DateTime(2022, 1, 1));
        var copy2 = env.WriteFile("dup/c/photo.jpg", Bytes(4096, 1), new DateTime(2023, 1, 1));
        // Same length but different bytes, so it stays out of the group; unique.bin differs in
        // length.
        env.WriteFile("dup/same-size-other.jpg", Bytes(4096, 2));
        env.WriteFile("dup/unique.bin", Bytes(5000, 1));

        var groups = DuplicateFinderService.Scan(root, 1024, CancellationToken.None);

        var group = Assert.Single(groups);
        Assert.Equal(3, group.Count);
        Assert.Equal(4096, group.FileSize);
        Assert.Equal(original, group.Files.Single(f => f.IsOriginal).FullPath);

        // Even with the original ticked, only the two copies go: 2 × 4096 = 8192 bytes freed.
        foreach (var f in group.Files) f.IsSelected = true;
        var (cleaned, freed) = DuplicateFinderService.DeleteSelected(groups);
        Assert.Equal(2, cleaned);
        Assert.Equal(8192, freed);
        Assert.True(File.Exists(original));
        Assert.False(File.Exists(copy1) || File.Exists(copy2));
    }

    [Fact]
    public void DuplicateFinder_LeavesOutSmallAndDifferingLargeFiles_AndCancelledScanGivesNothing()
    {
        using var env = new TempEnvironment();
        var root = Path.Combine(env.Root, "dup");
        // These two are identical but below the 1024-byte minimum, so they form no group.
        env.WriteFile("dup/small1.txt", Bytes(100, 7));
        env.WriteFile("dup/small2.txt", Bytes(100, 7));
        env.WriteFile("dup/big1.bin", Bytes(2048, 3));
        env.WriteFile("dup/big2.bin", Bytes(2048, 3));
        // Over 10 MiB, alike at the start, middle and end but not at 1 MiB.
        var video = Bytes(10 * 1024 * 1024 + 65536, 5);
        env.WriteFile("dup/video1.mkv", video);
        // Since only the 2048-byte pair is grouped, the comparison does tell these videos apart at
        // the byte at 1 MiB.
        video[1024 * 1024] = 6;
        env.WriteFile("dup/video2.mkv", video);

        var groups = DuplicateFinderService.Scan(root, 1024, CancellationToken.None);
        Assert.Equal(2048, Assert.Single(groups).FileSize);

        // A token that is already cancelled makes Scan return nothing rather than throw, even with
        // a minimum of 0.
        Assert.Empty(DuplicateFinderService.Scan(root, 0, new CancellationToken(true)));
    }

    [Fact]
    public void LargeFileScanner_FindsLargestAboveMinimum_StatsAndDeletesSelected()
    {
        using var env = new TempEnvironment();
        var root = Path.Combine(env.Root, "drive");
        env.WriteFile("drive/movie.MP4", Bytes(5000, 1));
        env.WriteFile("drive/sub/archive.zip", Bytes(4000, 1));
        // This file has no extension; the 9,000-byte file under other/windows is expected to be
        // left out of the results.
        env.WriteFile("drive/sub/deep/disk", Bytes(3000, 1));
        env.WriteFile("drive/small.txt", Bytes(500, 1));
        env.WriteFile("drive/other/windows/huge.sys", Bytes(9000, 1));

        // The 1000-byte minimum drops small.txt (500), and the rest come largest first: 5000,
        // 4000, 3000.
        var all = LargeFileScannerService.Scan(root, 1000, 10, CancellationToken.None);
        Assert.Equal(new[] { "movie.MP4", "archive.zip", "disk" }, all.Select(f => f.FileName));
        // The extension is lower-cased while FileName keeps its case.
        Assert.Equal(".mp4", all[0].Extension);

        // A limit of 2 keeps the two largest.
        var top2 = LargeFileScannerService.Scan(root, 1000, 2, CancellationToken.None);
        Assert.Equal(new long[] { 5000, 4000 }, top2.Select(f => f.Size));

        var stats = LargeFileScannerService.GetExtensionStats(all);
        Assert.Equal((1, 5000L), stats[".mp4"]);
        Assert.Equal((1, 3000L), stats["(없음)"]);

        // all[1] is archive.zip (4000 bytes), the only entry ticked.
        all[1].IsSelected = true;
        var (deleted, freed) = LargeFileScannerService.DeleteFiles(all);
        Assert.Equal((1, 4000L), (deleted, freed));
        Assert.False(File.Exists(all[1].FullPath));
        Assert.True(File.Exists(all[0].FullPath) && File.Exists(all[2].FullPath));
    }

    [Fact]
    public void DiskCleaner_ScansTempFolder_RescanReplaces_CleanCountsMissingAsError()
    {
        using var env = new TempEnvironment();
        env.WriteFile("tmpdir/a.tmp", Bytes(100, 1));
        env.WriteFile("tmpdir/nested/b.log", Bytes(300, 1));

        // The category is selected by default and reads the TMPDIR folder recursively: 100 + 300 =
        // 400 bytes in 2 files.
        var cat = DiskCleanerService.GetCategories().Single(c => c.Key == "windows_temp");
        Assert.True(cat.IsSelected);
        DiskCleanerService.ScanCategory(cat);
        Assert.Equal(2, cat.FileCount);
        Assert.Equal(400, cat.TotalSize);

        // A rescan replaces the earlier result rather than adding to it, so the counts do not
        // double.
        DiskCleanerService.ScanCategory(cat);
        Assert.Equal(2, cat.Files.Count);
        Assert.Equal(400, cat.TotalSize);

        // A path that does not exist counts as one error, while the two real files give 2 cleaned
        // and 400 bytes.
        var files = cat.Files.Append(Path.Combine(env.Tmp, "gone.tmp")).ToList();
        var (cleaned, freed, errors) = DiskCleanerService.CleanFiles(files);
        Assert.Equal((2, 400L, 1), (cleaned, freed, errors));
        Assert.Empty(Directory.GetFiles(env.Tmp, "*", SearchOption.AllDirectories));
    }

    [Fact]
    public void PrivacyCleaner_FindsBrowsersAndSumsTheirData()
    {
        using var env = new TempEnvironment();
        // The profiles sit under the XDG data and config folders that TempEnvironment created.
        var chrome = Path.Combine(env.Root, "xdg_data_home", "Google", "Chrome", "User Data", "Default");
        var firefox = Path.Combine(env.Root, "xdg_config_home", "Mozilla", "Firefox", "Profiles", "abc.default");
        env.WriteFile(Path.Combine(chrome, "Cache", "data_1"), Bytes(1000, 1));
        env.WriteFile(Path.Combine(chrome, "Cache", "sub", "data_2"), Bytes(500, 1));
        env.WriteFile(Path.Combine(chrome, "History"), Bytes(200, 1));
        env.WriteFile(Path.Combine(firefox, "places.sqlite"), Bytes(300, 1));

        var browsers = PrivacyCleanerService.GetInstalledBrowsers();
        Assert.Equal(chrome, browsers["Chrome"]);
        Assert.Equal(firefox, browsers["Firefox"]);
        Assert.Equal(2, browsers.Count);

        // Cache is summed recursively (1000 + 500 = 1500 over 2 paths); categories with no files
        // still appear, with size 0 and no paths.
        var data = PrivacyCleanerService.ScanBrowserData("Chrome", chrome);
        Assert.Equal(1500, data["캐시"].Size);
        Assert.Equal(2, data["캐시"].Paths.Count);
        Assert.Equal(200, data["방문기록"].Size);
        Assert.Equal(0, data["쿠키"].Size);
        Assert.Empty(data["자동완성"].Paths);

        // Firefox gets three categories, and places.sqlite counts toward history.
        var ff = PrivacyCleanerService.ScanBrowserData("Firefox", firefox);
        Assert.Equal(300, ff["방문기록"].Size);
        Assert.Equal(3, ff.Count);
        Assert.Equal(0, ff["쿠키"].Size);
    }
}
