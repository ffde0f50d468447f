namespace EvsaNex.Core.Community;

using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using EvsaNex.Core.Settings;

/// <summary>One wording of the driving consent, in one language.</summary>
/// <param name="Title">The question as it is asked.</param>
/// <param name="Points">The terms of the matter, one entry by paragraph.</param>
public sealed record ConsentWording(string Title, IReadOnlyList<string> Points);

/// <summary>
/// The consent of the account to the matter stated in its driving journal.
/// </summary>
public static class DrivingConsent
{
    private const string Resource = "EvsaNex.Core.consentement-conduite.json";
    /// <summary>
    /// Each older resource is hashed like the one in force; a saved consent matching one of these
    /// hashes is still recognised and given its number.
    /// </summary>
    private static readonly string[] OlderResources =
    [
        "EvsaNex.Core.consentement-conduite-v5.json",
        "EvsaNex.Core.consentement-conduite-v4.json",
    ];

    /// <summary>
    /// The consent in force, read once from the resource embedded in this assembly.
    /// </summary>
    private static readonly Lazy<Text> Loaded = new(static () => Load(Resource));

    /// <summary>The wordings of the consents before it, read once.</summary>
    private static readonly Lazy<IReadOnlyList<Text>> LoadedOlder = new(
        static () => [..OlderResources.Select(Load)]);

    /// <summary>The hash of the wording in force.</summary>
    public static string Wording => Loaded.Value.Hash;

    /// <summary>The number of the wording in force.</summary>
    public static int Version => Loaded.Value.Version;

    /// <summary>The older wordings this program can still hold, by their hash, with
    /// their number.</summary>
    public static IReadOnlyDictionary<string, int> OlderWordings =>
        field ??= LoadedOlder.Value.ToDictionary(
            static text => text.Hash,
            static text => text.Version,
            StringComparer.Ordinal);

    /// <summary>Whether the consent in force covers the matter of the version the
    /// ranking profile first comes with.</summary>
    public static bool CoversRankingProfile => Version >= RankingProfileFromVersion;

    /// <summary>The number of the first wording to speak of the ranking profile.</summary>
    public const int RankingProfileFromVersion = 5;

    /// <summary>The number of the first wording to speak of the public surfaces.</summary>
    public const int PublicSurfacesFromVersion = 6;

    /// <summary>The number of <paramref name="wording"/>, whether it is the one asked
    /// or an older one held here; nothing when it is neither.</summary>
    public static int? VersionOf(string? wording) => wording switch
    {
        null => null,
        _ when wording == Wording => Version,
        _ when OlderWordings.TryGetValue(wording, out var version) => version,
        _ => null,
    };

    /// <summary>Whether <paramref name="wording"/> is a consent to the ranking profile
    /// first told of by the consent numbered as described above.</summary>
    public static bool CoversRankingProfileFor(string? wording) =>
        VersionOf(wording) is >= RankingProfileFromVersion;

    /// <summary>The wordings of every consent to the ranking profile held here, the one
    /// in force included.</summary>
    public static IReadOnlyList<string> RankingProfileWordings
    {
        get
        {
            // The wording in force is listed first, then the older ones in the order the
            // dictionary gives its keys; only those numbered at or above the threshold are kept.
            var held = new string[] { Wording }.Concat(OlderWordings.Keys);
            var wordings = new List<string>();
            wordings.AddRange(held.Where(CoversRankingProfileFor));
            return [.. wordings];
        }
    }

    /// <summary>Whether <paramref name="wording"/> is a consent to the public surfaces,
    /// first told of by the consent numbered as described above.</summary>
    public static bool CoversPublicSurfacesFor(string? wording) =>
        VersionOf(wording) is >= PublicSurfacesFromVersion;

    /// <summary>The wordings of every consent to the public surfaces held here, the one in
    /// force included.</summary>
    public static IReadOnlyList<string> PublicSurfacesWordings
    {
        get
        {
            // As with the ranking profile, the wording in force comes first and only wordings
            // numbered 6 or above are kept.
            var held = new string[] { Wording }.Concat(OlderWordings.Keys);
            var wordings = new List<string>();
            wordings.AddRange(held.Where(CoversPublicSurfacesFor));
            return [.. wordings];
        }
    }

