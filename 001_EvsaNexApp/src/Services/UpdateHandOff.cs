using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using EvsaNex.Core.IO;
using EvsaNex.Core.Mods;
using EvsaNex.Core.Settings;
using EvsaNex.Core.Update;

namespace EvsaNex.App.Services;

/// <summary>
/// The launcher's own update, across processes. The running copy starts the staged one with
/// <c>--apply-update</c>; the staged copy waits for it to exit, swaps itself in, starts the
/// installed copy with <c>--updated-from</c>, and puts the previous version back when the new one
/// exits before marking itself started.
/// </summary>
public static class UpdateHandOff
{
    /// <summary>How long the staged copy waits for the running one to exit.</summary>
    private static readonly TimeSpan ExitWait = TimeSpan.FromSeconds(30);

    /// <summary>How long the staged copy watches the new launcher for its started mark.</summary>
    private static readonly TimeSpan StartWait = TimeSpan.FromMinutes(2);

    /// <summary>
    /// Starts the staged copy, which takes over once this process has exited. A single file is
    /// held open from its check until it has started, so it cannot change in between.
    /// </summary>
    public static HandOverResult Start(LauncherInstall install, string handoffPath, string? sha256, string fromVersion, ILog log)
    {
        try
        {
            using var held = sha256 is null ? null : UpdateInstaller.OpenVerified(handoffPath, sha256);
            using var process = Run(handoffPath,
                "--apply-update", install.ExePath,
                "--wait-pid", Environment.ProcessId.ToString(CultureInfo.InvariantCulture),
                "--updated-from", fromVersion);
            return HandOverResult.Started;
        }
        catch (Win32Exception exception) when (UpdateInstaller.IsBlockedByApplicationControl(exception.NativeErrorCode))
        {
            log.Error("Windows' application control refused to start " + handoffPath, exception);
            return HandOverResult.Blocked;
        }
        catch (Exception exception) when (exception is Win32Exception or IOException or UnauthorizedAccessException
                                              or ModVerificationException)
        {
            log.Error("The staged launcher could not be started", exception);
            return HandOverResult.Failed;
        }
    }

    /// <summary>
    /// The staged copy's part: once the previous copy has exited, the swap, the start of the
    /// installed copy, and the roll back when that copy does not come up. This process then exits.
    /// </summary>
    public static void Apply(string target, int? waitForProcessId, string? fromVersion, ILog log)
    {
        WaitForExit(waitForProcessId);
        string staged = Environment.ProcessPath!;
        bool isFolder = FolderUpdateInstaller.IsFolderInstall(staged);
        string installFolder = FolderUpdateInstaller.InstallFolderOf(target);
        string installed = isFolder
            ? Path.Combine(installFolder, Path.GetFileName(target))
            : UpdateInstaller.InstalledPath(target);
        try
        {
            if (isFolder)
                FolderUpdateInstaller.Apply(FolderUpdateInstaller.InstallFolderOf(staged), installFolder, RetryPolicy.ForSwap);
            else
                UpdateInstaller.Apply(staged, installed, target);
            log.Info($"Update swapped in at {installed}.");
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            // Nothing was replaced: the launcher that asked for the update starts again as it was.
            log.Error("The update could not be swapped in", exception);
            using (TryStart(target, log)) { }
            return;
        }

        using var started = TryStart(installed, log, fromVersion is null ? [] : ["--updated-from", fromVersion]);
        if (started is not null && ComesUp(installed, started))
        {
            // The mark's going away tells the new launcher this process is done.
            AtomicFile.TryDelete(installed + UpdateInstaller.HealthySuffix);
            return;
        }

        log.Error("The new launcher stopped before it came up: the previous version is put back.");
        bool rolledBack = isFolder
            ? FolderUpdateInstaller.Rollback(installFolder, RetryPolicy.ForSwap)
            : UpdateInstaller.Rollback(installed, target);
        if (rolledBack)
            using (TryStart(target, log)) { }
    }

    /// <summary>
    /// Whether the new launcher marks itself started; only its exit before that counts as a
    /// failure, so a slow first start is left running.
    /// </summary>
    private static bool ComesUp(string installed, Process process)
    {
        var until = DateTime.UtcNow + StartWait;
        while (DateTime.UtcNow < until)
        {
            if (UpdateInstaller.IsMarkedHealthy(installed, process.Id))
                return true;
            if (process.HasExited)
                return false;
            Thread.Sleep(250);
        }

        return !process.HasExited;
    }

    private static void WaitForExit(int? processId)
    {
        if (processId is not { } id)
            return;
        try
        {
            using var previous = Process.GetProcessById(id);
            previous.WaitForExit(ExitWait);
        }
        catch (ArgumentException)
        {
            // Already gone.
        }
    }

    private static Process? TryStart(string exe, ILog log, params string[] arguments)
    {
        try
        {
            return Run(exe, arguments);
        }
        catch (Exception exception) when (exception is Win32Exception or IOException or UnauthorizedAccessException)
        {
            log.Error("Could not start " + exe, exception);
            return null;
        }
    }

    private static Process Run(string exe, params string[] arguments)
    {
        var start = new ProcessStartInfo(exe) { UseShellExecute = false };
        foreach (var argument in arguments)
            start.ArgumentList.Add(argument);
        return Process.Start(start) ?? throw new Win32Exception("The process did not start: " + exe);
    }
}
