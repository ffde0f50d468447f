using EvsaNex.Core.Game;
using EvsaNex.Core.Steam;

namespace EvsaNex.Core.Checks;

/// <summary>What the launcher found about the player's machine: where Steam
/// lives, the ATS installation, where its files are saved, which profiles
/// there are, and which Steam account is signed in.</summary>
/// <param name="SteamPath">The Steam installation folder, or null when
/// Steam is not installed.</param>
/// <param name="Ats">ATS as Steam installed it, or null when absent.</param>
/// <param name="AtsDocumentsPath">The ATS folder in Documents, or null when
/// the Documents folder cannot be located.</param>
/// <param name="Profiles">The ATS profiles that were found.</param>
public sealed record LauncherEnvironment(
    string? SteamPath,
    AtsInstall? Ats,
    string? AtsDocumentsPath,
    IReadOnlyList<AtsProfile> Profiles)
{
    /// <summary>The signed-in Steam account, or null when none was found.</summary>
    public SteamAccount? Account { get; init; }

    /// <summary>ATS's own settings file, or null when its location is
    /// unknown.</summary>
    public string? ConfigPath =>
        AtsDocumentsPath is null ? null : System.IO.Path.Combine(AtsDocumentsPath, "config.cfg");

    /// <summary>The profile the player most recently played; null when there
    /// is no profile.</summary>
    public AtsProfile? LastPlayedProfile => ProfileLocator.LastPlayed(Profiles);

    /// <summary>The folder ATS scans for mods, or null when its location is
    /// unknown.</summary>
    public string? ModFolder =>
        AtsDocumentsPath is null ? null : System.IO.Path.Combine(AtsDocumentsPath, "mod");
}