    /// <summary>The consent in French.</summary>
    public static ConsentWording French => Loaded.Value.French;

    /// <summary>The consent in English.</summary>
    public static ConsentWording English => Loaded.Value.English;

    /// <summary>The body of <see cref="French"/> in a single text.</summary>
    public static string FrenchText => string.Join("\n\n", French.Points);

    /// <summary>The hash of a consent, lower-case hexadecimal. The wording is normalised
    /// line-ending and byte-order-mark wise before hashing, so the same text gives the
    /// same hash whatever its line endings.</summary>
    /// <param name="text">The consent text to hash.</param>
    public static string HashOf(string text) => Convert.ToHexStringLower(
        SHA256.HashData(Encoding.UTF8.GetBytes(
            text.TrimStart('\uFEFF').ReplaceLineEndings("\n"))));

    /// <summary>
    /// Whether the server offers the wording in force.
    /// </summary>
    public static bool IsOffered(MeView? me) =>
        me?.DrivingWordings is { } wordings && wordings.Contains(Wording);

    /// <summary>The consent the player accepted, or nothing when it accepted none, or
    /// one to neither this programme's wording nor one an older consent told of.</summary>
    public static string? Accepted(AccountPreferences preferences) =>
        VersionOf(preferences.DrivingConsentWording) is null
            ? null
            : preferences.DrivingConsentWording;

    /// <summary>Whether the player holds a consent no longer asked.</summary>
    public static bool HoldsOlder(AccountPreferences preferences) =>
        OlderWordings.ContainsKey(preferences.DrivingConsentWording);

    /// <summary>Whether the player shares the journal of this account under a consent it
    /// accepted that the server offers.</summary>
    public static bool Covers(AccountPreferences preferences, MeView? me) =>
        preferences.ShareJournal
        && Accepted(preferences) is { } accepted
        && me?.DrivingWordings?.Contains(accepted) == true;

    /// <summary>Whether the client asks the consent in force, once confirmed by the server.
    /// Automated runs (<paramref name="isAutomatedRun"/>) are never asked.</summary>
    public static bool ShouldAsk(
        AccountPreferences preferences, MeView? me, bool confirmedByServer, bool isAutomatedRun) =>
        confirmedByServer
        && !isAutomatedRun
        && preferences.ShareJournal
        && me is not null
        && me.Sharing
        && IsOffered(me)
        && !preferences.DrivingWithdrawalPending
        && preferences.DrivingConsentWording != Wording
        && preferences.DrivingConsentAsked != Wording;

    /// <summary>Whether the server holds a consent on record for the account.</summary>
    public static bool ServerHolds(MeView? me) => me?.DrivingConsent is { Length: > 0 };

    /// <summary>Whether the server holds a consent on record other than the older wording
    /// this client holds.</summary>
    public static bool ServerHolds(MeView? me, AccountPreferences preferences) =>
        ServerHolds(me) && (!HoldsOlder(preferences) || me!.DrivingConsent != preferences.DrivingConsentWording);

    /// <summary>
    /// The settings once the consent is answered. The wording asked is always recorded, so
    /// the prompt is not shown again. A refusal by a player holding an older consent that
    /// the server does not hold keeps the older consent; other refusals clear the consent
    /// and leave a withdrawal pending when one was held.
    /// </summary>
    public static AppSettings Answered(
        AppSettings settings, ulong steamId, bool accept, bool serverHolds = false)
    {
        // The asked wording is recorded on every path, accept or refuse, so the prompt for this
        // wording is not shown again.
        var preferences = settings.PreferencesOf(steamId) with { DrivingConsentAsked = Wording };
        // A refusal from a player whose only consent is an older wording the server does not hold
        // leaves that older consent in place, since there is nothing on the server to withdraw;
        // only the asked wording is recorded.
        if (!accept && !serverHolds && HoldsOlder(preferences) && !preferences.DrivingWithdrawalPending)
        {
            return settings.WithPreferences(steamId, preferences);
        }

        return settings.WithPreferences(
            steamId,
            accept
                ? preferences with { DrivingConsentWording = Wording }
                : preferences with
                  {
                      DrivingConsentWording = string.Empty,
                      DrivingWithdrawalPending = preferences.DrivingWithdrawalPending
                                                 || serverHolds || preferences.DrivingConsentWording.Length > 0,
                  });
    }

