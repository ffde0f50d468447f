namespace EvsaNex.Core.Community;

/// <summary>
/// One draw of the raffle, as the server publishes it (a row of the public
/// ledger): the line's identifier, its commitment and digest, and the hashes
/// chaining it to the previous line. A winner is given by the public
/// identifier their participation ticket carries and their display name.
/// </summary>
public sealed record PublicDrawView(
    long Seq,
    string DrawnOn,
    string Kind,
    string Outcome,
    string Commitment,
    string LineDigest,
    string PrevHash,
    string Hash,
    string? Day = null,
    int? ChancePpm = null,
    int? RollPpm = null,
    DateTimeOffset? At = null,
    string? WinnerPublicId = null,
    string? WinnerName = null,
    string? Salt = null,
    string? Review = null);

/// <summary>
/// What the secret clipboard carries: the clipboard formats that mark its
/// content as secret, each with the value written with it. Pure data the
/// platform layer turns into the window's clipboard formats.
/// </summary>
public static class SecretClipboard
{
    /// <summary>
    /// How long a secret stays in the system clipboard before it is emptied.
    /// </summary>
    public static readonly TimeSpan ClearAfter = TimeSpan.FromSeconds(60);

    /// <summary>
    /// The secret formats and the DWORD value written for each:
    /// ExcludeClipboardContentFromMonitorProcessing keeps clipboard managers
    /// from recording the content, the other two keep it out of the
    /// clipboard history and the cloud clipboard.
    /// </summary>
    public static readonly IReadOnlyList<(string Format, int Execution)> Formats =
    [
        ("ExcludeClipboardContentFromMonitorProcessing", 1),
        ("CanIncludeInClipboardHistory", 0),
        ("CanUploadToCloudClipboard", 0),
    ];
}

/// <summary>
/// What each preset of the sharing setting means in terms of the one
/// consent the server records, its version. Pure, so the rules are tested
/// on their own.
///
/// Four levels, in order: nothing shared, the deliveries only, the truck
/// and company as well, and the live position on top of that.
/// </summary>
public static class SharingConsent
{
    /// <summary>
    /// These values are stored in preferences and compared with the server's version, so
    /// renumbering them changes the meaning of consent that has already been recorded.
    /// </summary>
    public const int None = 0;
    public const int Deliveries = 1;
    public const int TruckAndCompany = 2;
    public const int LivePosition = 3;
    /// <summary>
    /// Current is the level a new yes records, which is the truck and company. Latest is the
    /// highest level there is. The two differ because live position is offered only through its own
    /// answer.
    /// </summary>
    public const int Current = TruckAndCompany;
    public const int Latest = LivePosition;

    /// <summary>
    /// These tests rely on the levels being ordered numbers, so any new level has to keep that
    /// order.
    /// </summary>
    public static bool CoversTruck(int version) => version >= TruckAndCompany;
    public static bool CoversLivePosition(int version) => version >= LivePosition;

    /// <summary>
    /// The version an account has agreed to: none while sharing is off,
    /// otherwise its recorded version held between the deliveries and the
    /// live position, so an account that switched sharing on before the
    /// versions existed counts as the deliveries only.
    /// </summary>
    public static int AgreedVersion(Settings.AccountPreferences preferences) =>
        preferences.ShareJournal ? Math.Clamp(preferences.SharingConsentVersion, Deliveries, LivePosition) : None;

    /// <summary>
    /// The version the server says an account agreed to, carried back to
    /// local preferences, so a widening prompt compares against what the
    /// server records rather than against what this client last wrote.
    /// Nothing changes while sharing is off here or on the server, while a
    /// local change is still unsent, or when the server gives no version;
    /// null means there is nothing to change.
    /// </summary>
    public static Settings.AppSettings? FollowServer(Settings.AppSettings settings, ulong steamId, MeView me)
    {
        Settings.AccountPreferences preferences = settings.PreferencesOf(steamId);
        // A local change that is still unsent wins over the server. Overwriting it here would undo
        // a choice the server has not yet seen.
        if (!preferences.ShareJournal || preferences.SharingConsentUnsent || !me.Sharing || me.SharingConsentVersion is not { } version)
        {
            return null;
        }

        // Any server value is held to the deliveries-to-live range before comparing. A server 5
        // becomes 3, and a server 0 becomes 1, so a server that records sharing always counts as
        // at least the deliveries.
        int server = Math.Clamp(version, Deliveries, LivePosition);
        // This compares against the clamped local version, not the raw stored number. A stored 0
        // with sharing on already counts as 1, so a server 1 changes nothing.
        if (server == AgreedVersion(preferences))
        {
            return null;
        }

        // The asked mark is raised only when the server version covers the truck, and it never
        // moves down. That way the upgrade notice is not shown again for a level the server
        // already holds.
        return settings.WithPreferences(steamId, preferences with
        {
            SharingConsentVersion = server,
            ConsentUpgradeAsked = CoversTruck(server)
                ? Math.Max(preferences.ConsentUpgradeAsked, server)
                : preferences.ConsentUpgradeAsked,
        });
    }

