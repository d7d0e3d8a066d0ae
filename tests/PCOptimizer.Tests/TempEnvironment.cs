using System.Diagnostics;

namespace PCOptimizer.Tests;

/// <summary>Every test that points the environment at a temp folder runs in this collection, one at a time.</summary>
[CollectionDefinition("environment", DisableParallelization = true)]
public class EnvironmentCollection { }

/// <summary>
/// A temp folder of the test's own, with TMPDIR, HOME, XDG_* and the working folder pointed at it
/// until Dispose sets them back, kills the processes it started and deletes the folder.
/// </summary>
public sealed class TempEnvironment : IDisposable
{
    private static readonly string[] Variables = { "TMPDIR", "HOME", "XDG_CONFIG_HOME", "XDG_DATA_HOME", "XDG_CACHE_HOME" };
    private readonly Dictionary<string, string?> _saved = new();
    private readonly string _savedDirectory = Environment.CurrentDirectory;
    private readonly List<Process> _started = new();

    public string Root { get; } = Directory.CreateTempSubdirectory("pcopt-test-").FullName;

    public TempEnvironment()
    {
        foreach (var name in Variables)
        {
            _saved[name] = Environment.GetEnvironmentVariable(name);
            var dir = Directory.CreateDirectory(Path.Combine(Root, name.ToLowerInvariant())).FullName;
            Environment.SetEnvironmentVariable(name, dir);
        }
        // SpecialFolder.Windows is empty here, so DiskCleanerService's "Temp" and "Logs" folders
        // resolve against the working folder.
        Environment.CurrentDirectory = Root;
    }

    public string Tmp => Environment.GetEnvironmentVariable("TMPDIR")!;

    /// <summary>Writes a file of the given bytes, creating its folder.</summary>
    public string WriteFile(string relativePath, byte[] content, DateTime? modified = null)
    {
        var path = Path.Combine(Root, relativePath);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllBytes(path, content);
        if (modified.HasValue) File.SetLastWriteTime(path, modified.Value);
        return path;
    }

    /// <summary>Starts a copy of sleep under the given process name.</summary>
    public Process StartNamed(string name)
    {
        var exe = Path.Combine(Root, "bin", name);
        Directory.CreateDirectory(Path.GetDirectoryName(exe)!);
        File.Copy(File.Exists("/bin/sleep") ? "/bin/sleep" : "/usr/bin/sleep", exe);
        var proc = Process.Start(exe, "120");
        _started.Add(proc);
        return proc;
    }

    public void Dispose()
    {
        foreach (var proc in _started)
        {
            try { if (!proc.HasExited) proc.Kill(); } catch { }
            proc.Dispose();
        }
        Environment.CurrentDirectory = _savedDirectory;
        foreach (var (name, value) in _saved) Environment.SetEnvironmentVariable(name, value);
        try { Directory.Delete(Root, true); } catch { }
    }
}
