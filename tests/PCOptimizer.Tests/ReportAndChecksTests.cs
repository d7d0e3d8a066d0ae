/*
 * Covers security scoring and fixability, the guest-account check, driver summary counts, the HTML
 * report's stages and sections, and pinging. The guest-account check reads the output of a "net"
 * script placed first on PATH. Pinging covers loopback and the configured hosts. Some tests change
 * PATH or the settings, so the class runs in the shared non-parallel collection.
 */
using PCOptimizer.Models;
using PCOptimizer.Services;

namespace PCOptimizer.Tests;

[Collection("environment")]
public class ReportAndChecksTests
{
    /// <summary>
    /// Builds a check item with only its key and status set.
    /// </summary>
    private static SecurityCheckItem Item(string key, SecurityStatus status) => new() { Key = key, Status = status };

    [Fact]
    public void SecurityScore_WeighsStatuses_AndCanFixSkipsPassingOrUnsupportedItems()
    {
        var items = new List<SecurityCheckItem>();
        items.AddRange(Enumerable.Range(0, 5).Select(_ => Item("x", SecurityStatus.Safe)));
        items.AddRange(Enumerable.Range(0, 2).Select(_ => Item("x", SecurityStatus.Warning)));
        items.Add(Item("x", SecurityStatus.Danger));
        items.Add(Item("x", SecurityStatus.Unknown));
        // Nine items with these statuses score 70; an empty list scores 0.
        Assert.Equal(70, SecurityService.CalculateSecurityScore(items));
        Assert.Equal(0, SecurityService.CalculateSecurityScore(new()));

        // A fix needs both a supported key and a status other than Safe, so "ports" is refused
        // even when warning.
        Assert.True(SecurityFixService.CanFix(Item("firewall", SecurityStatus.Danger)));
        Assert.False(SecurityFixService.CanFix(Item("firewall", SecurityStatus.Safe)));
        Assert.False(SecurityFixService.CanFix(Item("ports", SecurityStatus.Warning)));
    }

    [Fact]
    public void AccountCheck_WarnsOnlyWhenGuestAccountIsActive()
    {
        using var env = new TempEnvironment();
        // A stand-in for Windows' "net" that prints the usual fields of "net user guest".
        var net = Path.Combine(env.Root, "bin", "net");
        // Rewriting the script changes what the next check reads without touching PATH again.
        void WriteNet(string active) => env.WriteFile(net, System.Text.Encoding.UTF8.GetBytes(
            $"#!/bin/sh\nprintf 'User name  Guest\\nAccount active  {active}\\nPassword required  No\\nUser may change password  Yes\\n'\n"));
        WriteNet("Yes");
        // On Unix the script needs the execute bit or it cannot be started.
        if (!OperatingSystem.IsWindows())
            File.SetUnixFileMode(net, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        var path = Environment.GetEnvironmentVariable("PATH");
        // Putting the folder first makes this script the "net" that is found; ":" is the Unix PATH
        // separator.
        Environment.SetEnvironmentVariable("PATH", Path.GetDirectoryName(net) + ":" + path);
        try
        {
            // An active guest account gives Warning with "Guest" in the detail; an inactive one
            // gives Safe.
            var active = SecurityService.CheckPasswordPolicy();
            Assert.Equal(SecurityStatus.Warning, active.Status);
            Assert.Contains("Guest", active.Detail);

            WriteNet("No");
            Assert.Equal(SecurityStatus.Safe, SecurityService.CheckPasswordPolicy().Status);
        }
        finally { Environment.SetEnvironmentVariable("PATH", path); }
    }

    [Fact]
    public void DriverSummary_CountsUnsignedAlsoAsProblem()
    {
        var drivers = new List<DriverInfoItem>
        {
            new() { DeviceName = "unsigned", IsSigned = false, Status = "OK", HasProblem = true },
            new() { DeviceName = "old", IsSigned = true, Status = "OK", IsOutdated = true },
            new() { DeviceName = "fine", IsSigned = true, Status = "OK" },
        };
        // The expected tuple is a total of 3 plus three counts of 1, even though the unsigned
        // driver is the only one with HasProblem set.
        Assert.Equal((3, 1, 1, 1), DriverInfoService.GetSummary(drivers));
    }

    [Fact]
    public void SystemReport_ReportsEachStage_AndHoldsEverySection()
    {
        using var env = new TempEnvironment();
        var stages = new List<string>();

        // stages.Add serves as the progress callback, so the list records each stage message in
        // the order it was reported.
        var html = SystemReportService.GenerateHtmlReport(stages.Add);

        Assert.Equal(new[] { "시스템 정보 수집 중...", "보안 검사 실행 중...", "드라이버 정보 수집 중...",
            "시작프로그램 정보 수집 중...", "리포트 생성 중..." }, stages);
        Assert.StartsWith("<!DOCTYPE html>", html);
        foreach (var section in new[] { "시스템 개요", "보안 검사 결과", "드라이버 현황", "시작프로그램" })
            Assert.Contains(section, html);
        // Every security check shows as a row with its badge.
        var security = html[html.IndexOf("보안 검사 결과", StringComparison.Ordinal)..html.IndexOf("드라이버 현황", StringComparison.Ordinal)];
        Assert.Equal(9, security.Split("<span class='badge").Length - 1);
    }

    [Fact]
    public void Network_PingsLoopback_AndEveryConfiguredHost()
    {
        using var env = new TempEnvironment();
        SettingsService.Load();

        // The status text is passed as the assert message, so a failed ping shows why.
        var single = NetworkMonitorService.DoPing("127.0.0.1");
        Assert.True(single.Success, single.Status);
        Assert.Equal("성공", single.Status);

        // The hosts are changed only in memory, without Save, and the results come back in the
        // configured order.
        SettingsService.Current.PingHosts = new() { "127.0.0.1", "localhost" };
        var results = NetworkMonitorService.PingMultiple();
        Assert.Equal(new[] { "127.0.0.1", "localhost" }, results.Select(r => r.Host));
        Assert.All(results, r => Assert.True(r.Success, r.Status));
    }
}