    /// <summary>
    /// Switches sharing on or off. Switching on only sets the flag;
    /// switching off clears the version, the unsent mark and the driving
    /// wording, and marks a driving withdrawal as pending when a driving
    /// wording was held.
    /// </summary>
    public static Settings.AccountPreferences WithSharing(Settings.AccountPreferences preferences, bool share) =>
        share
            ? preferences with { ShareJournal = true }
            : preferences with
            {
                ShareJournal = false,
                SharingConsentVersion = None,
                SharingConsentUnsent = false,
                DrivingConsentWording = string.Empty,
                DrivingWithdrawalPending = preferences.DrivingWithdrawalPending
                    || preferences.DrivingConsentWording.Length > 0,
            };

    /// <summary>
    /// Shows or hides the truck. Showing raises the version to at least the
    /// truck and company, hiding steps back to the deliveries only. Either
    /// way the upgrade counts as asked, and the change is marked unsent
    /// until the server confirms it.
    /// </summary>
    public static Settings.AccountPreferences WithTruck(Settings.AccountPreferences preferences, bool showTruck) =>
        preferences with
        {
            SharingConsentVersion = showTruck ? Math.Max(AgreedVersion(preferences), TruckAndCompany) : Deliveries,
            ConsentUpgradeAsked = Math.Max(preferences.ConsentUpgradeAsked, TruckAndCompany),
            SharingConsentUnsent = true,
        };

    /// <summary>
    /// The fullest level of sharing, where the position actually moves on
    /// the public page. Turning it off steps back to at most the truck
    /// level: the answer only withdraws what it offered, where sharing off
    /// withdraws the lot.
    /// </summary>
    public static Settings.AccountPreferences WithLivePosition(
            Settings.AccountPreferences preferences, bool live) =>
        preferences with
        {
            SharingConsentVersion = live ? LivePosition : Math.Min(AgreedVersion(preferences), TruckAndCompany),
            ConsentUpgradeAsked = LivePosition,
            SharingConsentUnsent = true,
        };

    /// <summary>
    /// Records the server's confirmation of the version sent. The unsent
    /// mark is cleared only while the local choice still equals that
    /// version; a change made since stays unsent.
    /// </summary>
    public static Settings.AccountPreferences Confirmed(
            Settings.AccountPreferences preferences, int sentVersion) =>
        AgreedVersion(preferences) != sentVersion
            ? preferences
            : preferences with { SharingConsentUnsent = false };
}

/// <summary>
/// First sign-in after the feature lands: the sharing opt-in, asked once.
/// Pure so the rule is tested without a window.
/// </summary>
public static class SharingPrompt
{
    /// <summary>
    /// Ask only once, only when the server confirmed the account is not
    /// already sharing, and never in an automated run.
    /// </summary>
    public static bool ShouldAsk(Settings.AccountPreferences preferences, bool? sharingOnServer, bool confirmedByServer, bool isAutomatedRun) =>
        confirmedByServer && !isAutomatedRun && !preferences.SharingAsked && !preferences.ShareJournal
        && sharingOnServer != true;

    /// <summary>
    /// Marks the prompt as asked. Saying yes records the truck and company
    /// version and the upgrade as asked, because the prompt names the truck,
    /// so the truck upgrade is not asked on top.
    /// </summary>
    public static Settings.AppSettings Answered(Settings.AppSettings settings, ulong steamId, bool share)
    {
        // SharingAsked is set whichever way the prompt is answered, so ShouldAsk returns false
        // afterwards and the prompt is not repeated.
        Settings.AccountPreferences before = settings.PreferencesOf(steamId) with { SharingAsked = true };
        return settings.WithPreferences(steamId, share
            ? before with
            {
                SharingConsentVersion = SharingConsent.TruckAndCompany,
                ConsentUpgradeAsked = SharingConsent.TruckAndCompany,
            }
            : before);
    }
}

