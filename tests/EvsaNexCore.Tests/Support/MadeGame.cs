/*
 * Builds on disk a Steam folder with the game installed and a Documents folder holding a global
 * config plus one profile with its config and profile.sii, all inside one TempFolder that Dispose
 * removes. The nested fakes answer the registry, known-folder and file-version lookups from these
 * folders, so Config and Detector return real services aimed at the made layout. Tests can rewrite
 * the app manifest afterwards to change its StateFlags.
 */
using EvsaNex.Core.Checks;
using EvsaNex.Core.Game;
using EvsaNex.Core.Settings;
using EvsaNex.Core.Steam;

namespace EvsaNex.Core.Tests.Support;

/// <summary>
/// A Steam folder with ATS installed and a Documents folder with config.cfg and one local
/// profile, in a temp folder; the Windows lookups are answered from these folders.
/// </summary>
public sealed class MadeGame : IDisposable
{
    /// <summary>
    /// The name has spaces and accented letters, and the profile folder is named through
    /// ProfileLocator.EncodeFolderName rather than with the raw name.
    /// </summary>
    public const string ProfileName = "Routière Élodie";

    /// <summary>
    /// The defaults give the global config a maximum convoy size and the profile config a time-zone
    /// setting. Tests pass their own text to try other values.
    /// </summary>
    public MadeGame(string globalConfig = "uset g_max_convoy_size \"8\"\r\n", string profileConfig = "uset g_time_zones \"0\"\r\n")
    {
        // Starts with StateFlags 4. WriteAppManifest can later replace the file with other flags.
        WriteAppManifest("4");
        // A stub exe is needed because FixedVersion answers only while this file exists.
        Folder.Write(Path.Combine(GamePath, AtsConstants.ExeRelativePath), "exe");
        Folder.Write(GlobalConfig, globalConfig);
        Folder.Write(ProfileConfig, profileConfig);
        Folder.Write(Path.Combine(ProfileFolder, "profile.sii"), "SiiNunit\n{\n}\n");
    }

    public TempFolder Folder { get; } = new();

    public void WriteAppManifest(string stateFlags) => Folder.Write("Steam/steamapps/appmanifest_270880.acf", $$"""
        "AppState"
        {
            "appid"       "270880"
            "name"        "American Truck Simulator"
            "StateFlags"  "{{stateFlags}}"
            "installdir"  "American Truck Simulator"
            "buildid"     "19700000"
        }
        """);

    public string SteamPath => Folder.Combine("Steam");

    public string GamePath => Folder.Combine("Steam", "steamapps", "common", "American Truck Simulator");

    public string Documents => Folder.Combine("Documents", AtsConstants.DocumentsFolderName);

    public string GlobalConfig => Path.Combine(Documents, "config.cfg");

    public string ProfileFolder => Path.Combine(Documents, "profiles", ProfileLocator.EncodeFolderName(ProfileName));

    public string ProfileConfig => Path.Combine(ProfileFolder, "config.cfg");

    public DrivingConfigFiles Files => DrivingConfigFiles.For(ProfileConfig, Documents);

    /// <summary>
    /// App data goes in its own folder beside Steam and Documents, so backups made by Config never
    /// land in the game or profile folders.
    /// </summary>
    public AppPaths Paths => new(Folder.Combine("App"));

    /// <summary>The game is probed in its own folder; copies go to the App's settings backups folder.</summary>
    public ConfigCfgService Config(IProcessProbe? processes = null) =>
        new(processes ?? new FolderProcessProbe(GamePath), TimeProvider.System, new ConfigBackups(Paths.SettingsBackupsFolder));

    /// <summary>
    /// Passing sandboxSteam turns dry-run on and hands that folder over. A null version makes the
    /// version reader answer null even when the exe exists.
    /// </summary>
    public EnvironmentDetector Detector(string? version = "1.53.2.0", string? gameFolder = null, string? sandboxSteam = null) =>
        new(new FolderSteam(SteamPath), new FolderDocuments(Folder.Combine("Documents")), new FixedVersion(version),
            gameFolder, isDryRun: sandboxSteam is not null, sandboxSteam);

    public void Dispose() => Folder.Dispose();

    private sealed class FolderSteam(string path) : ISteamRegistry
    {
        public string? GetSteamPath() => path;

        /// <summary>
        /// No active Steam account is reported.
        /// </summary>
        public uint? GetActiveAccountId() => null;
    }

    private sealed class FolderDocuments(string path) : IKnownFolders
    {
        public string? GetDocumentsPath() => path;
    }

    private sealed class FixedVersion(string? version) : IFileVersionReader
    {
        /// <summary>
        /// Deleting the exe makes the version lookup answer null, whatever version was given.
        /// </summary>
        public string? GetProductVersion(string exePath) => File.Exists(exePath) ? version : null;
    }
}

/// <summary>A probe for which the game is always open.</summary>
public sealed class GameOpen : IProcessProbe
{
    /// <summary>
    /// Answers true for any process name.
    /// </summary>
    public bool IsRunning(string processName) => true;
}
