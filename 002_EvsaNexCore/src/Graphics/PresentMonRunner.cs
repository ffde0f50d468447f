using System.ComponentModel;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Security.Principal;
using EvsaNex.Core.IO;
using EvsaNex.Core.Settings;

namespace EvsaNex.Core.Graphics;

/// <summary>
/// Runs PresentMon for one capture: releases the binary the launcher carries into its own
/// folder, checked against <see cref="PresentMonTool.Sha256"/>, starts it with or without
/// administrator rights, and adds the user to the group that lets it run without them.
/// </summary>
public sealed class PresentMonRunner(AppPaths paths, ILog log)
{
    /// <summary>Windows' code when the user says no to the elevation prompt.</summary>
    private const int ErrorCancelled = 1223;

    private string Folder => Path.Combine(paths.Root, "outils");

    /// <summary>What the Windows session allows a capture to start with now.</summary>
    public static MeasureRights CurrentRights()
    {
        if (!OperatingSystem.IsWindows())
            return PresentMonTool.RightsOf(isElevated: false, isPerformanceLogUser: false);

        using var identity = WindowsIdentity.GetCurrent();
        var elevated = new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
        // The group is in the token only from the logon after it was joined.
        var member = identity.Groups?.Any(group => group.Value == PresentMonTool.PerformanceLogUsersSid) == true;
        return PresentMonTool.RightsOf(elevated, member);
    }

    /// <summary>
    /// The path of the released binary, or null when the launcher does not carry it, or the copy
    /// it carries or the one already released does not match its SHA-256.
    /// </summary>
    public string? PrepareTool()
    {
        var target = Path.Combine(Folder, PresentMonTool.ResourceName);
        try
        {
            if (File.Exists(target) && Matches(File.ReadAllBytes(target)))
                return target;

            var binary = Resource(PresentMonTool.ResourceName);
            if (binary is null)
            {
                log.Error($"{PresentMonTool.ResourceName} is not in the launcher.");
                return null;
            }
            if (!Matches(binary))
            {
                log.Error($"{PresentMonTool.ResourceName} does not match its SHA-256.");
                return null;
            }

            Directory.CreateDirectory(Folder);
            AtomicFile.WriteAllBytes(target, binary);
            foreach (var notice in PresentMonTool.NoticeFiles)
            {
                if (Resource(notice) is { } text)
                    AtomicFile.WriteAllBytes(Path.Combine(Folder, notice), text);
            }
            return target;
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            log.Error($"{PresentMonTool.ResourceName} could not be released", exception);
            return null;
        }
    }

    /// <summary>
    /// Runs one capture into <paramref name="outputCsv"/> and waits for its end. Elevated, the
    /// error output cannot be read and stays empty. Cancelling stops the tool where Windows lets
    /// the launcher do so, then throws <see cref="OperationCanceledException"/>.
    /// </summary>
    public async Task<PresentMonRun> RunAsync(string executable, string outputCsv, bool elevated, CancellationToken cancellation)
    {
        var start = new ProcessStartInfo(executable, CommandLine(PresentMonTool.Arguments(outputCsv)))
        {
            UseShellExecute = elevated,
            CreateNoWindow = true,
            RedirectStandardError = !elevated,
            RedirectStandardOutput = !elevated,
            WindowStyle = ProcessWindowStyle.Hidden,
        };
        if (elevated)
            start.Verb = "runas";

        Process? process;
        try
        {
            process = Process.Start(start);
        }
        catch (Win32Exception exception) when (elevated && exception.NativeErrorCode == ErrorCancelled)
        {
            return new PresentMonRun(0, string.Empty, ElevationRefused: true);
        }
        if (process is null)
            return new PresentMonRun(-1, string.Empty, ElevationRefused: false);

        using (process)
        {
            var error = elevated ? Task.FromResult(string.Empty) : process.StandardError.ReadToEndAsync(CancellationToken.None);
            var output = elevated ? Task.CompletedTask : process.StandardOutput.ReadToEndAsync(CancellationToken.None);
            try
            {
                await process.WaitForExitAsync(cancellation).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                Stop(process);
                throw;
            }

            await output.ConfigureAwait(false);
            return new PresentMonRun(process.ExitCode, await error.ConfigureAwait(false), ElevationRefused: false);
        }
    }

    /// <summary>
    /// Adds the current user to Performance Log Users, by its SID so that the group's name in the
    /// language of Windows does not matter. Windows asks for the rights; false when they are
    /// refused or the addition fails.
    /// </summary>
    public async Task<bool> JoinPerformanceLogUsersAsync()
    {
        if (!OperatingSystem.IsWindows())
            return false;

        string? user;
        using (var identity = WindowsIdentity.GetCurrent())
            user = identity.User?.Value;
        if (user is null)
            return false;

        var command = $"Add-LocalGroupMember -SID {PresentMonTool.PerformanceLogUsersSid} -Member {user} -ErrorAction Stop";
        var start = new ProcessStartInfo("powershell.exe", CommandLine(["-NoProfile", "-NonInteractive", "-Command", command]))
        {
            UseShellExecute = true,
            Verb = "runas",
            WindowStyle = ProcessWindowStyle.Hidden,
        };

        try
        {
            using var process = Process.Start(start);
            if (process is null)
                return false;
            await process.WaitForExitAsync().ConfigureAwait(false);
            log.Info($"Performance Log Users: exit code {process.ExitCode}.");
            return process.ExitCode == 0;
        }
        catch (Win32Exception exception)
        {
            log.Error("Performance Log Users: not added", exception);
            return false;
        }
    }

    /// <summary>
    /// One command line for both ways of starting (the shell's way takes no argument list): an
    /// argument with a space is quoted. None of these arguments holds a quote or ends in a
    /// backslash.
    /// </summary>
    private static string CommandLine(IEnumerable<string> arguments)
        => string.Join(' ', arguments.Select(argument => argument.Any(char.IsWhiteSpace) ? $"\"{argument}\"" : argument));

    private static bool Matches(byte[] binary)
        => string.Equals(Convert.ToHexStringLower(SHA256.HashData(binary)), PresentMonTool.Sha256, StringComparison.OrdinalIgnoreCase);

    private static byte[]? Resource(string name)
    {
        using var stream = typeof(PresentMonTool).Assembly.GetManifestResourceStream(name);
        if (stream is null)
            return null;
        using var copy = new MemoryStream();
        stream.CopyTo(copy);
        return copy.ToArray();
    }

    private void Stop(Process process)
    {
        try
        {
            process.Kill(entireProcessTree: true);
        }
        // Already gone, or elevated and out of the launcher's reach: it ends with its timed window.
        catch (Exception exception) when (exception is Win32Exception or InvalidOperationException)
        {
            log.Info($"PresentMon not stopped: {exception.Message}");
        }
    }
}
