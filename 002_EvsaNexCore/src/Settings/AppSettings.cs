using System.Globalization;
using EvsaNex.Core.Audio;

namespace EvsaNex.Core.Settings;

/// <summary>
/// Launcher-side preferences: refresh options, interface options, account preferences,
/// graphics, mod order, troubleshooting state and the user-chosen language.
/// </summary>
public sealed record AppSettings
{
    /// <summary>
    /// Written into every new file through FormatVersion. A file from an older launcher keeps its
    /// own number once read, so a loader can tell the two apart.
    /// </summary>
    public const int CurrentFormatVersion = 1;

    public int FormatVersion { get; init; } = CurrentFormatVersion;

    /// <summary>Unknown fields written by a newer launcher, kept as they were read.</summary>
    [System.Text.Json.Serialization.JsonExtensionData]
    public Dictionary<string, System.Text.Json.JsonElement>? NewerFields { get; init; }

    /// <summary>Where dorlavan.json lives, as the player typed it. Empty = use the default.</summary>
    public string ManifestLocation { get; init; } = string.Empty;

    public bool AutoRefreshServers { get; init; } = true;

    public const int DefaultRefreshSeconds = 90;
    /// <summary>
    /// The minimum equals the default, so RefreshSeconds can only lengthen the interval, never
    /// shorten it.
    /// </summary>
    public const int MinimumRefreshSeconds = 90;
    public int RefreshSeconds { get; init; } = DefaultRefreshSeconds;

    /// <summary>
    /// Derived value, not saved. It clamps to the minimum, so a stored 30 still polls every 90
    /// seconds, and 0 or a negative number gives 90 too.
    /// </summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public TimeSpan ServerPollInterval =>
        TimeSpan.FromSeconds(Math.Max(MinimumRefreshSeconds, RefreshSeconds));

    /// <summary>Jump straight to the players browser on startup (skip the presentation intro).</summary>
    public bool SkipIntro { get; init; }

    /// <summary>Disable the big moving background effects in the UI.</summary>
    public bool ReduceMotion { get; init; }

    /// <summary>Apply the seasonal styling when its period comes.</summary>
    public bool SeasonalTheme { get; init; } = true;

    /// <summary>Place successive departures of the convoy beside one another.</summary>
    public bool AlignConvoyAtDeparture { get; init; } = true;

    /// <summary>Switch the game to full screen while the convoy departs.</summary>
    public bool FullScreenDeparture { get; init; }

    /// <summary>Steam ID of the player whose identity was verified (null until they verify).</summary>
    public ulong? VerifiedSteamId { get; init; }

    public string SignedInPersona { get; init; } = string.Empty;

    /// <summary>Per Steam account preferences, keyed by the Steam ID.</summary>
    public Dictionary<string, AccountPreferences> Accounts { get; init; } =
        new();

    /// <summary>
    /// Keys use the invariant culture so they match the strings written by WithPreferences. An
    /// unknown account gets a fresh default instance that is not stored; changes to it are lost
    /// unless passed back through WithPreferences.
    /// </summary>
    public AccountPreferences PreferencesOf(ulong steamId) =>
        Accounts.TryGetValue(steamId.ToString(CultureInfo.InvariantCulture), out var preferences)
            ? preferences
            : new AccountPreferences();

    /// <summary>
    /// Copies the dictionary before adding the entry, so the original record's Accounts never
    /// changes. Any other holder of this instance keeps seeing the old preferences. An existing
    /// entry for the same Steam ID is replaced.
    /// </summary>
    public AppSettings WithPreferences(ulong steamId, AccountPreferences preferences) =>
        this with
        {
            Accounts = new Dictionary<string, AccountPreferences>(Accounts)
            {
                [steamId.ToString(CultureInfo.InvariantCulture)] = preferences,
            },
        };

    /// <summary>Where the launcher looks for its own updates. Empty = the published default.</summary>
    public string UpdateFeedUrl { get; init; } = string.Empty;

    public bool JournalConsent { get; init; }

    /// <summary>The week the player last opened the leaderboards.</summary>
    public string? SeenLeaderboardWeek { get; init; }
    /// <summary>
    /// Audio defaults to false with 0.3; the meaning of each argument is set by the AudioSettings
    /// constructor.
    /// </summary>
    public AudioSettings Audio { get; init; } = new(false, 0.3);

    /// <summary>News items the player has already seen on a popup.</summary>
    public IReadOnlyList<string> AcknowledgedNewsPopups { get; init; } = Array.Empty<string>();

    /// <summary>Events the player has already seen.</summary>
    public IReadOnlyList<string> SeenEvents { get; init; } = Array.Empty<string>();

    /// <summary>The last version of the guided intro the player saw.</summary>
    public int TutorialSeenVersion { get; init; }

    /// <summary>The step reached in the "How to join" walkthrough.</summary>
    public int JoinGuideProgress { get; init; }

    /// <summary>
    /// Starts empty instead of null, so readers can enumerate it without a null check.
    /// </summary>
    public IReadOnlyList<Game.PendingProfileChange> PendingProfileChanges { get; init; } = Array.Empty<Game.PendingProfileChange>();

    public Graphics.GraphicsSettings Graphics { get; init; } = new();

    public Mods.ModOrderSettings ModOrder { get; init; } = new();

    public Troubleshoot.TroubleshootSettings Troubleshoot { get; init; } = new();

    /// <summary>The community content revision this launcher already distributed.</summary>
    public int CommunityContentRevision { get; init; }

    /// <summary>Mod URLs already declined by this player.</summary>
    public IReadOnlyList<string> DeclinedMods { get; init; } = Array.Empty<string>();

    /// <summary>Interface language chosen by the user.</summary>
    public string Language { get; init; } = "fr-CA";
}

/// <summary>Data owned by exactly one Steam ID.</summary>
public sealed record AccountPreferences
{
    /// <summary>Unknown per-account fields written by a newer launcher.</summary>
    [System.Text.Json.Serialization.JsonExtensionData]
    public Dictionary<string, System.Text.Json.JsonElement>? NewerFields { get; init; }

    /// <summary>
    /// Together with SharingAsked, this tells "declined" apart from "never asked": both false means
    /// the question was never answered.
    /// </summary>
    public bool ShareJournal { get; init; }
    public bool SharingAsked { get; init; }
    /// <summary>The consent version the player's saved answers correspond to; 0 = unknown.</summary>
    public int SharingConsentVersion { get; init; }

    /// <summary>The consent version the upgrade was last offered for; 0 = never asked.</summary>
    public int ConsentUpgradeAsked { get; init; }
    /// <summary>The wording the driving consent was asked under.</summary>
    public string DrivingConsentWording { get; init; } = string.Empty;
    /// <summary>The day the driving consent was last asked.</summary>
    public string DrivingConsentAsked { get; init; } = string.Empty;
    /// <summary>The player withdrew the driving data and the withdrawal is still pending.</summary>
    public bool DrivingWithdrawalPending { get; init; }
    /// <summary>The player's consent answer was saved but not yet sent.</summary>
    public bool SharingConsentUnsent { get; init; }
    /// <summary>
    /// Stored per Steam ID, so each account keeps its own token. Empty means none has been stored.
    /// </summary>
    public string ProtectedInstallToken { get; init; } = string.Empty;
}