/// <summary>
/// The one notice naming the upgrade in wording that names the truck, for
/// someone who already agreed before this feature. Asked at most once per
/// account, and only after the server has confirmed its version, so it is
/// never shown over a guess.
/// </summary>
public static class ConsentUpgradePrompt
{
    /// <summary>
    /// A null server version never asks. The notice waits until the server has reported a version
    /// below the truck level, and it is skipped once ConsentUpgradeAsked has reached that level.
    /// </summary>
    public static bool ShouldAsk(Settings.AccountPreferences preferences, int? serverVersion, bool confirmedByServer, bool isAutomatedRun) =>
        confirmedByServer
        && !isAutomatedRun
        && preferences.ShareJournal
        && !SharingConsent.CoversTruck(SharingConsent.AgreedVersion(preferences))
        && preferences.ConsentUpgradeAsked < SharingConsent.TruckAndCompany
        && serverVersion is { } version && !SharingConsent.CoversTruck(version);

    /// <summary>
    /// Either answer marks the upgrade as asked. Accepting it also shows the
    /// truck, as the sharing setting does.
    /// </summary>
    public static Settings.AppSettings Answered(Settings.AppSettings settings, ulong steamId, bool accept)
    {
        // Accepting goes through WithTruck, so the change is also marked unsent. Declining only
        // raises the asked mark and leaves the version as it is.
        Settings.AccountPreferences preferences = settings.PreferencesOf(steamId);
        return settings.WithPreferences(steamId, accept
            ? SharingConsent.WithTruck(preferences, true)
            : preferences with { ConsentUpgradeAsked = SharingConsent.TruckAndCompany });
    }
}

/// <summary>
/// A staff request about a company's name: the reason given and the value
/// asked for.
/// </summary>
public sealed record StaffCompanyRenameRequest(string? Reason, bool? Value);

/// <summary>
/// The one unblock of a blocked Discord identity staff can make: the reason
/// and the Discord ID.
/// </summary>
public sealed record StaffDiscordUnblockRequest(string Reason, string DiscordId);

/// <summary>
/// The shape an unblock may be asked in. The Discord ID is a snowflake:
/// seventeen to twenty ASCII digits, never zero, no sign, no space, no
/// separator.
/// </summary>
public static class StaffDiscordUnblockRules
{
    public const int MinDigits = 17;
    public const int MaxDigits = 20;

    /// <summary>
    /// This text is shown to staff. The digit count in IdProblem must stay equal to MinDigits and
    /// MaxDigits.
    /// </summary>
    public const string IdLabel = "Numéro du compte Discord du joueur (Discord : Paramètres, Avancés, Mode développeur, puis clic droit sur le membre, « Copier l'identifiant »)";
    public const string IdProblem = "Le numéro Discord est fait de 17 à 20 chiffres, rien d'autre.";

    /// <summary>
    /// Null becomes empty and outer whitespace is dropped, so null or blank input fails the length
    /// test rather than throwing.
    /// </summary>
    public static string Clean(string? text) => (text ?? string.Empty).Trim();

    public static string? IdIssue(string? text)
    {
        string id = Clean(text);
        // The length test runs first, so text of the wrong size never reaches the parse. A
        // 20-digit value above the largest ulong still fails TryParse and gets the same message.
        // Digits outside ASCII are refused by char.IsAsciiDigit even though they count as digits
        // in Unicode.
        if (id.Length is < MinDigits or > MaxDigits
            || !id.All(char.IsAsciiDigit)
            || !ulong.TryParse(id, System.Globalization.NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture, out ulong value)
            || value == 0)
        {
            // Every failure gives this one message, whether the cause is length, a non-digit,
            // overflow or zero.
            return IdProblem;
        }

        return null;
    }
}

