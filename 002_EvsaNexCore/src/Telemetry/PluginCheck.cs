using System.Security.Cryptography;
using EvsaNex.Core.IO;
using EvsaNex.Core.Game;

namespace EvsaNex.Core.Telemetry;

/// <summary>What the plugins folder holds, and which other plugins sit beside ours.</summary>
public sealed record PluginCheck(PluginState State, string? PluginFolder, IReadOnlyList<string> OtherPlugins);

/// <summary>
/// What the game's own plugins folder holds for the Overdrive file, and the
/// two operations on it. The file must live below bin/win_x64/plugins.
/// </summary>
public sealed class PluginInstaller
{
    public const string FileName = "overdrive_telemetry.dll";
    private static readonly string PluginRelativeFolder =
        Path.Combine("bin", "win_x64", "plugins");

    /// <summary>The telemetry plugins we know, by their file name.</summary>
    private static readonly Dictionary<string, string> KnownPlugins =
        new(StringComparer.OrdinalIgnoreCase)
        {
            ["TruckyTelemetry.dll"] = "Trucky",
            ["ets2-ats-telemetry-plugin.dll"] = "Trucky",
            ["scs-telemetry.dll"] = "SCS Telemetry (RenCloud)",
            ["ets2-telemetry-server.dll"] = "ETS2 Telemetry Server",
            ["SimHub.dll"] = "SimHub",
        };

    public static string PluginFolder(string gameInstallPath) =>
        Path.Combine(gameInstallPath, PluginRelativeFolder);

    /// <summary>What the plugins folder holds now, and whether it is ours.</summary>
    public static PluginCheck Check(string? gameInstallPath, ReadOnlySpan<byte> shipped)
    {
        if (gameInstallPath is null || !Directory.Exists(gameInstallPath))
            return new PluginCheck(PluginState.GameMissing, null, Array.Empty<string>());
        var folder = PluginFolder(gameInstallPath);
        if (!Directory.Exists(folder))
            return new PluginCheck(PluginState.Absent, folder, Array.Empty<string>());
        // Other plugins are listed by known name where one exists, else by file name; two files of
        // the same product collapse into one entry.
        var others = Directory.EnumerateFiles(folder, "*.dll")
            .Select(Path.GetFileName).OfType<string>()
            .Where(name => !string.Equals(name, FileName, StringComparison.OrdinalIgnoreCase))
            .Select(name => KnownPlugins.GetValueOrDefault(name, name))
            .Distinct(StringComparer.OrdinalIgnoreCase).Order(StringComparer.OrdinalIgnoreCase)
            .ToList();
        var file = Path.Combine(folder, FileName);
        if (!File.Exists(file))
            return new PluginCheck(PluginState.Absent, folder, others);
        // Only a byte-identical file counts as installed; any other file under our name is
        // reported as outdated, not overwritten by Check.
        var same = SHA256.HashData(File.ReadAllBytes(file)).AsSpan().SequenceEqual(
            SHA256.HashData(shipped));
        return new PluginCheck(same ? PluginState.Installed : PluginState.Outdated, folder, others);
    }

    private readonly IProcessProbe _processes;

    public PluginInstaller(IProcessProbe processes) => _processes = processes;

    public void Install(string gameInstallPath, ReadOnlySpan<byte> shipped)
    {
        // The game holds its plugin files while running, so both operations refuse to touch them
        // then.
        ThrowIfGameRuns();
        var folder = PluginFolder(gameInstallPath);
        Directory.CreateDirectory(folder);
        // Written atomically so the game never loads a half-written plugin.
        AtomicFile.WriteAllBytes(Path.Combine(folder, FileName), shipped);
    }

    /// <summary>A missing file is a success.</summary>
    public void Remove(string gameInstallPath)
    {
        ThrowIfGameRuns();
        // File.Delete does not throw when the file is absent, which makes removal of a missing
        // plugin succeed.
        File.Delete(Path.Combine(PluginFolder(gameInstallPath), FileName));
    }

    private void ThrowIfGameRuns()
    {
        if (_processes.IsRunning("amtrucks"))
            throw new GameRunningException();
    }
}
