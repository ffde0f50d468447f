/*
 * Finds the folders where Steam installs games and reads an installed app's manifest from them.
 * ReadLibraryPaths starts with the Steam folder itself, then adds each numbered entry from
 * libraryfolders.vdf, looking in steamapps before config. FindApp walks those paths in that order
 * and returns the first library holding a manifest with an installdir. AddDistinct normalises
 * every path and drops case-insensitive duplicates.
 */
namespace EvsaNex.Core.Steam;

using EvsaNex.Core.Settings;

public sealed record SteamApp(
    string AppId,
    string Name,
    string LibraryPath,
    string InstallPath,
    string BuildId,
    int StateFlags)
{
    /// <summary>
    /// Only this bit is tested; e.g. flags 6 (binary 110) count as fully installed, while flags 2
    /// do not.
    /// </summary>
    private const int FullyInstalledFlag = 0x4;

    public bool IsFullyInstalled => (StateFlags & FullyInstalledFlag) != 0;
}

public static class SteamLibraries
{
    public static IReadOnlyList<string> ReadLibraryPaths(string steamPath, ILog? log = null)
    {
        var paths = new List<string>();
        AddDistinct(paths, steamPath);

        var definition = new[]
        {
            Path.Combine(steamPath, "steamapps", "libraryfolders.vdf"),
            Path.Combine(steamPath, "config", "libraryfolders.vdf"),
        }.FirstOrDefault(File.Exists);
        if (definition is null)
            return paths;

        var folders = VdfParser.TryParseFile(definition, log)?.Child("libraryfolders");
        foreach (var folder in folders?.Children ?? new List<VdfNode>())
        {
            int ordinal;
            // Only numbered keys are library entries; any other key in the block is skipped.
            if (!int.TryParse(folder.Key, out ordinal))
                continue;
            // Accepts both a block with a path key and a plain key-value entry.
            var path = folder.IsBlock ? folder.GetString("path") : folder.Value;
            // Relative paths and paths containing NUL are rejected here, so GetFullPath in
            // AddDistinct never sees them.
            if (!string.IsNullOrWhiteSpace(path) && !path.Contains('\0') && Path.IsPathFullyQualified(path))
                AddDistinct(paths, path);
        }

        return paths;
    }

    public static SteamApp? FindApp(string steamPath, string appId, ILog? log = null)
    {
        foreach (var library in ReadLibraryPaths(steamPath, log))
        {
            var manifest = Path.Combine(library, "steamapps", $"appmanifest_{appId}.acf");
            if (!File.Exists(manifest))
                continue;

            var appState = VdfParser.TryParseFile(manifest, log)?.Child("AppState");
            var installDir = appState?.GetString("installdir");
            // An unparsable manifest or one without installdir is skipped, and the next library is
            // tried.
            if (appState is null || string.IsNullOrWhiteSpace(installDir))
                continue;

            // A missing or non-numeric StateFlags leaves 0, which reads as not fully installed.
            int.TryParse(appState.GetString("StateFlags"), out var stateFlags);
            return new SteamApp(
                appId,
                appState.GetString("name") ?? appId,
                library,
                Path.Combine(library, "steamapps", "common", installDir),
                appState.GetString("buildid") ?? string.Empty,
                stateFlags);
        }

        return null;
    }

    private static void AddDistinct(List<string> paths, string path)
    {
        // Full path without a trailing separator, so C:\Steam and C:\Steam\ compare equal, as do
        // paths differing only in case.
        var full = Path.TrimEndingDirectorySeparator(Path.GetFullPath(path));
        if (!paths.Contains(full, StringComparer.OrdinalIgnoreCase))
            paths.Add(full);
    }

}
