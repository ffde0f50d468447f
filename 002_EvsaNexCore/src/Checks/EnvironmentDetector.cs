using EvsaNex.Core.Game;
using EvsaNex.Core.Settings;
using EvsaNex.Core.Steam;

namespace EvsaNex.Core.Checks;

/// <summary>Assembles a <see cref="LauncherEnvironment"/> by asking Steam, ATS
/// and Windows.</summary>
public sealed class EnvironmentDetector(
    ISteamRegistry registry,
    IKnownFolders knownFolders,
    IFileVersionReader versionReader,
    string? gameFolderOverride = null,
    bool isDryRun = false,
    string? sandboxSteamFolder = null,
    ILog? log = null)
{
    /// <summary>Detects the environment now — the Steam installation, the ATS
    /// installation (the <c>game-folder</c> setting overrides detection), the
    /// ATS folder in Documents, the profiles, and the signed-in Steam
    /// account.</summary>
    public LauncherEnvironment Detect()
    {
        // Without a Steam path, neither the install nor the account is looked up, so both stay
        // null.
        var steamPath = registry.GetSteamPath();
        var detected = steamPath is null
            ? null
            : AtsInstallDetector.Detect(steamPath, versionReader, log);
        // The override only replaces the install path of a detected install; when ATS was not
        // detected, it is ignored and the install stays null.
        var ats = gameFolderOverride is not null && detected is not null
            ? detected with { InstallPath = gameFolderOverride }
            : detected;
        var documents = knownFolders.GetDocumentsPath();
        var atsDocuments = documents is null
            ? null
            : System.IO.Path.Combine(documents, "American Truck Simulator");
        // In a dry run, profiles are looked up under the sandbox folder instead of the real Steam
        // folder, and can be null if no sandbox folder was given.
        var profilesRoot = isDryRun ? sandboxSteamFolder : steamPath;
        var profiles = ProfileLocator.Find(atsDocuments, profilesRoot);
        var account = steamPath is null
            ? null
            : SteamAccounts.FindCurrent(steamPath, registry.GetActiveAccountId(), log);
        return new LauncherEnvironment(steamPath, ats, atsDocuments, profiles) { Account = account };
    }
}
