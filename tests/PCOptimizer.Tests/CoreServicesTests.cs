/*
 * Tests three static services that hold process-wide state: disk figures and the score bonus,
 * settings saved and loaded under the test's own temp folder, and process classification with a
 * user exception list. OptimizationBonus and SettingsService.Current are static and live for the
 * whole process. For that reason the class runs in the non-parallel "environment" collection, and
 * the bonus is put back in a finally block.
 */
using PCOptimizer.Models;
using PCOptimizer.Services;

namespace PCOptimizer.Tests;

[Collection("environment")]
public class CoreServicesTests
{
    [Fact]
    public void Dashboard_ReadsDiskAndScoreRisesWithBonus()
    {
        // Used plus free must equal the total exactly, and the percentage must fall between 0 and
        // 100.
        var (total, used, free, pct) = SystemInfoService.GetDiskInfo("/");
        Assert.True(total > 0);
        Assert.Equal(total, used + free);
        Assert.InRange(pct, 0, 100);

        // The reset happens in finally, so a failed assert cannot leave a raised score behind for
        // later tests.
        try
        {
            SystemInfoService.OptimizationBonus = 0;
            int before = SystemInfoService.GetSystemScore();
            SystemInfoService.OptimizationBonus = 10;
            Assert.True(SystemInfoService.GetSystemScore() > before);
        }
        finally { SystemInfoService.OptimizationBonus = 0; }
    }

    [Fact]
    public void Settings_SavedAndLoadedBack_MissingFileGivesDefaults()
    {
        // The fresh temp folder holds no settings file, so Load yields defaults, among them a
        // 30-minute interval.
        using var env = new TempEnvironment();
        SettingsService.Load();
        Assert.Equal(30, SettingsService.Current.AutoOptimizeIntervalMinutes);

        SettingsService.Current.AutoOptimize = true;
        SettingsService.Current.AutoOptimizeIntervalMinutes = 60;
        SettingsService.Current.OptimizationBonus = 7;
        SettingsService.Current.PingHosts = new() { "127.0.0.1" };
        // The whitelist is saved together with the settings, as the reload check at the end shows.
        SmartFilter.AddWhitelist("myapp.exe");
        SettingsService.Save();

        SettingsService.Load();
        Assert.True(SettingsService.Current.AutoOptimize);
        Assert.Equal(60, SettingsService.Current.AutoOptimizeIntervalMinutes);
        Assert.Equal(7, SettingsService.Current.OptimizationBonus);
        Assert.Equal(new[] { "127.0.0.1" }, SettingsService.Current.PingHosts);
        Assert.Equal(new[] { "myapp.exe" }, SmartFilter.GetWhitelist());

        // Single also checks that exactly one settings.json was written; after it is corrupted,
        // Load falls back to defaults instead of throwing, and the whitelist is emptied too.
        File.WriteAllText(Directory.GetFiles(env.Root, "settings.json", SearchOption.AllDirectories).Single(), "{ not json");
        SettingsService.Load();
        Assert.False(SettingsService.Current.AutoOptimize);
        Assert.Empty(SmartFilter.GetWhitelist());
    }

    [Fact]
    public void SmartFilter_ClassifiesByListsAndExceptionList()
    {
        using var env = new TempEnvironment();
        SettingsService.Load();

        // Names match without regard to case, PID 4 is Essential whatever its name, unknown names
        // are Caution, and jusched is on the Safe list.
        Assert.Equal(ProcessClassification.Essential, SmartFilter.Classify("csrss.exe", 500));
        Assert.Equal(ProcessClassification.Essential, SmartFilter.Classify("SVCHOST.EXE", 900));
        Assert.Equal(ProcessClassification.Essential, SmartFilter.Classify("anything.exe", 4));
        Assert.Equal(ProcessClassification.Caution, SmartFilter.Classify("someunknownapp.exe", 1234));
        Assert.Equal(ProcessClassification.Safe, SmartFilter.Classify("jusched.exe", 1234));

        // A name matches with or without ".exe", and is listed once.
        SmartFilter.AddWhitelist("jusched");
        SmartFilter.AddWhitelist("JUSCHED.exe");
        Assert.Single(SmartFilter.GetWhitelist());
        // A whitelisted name is Essential even when it is also on the Safe list.
        Assert.Equal(ProcessClassification.Essential, SmartFilter.Classify("jusched.exe", 1234));

        // Removing with ".exe" drops the entry that was added without it.
        SmartFilter.RemoveWhitelist("jusched.exe");
        Assert.Empty(SmartFilter.GetWhitelist());
        Assert.Equal(ProcessClassification.Safe, SmartFilter.Classify("jusched.exe", 1234));
    }
}
