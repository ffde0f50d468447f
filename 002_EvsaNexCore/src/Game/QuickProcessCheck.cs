using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32.SafeHandles;

namespace EvsaNex.Core.Game;

// The cheap form of the process checks, for callers that ask often. A process is opened with the
// limited query right alone, which even an elevated game grants, and its modules are never read.
// With a folder, only processes whose image lies inside it count; an image path out of reach
// counts as inside, the lock rule of FolderProcessProbe. Off Windows there is nothing to query:
// the process list still answers whether one runs, but no identity and no window are known.
public sealed class QuickProcessCheck
{
    private const uint ProcessQueryLimitedInformation = 0x1000;

    /// <summary>Capacity in characters of the image path buffer; 32,768 covers long paths.</summary>
    private const int MaxPath = 32_768;

    private readonly string? _root;

    public QuickProcessCheck(string? folder)
    {
        // The trailing separator stops a sibling folder sharing the prefix from matching.
        _root = folder is null
            ? null
            : Path.TrimEndingDirectorySeparator(Path.GetFullPath(folder)) + Path.DirectorySeparatorChar;
    }

    public bool IsRunning(string processName) => Over(processName, processes => processes.Any());

    /// <summary>
    /// The identity in the form <see cref="ProcessIdentity"/> gives, earliest started first; null
    /// when no process matches or a start time is out of reach, so the full scan can answer.
    /// </summary>
    public string? IdentityOf(string processName)
    {
        if (!OperatingSystem.IsWindows())
            return null;

        return Over(processName, processes =>
        {
            var first = processes
                .Select(process => (Pid: process.Id, Started: StartedTicks(process.Id)))
                .OrderBy(identity => identity.Started ?? long.MaxValue)
                .ThenBy(identity => identity.Pid)
                .FirstOrDefault();

            return first.Started is { } started
                ? FormattableString.Invariant($"{first.Pid}@{started}")
                : null;
        });
    }

    /// <summary>The main window of the first matching process that has one, or zero.</summary>
    public IntPtr MainWindowOf(string processName)
    {
        if (!OperatingSystem.IsWindows())
            return IntPtr.Zero;

        return Over(processName, processes => processes
            .Select(WindowOf)
            .FirstOrDefault(window => window != IntPtr.Zero));
    }

    private T Over<T>(string processName, Func<IEnumerable<Process>, T> answer)
    {
        var processes = Process.GetProcessesByName(processName);
        try
        {
            return answer(processes.Where(IsUnderRoot));
        }
        finally
        {
            foreach (var process in processes) process.Dispose();
        }
    }

    private bool IsUnderRoot(Process process)
    {
        if (_root is null)
            return true;

        // A path out of reach counts as ours: a lock is a lock.
        var path = ImagePath(process);
        return path is null || path.StartsWith(_root, StringComparison.OrdinalIgnoreCase);
    }

    private static string? ImagePath(Process process)
    {
        if (OperatingSystem.IsWindows())
        {
            using var handle = OpenProcess(ProcessQueryLimitedInformation, false, process.Id);
            if (handle.IsInvalid)
                return null;

            var name = new StringBuilder(MaxPath);
            var size = name.Capacity;
            return QueryFullProcessImageNameW(handle, 0, name, ref size) ? name.ToString(0, size) : null;
        }

        try
        {
            return process.MainModule?.FileName;
        }
        catch (Exception exception) when (
            exception is System.ComponentModel.Win32Exception or
                InvalidOperationException or
                NotSupportedException)
        {
            return null;
        }
    }

    // The creation time as UTC ticks, the unit ProcessIdentity uses; null when out of reach.
    private static long? StartedTicks(int processId)
    {
        using var handle = OpenProcess(ProcessQueryLimitedInformation, false, processId);
        if (handle.IsInvalid || !GetProcessTimes(handle, out var created, out _, out _, out _))
            return null;

        return DateTime.FromFileTimeUtc(created).Ticks;
    }

    private static IntPtr WindowOf(Process process)
    {
        try
        {
            return process.MainWindowHandle;
        }
        catch (InvalidOperationException)
        {
            // Gone since the list was taken.
            return IntPtr.Zero;
        }
    }

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern SafeProcessHandle OpenProcess(uint access, bool inheritHandle, int processId);

    [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern bool QueryFullProcessImageNameW(
        SafeProcessHandle process, uint flags, StringBuilder name, ref int size);

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern bool GetProcessTimes(
        SafeProcessHandle process, out long creation, out long exit, out long kernel, out long user);
}