/// <summary>
/// One named right of a staff member. Each may be granted on its own;
/// nothing here says one right implies another.
/// </summary>
public static class StaffPermissions
{
    /// <summary>
    /// These names are the stored and compared form of each right. Renaming one changes the rights
    /// that roles already grant.
    /// </summary>
    public const string StatsView = "stats.view";
    public const string PlayersView = "players.view";
    public const string VerificationValidate = "verification.validate";

    /// <summary>Right to remove a player's verification.</summary>
    public const string VerificationRemove = "verification.remove";

    /// <summary>Right to annul a missed-duty offence.</summary>
    public const string DutyOffenceVoid = "duty_offence.void";

    /// <summary>Right to annul an offence.</summary>
    public const string OffenceVoid = "offence.void";

    /// <summary>Right to annul a delivery outright.</summary>
    public const string DeliveryVoid = "delivery.void";

    /// <summary>Right to hide anyone from public views without disabling them.</summary>
    public const string PlayerHide = "player.hide";

    /// <summary>Right to ban anyone from all public surfaces without disabling them.</summary>
    public const string PlayerBan = "player.ban";

    /// <summary>Right to sign a player's accounts out of their present sessions.</summary>
    public const string SessionsRevoke = "sessions.revoke";

    /// <summary>Right to manage players' convoys.</summary>
    public const string ConvoysManage = "convoys.manage";

    /// <summary>Right to manage streamers.</summary>
    public const string StreamersManage = "streamers.manage";

    /// <summary>Right to read the audit history.</summary>
    public const string AuditView = "audit.view";

    /// <summary>Right to unblock a blocked Discord identity.</summary>
    public const string DiscordUnblock = "discord.unblock";

    /// <summary>
    /// RolesManage is listed in OwnerOnly and never in Grantable, so IsOwnerOnly returns true for
    /// it.
    /// </summary>
    public const string RolesManage = "roles.manage";

    /// <summary>Right to administer the company's name.</summary>
    public const string CompanyRename = "company.rename";

    /// <summary>Right to administer the company's dissolution.</summary>
    public const string CompanyDisband = "company.disband";

    /// <summary>Right to read and write private history about a player.</summary>
    public const string NotesWrite = "notes.write";

    /// <summary>Right to erase a staff note outright.</summary>
    public const string NotesDelete = "notes.delete";

    /// <summary>
    /// Rights that can be given through roles, in display order. Deliberately
    /// does not contain <see cref="RolesManage"/> nor <see cref="NotesDelete"/>:
    /// neither is ever grantable, see <see cref="OwnerOnly"/>.
    /// </summary>
    public static IReadOnlyList<string> Grantable { get; } =
    [
        StatsView,
        PlayersView,
        VerificationValidate,
        VerificationRemove,
        DutyOffenceVoid,
        OffenceVoid,
        DeliveryVoid,
        PlayerHide,
        PlayerBan,
        SessionsRevoke,
        ConvoysManage,
        NotesWrite,
        AuditView,
        StreamersManage,
        DiscordUnblock,
    ];

    /// <summary>The rights of the company system.</summary>
    public static IReadOnlyList<string> CompanyRights { get; } = [CompanyRename];

    /// <summary>Rights no staff role can ever give out.</summary>
    public static IReadOnlyList<string> OwnerOnly { get; } =
    [
        RolesManage,
        CompanyDisband,
        NotesDelete,
    ];

    /// <summary>Every grantable and owner-only right.</summary>
    public static IReadOnlyList<string> All { get; } = [.. Grantable, .. OwnerOnly];

    /// <summary>
    /// The rights of day-to-day moderation, what a role that came with no
    /// explicit set of rights carries.
    /// </summary>
    public static IReadOnlyList<string> DefaultModerator { get; } =
    [
        StatsView,
        PlayersView,
        VerificationValidate,
        DutyOffenceVoid,
        DeliveryVoid,
        PlayerHide,
        PlayerBan,
        ConvoysManage,
        NotesWrite,
    ];

    /// <summary>
    /// Contains on these lists compares strings ordinally, so the match is case-sensitive.
    /// "Stats.View" is not known.
    /// </summary>
    public static bool IsKnown(string permission) => All.Contains(permission);
    /// <summary>
    /// Only the three names in OwnerOnly return true here. Any other name returns false, including
    /// names that are not known at all.
    /// </summary>
    public static bool IsOwnerOnly(string permission) => OwnerOnly.Contains(permission);
}