    /// <summary>The preferences with the consent withdrawn and the withdrawal pending.</summary>
    public static AccountPreferences Withdrawn(AccountPreferences preferences) =>
        preferences with { DrivingConsentWording = string.Empty, DrivingWithdrawalPending = true };

    /// <summary>The preferences with the server's withdrawal of the consent confirmed.</summary>
    public static AccountPreferences WithdrawalConfirmed(AccountPreferences preferences) =>
        preferences with { DrivingWithdrawalPending = false };

    /// <summary>
    /// The settings brought in line with the consent the server holds, or nothing when
    /// they need no change or the server offers no wording.
    /// </summary>
    public static AppSettings? FollowServer(AppSettings settings, ulong steamId, MeView me)
    {
        // Without a list of offered wordings the server's state cannot be judged, so the settings
        // are left as they are.
        if (me.DrivingWordings is null)
        {
            return null;
        }

        var preferences = settings.PreferencesOf(steamId);
        var accepted = Accepted(preferences);
        // A consent on record counts only while the server reports sharing; otherwise it is taken
        // as none.
        var recorded = me.Sharing ? me.DrivingConsent : null;
        if (accepted is not null && accepted != recorded)
        {
            // The server holds no consent this program knows, or the account does not share, so
            // the local acceptance cannot stand and is cleared.
            if (VersionOf(recorded) is not { } held)
            {
                return settings.WithPreferences(
                    steamId,
                    preferences with { DrivingConsentWording = string.Empty });
            }

            // A server record older than the local acceptance wins: the local wording drops to the
            // server's, and the asked mark is cleared so the player may be asked for the wording
            // in force again. A newer or equal server record falls through and changes nothing
            // here.
            if (held < VersionOf(accepted))
            {
                return settings.WithPreferences(
                    steamId,
                    preferences with { DrivingConsentWording = recorded!, DrivingConsentAsked = string.Empty });
            }
        }

        // The server already records the wording in force while the local settings do not;
        // clearing the asked mark lets the prompt return instead of staying silenced by an earlier
        // refusal.
        if (recorded == Wording && accepted != Wording && !preferences.DrivingWithdrawalPending
            && preferences.DrivingConsentAsked == Wording)
        {
            return settings.WithPreferences(steamId, preferences with { DrivingConsentAsked = string.Empty });
        }

        return null;
    }

    /// <summary>
    /// The hash, number and both languages of one resource, built together by a single read.
    /// </summary>
    private sealed record Text(string Hash, int Version, ConsentWording French, ConsentWording English);

    private static Text Load(string resource)
    {
        // A missing "titre" or "points" property throws; a null string value becomes an empty
        // string instead.
        ConsentWording Read(JsonElement language) =>
            new(
                language.GetProperty("titre").GetString() ?? string.Empty,
                [.. language.GetProperty("points").EnumerateArray()
                    .Select(static point => point.GetString() ?? string.Empty)]);

        // A resource absent from the assembly throws here, on first use of the consent, not at
        // startup.
        using var stream = typeof(DrivingConsent).Assembly.GetManifestResourceStream(resource)
                           ?? throw new InvalidOperationException($"{resource} is not embedded.");
        using var reader = new StreamReader(stream, Encoding.UTF8);
        // The hash is taken over the raw resource text, before parsing, so any change to the file,
        // even in spacing, gives a new wording to ask.
        var raw = reader.ReadToEnd();
        using var document = JsonDocument.Parse(raw);
        return new Text(
            HashOf(raw),
            document.RootElement.GetProperty("version").GetInt32(),
            Read(document.RootElement.GetProperty("fr")),
            Read(document.RootElement.GetProperty("en")));
    }
}
