using System.Diagnostics;

namespace EvsaNex.Core.Game;

// A probe can answer two ways: the precise check, which may have to open
// the process, and a quick one, which by default is the precise check.
public interface IProcessProbe
{
    bool IsRunning(string processName);

    /// <summary>
    /// A probe that cannot identify processes answers null, meaning no identity is known.
    /// </summary>
    string? IdentityOf(string processName) => null;

    public bool IsRunningQuick(string processName) => IsRunning(processName);

    public string? IdentityOfQuick(string processName) => IdentityOf(processName);
}

// The machine's answer, by name alone: true of any running process with
// that name, whichever install it comes from.
public sealed class WindowsProcessProbe : IProcessProbe
{
    public bool IsRunningQuick(string processName) => _quick.IsRunning(processName);

    /// <summary>
    /// When the quick check gives no identity, the full process scan answers instead.
    /// </summary>
    public string? IdentityOfQuick(string processName) =>
        _quick.IdentityOf(processName) ?? IdentityOf(processName);

    private readonly QuickProcessCheck _quick = new(null);

    public bool IsRunning(string processName)
    {
        var processes = Process.GetProcessesByName(processName);
        // Each Process holds a handle, so all are disposed even though only the count is used.
        foreach (var process in processes) process.Dispose();

        return processes.Length > 0;
    }

    public string? IdentityOf(string processName) =>
        ProcessIdentity.Of(processName, _ => true);
}

// True only if one of the processes is running from inside our game
// folder. A process whose module can't be read, such as an elevated one,
// counts as ours: a lock is a lock — the departure waits instead of
// writing on top of a running game.
public sealed class FolderProcessProbe : IProcessProbe
{
    private readonly string _root;
    private readonly QuickProcessCheck _quick;

    public FolderProcessProbe(string folder)
    {
        var separator = Path.DirectorySeparatorChar;
        // The trailing separator stops a sibling folder sharing the prefix, e.g. "Game2" next to
        // "Game", from matching.
        _root    = Path.TrimEndingDirectorySeparator(Path.GetFullPath(folder)) + separator;
        _quick   = new QuickProcessCheck(folder);
    }

    public bool IsRunningQuick(string processName) => _quick.IsRunning(processName);

    public string? IdentityOfQuick(string processName) =>
        _quick.IdentityOf(processName) ?? IdentityOf(processName);

    public bool IsRunning(string processName)
    {
        var processes = Process.GetProcessesByName(processName);

        try
        {
            return processes.Any(IsUnderRoot);
        }
        finally
        {
            foreach (var process in processes)
            {
                process.Dispose();
            }
        }
    }

    public string? IdentityOf(string processName) =>
        ProcessIdentity.Of(processName, IsUnderRoot);

    // A process without a readable main module — an elevated one, or one
    // that has exited since GetProcessesByName listed it — counts as ours.
    private bool IsUnderRoot(Process process)
    {
        try
        {
            var path = process.MainModule?.FileName;

            // A null module path counts as ours too, in line with the lock rule.
            return path is null || path.StartsWith(_root, StringComparison.OrdinalIgnoreCase);
        }
        // Inaccessible (elevated), or gone: ours, a lock is a lock.
        catch (Exception exception) when (
            exception is System.ComponentModel.Win32Exception or
                InvalidOperationException or
                NotSupportedException)
        {
            return true;
        }
    }
}

// Running-process identities: the pid along with the start time, accurate
// down to the hundred nanoseconds. On pid reuse two processes may carry
// the same pid, never the same identity. "<pid>" alone while the start
// time is not in reach. The earliest started process is the one named.
public static class ProcessIdentity
{
    public static string? Of(string processName, Func<Process, bool> matches)
    {
        var processes = Process.GetProcessesByName(processName);

        try
        {
            return processes
                .Where(matches)
                .Select(Describe)
                .OrderBy(identity => identity.Started ?? long.MaxValue)
                .ThenBy(identity => identity.Pid)
                .Select(identity => identity.Started is { } started
                    ? FormattableString.Invariant($"{identity.Pid}@{started}")
                    : identity.Pid.ToString(System.Globalization.CultureInfo.InvariantCulture))
                .FirstOrDefault();
        }
        finally
        {
            foreach (var process in processes) process.Dispose();
        }
    }

    private static (int Pid, long? Started) Describe(Process process)
    {
        try
        {
            // Process.StartTime is local time; UTC ticks mean exactly
            // what they say.
            return (process.Id, process.StartTime.ToUniversalTime().Ticks);
        }
        catch (Exception exception) when (
            exception is System.ComponentModel.Win32Exception or
                InvalidOperationException or
                NotSupportedException)
        {
            // Exited in between, or no access: the pid alone.
            return (process.Id, null);
        }
    }
}
