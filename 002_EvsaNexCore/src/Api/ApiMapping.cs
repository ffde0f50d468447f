using EvsaNex.Core.A2S;
using EvsaNex.Core.Community;

namespace EvsaNex.Core.Api;

/// <summary>
/// Conversions between the Community wire, the A2S model and the frozen Public API v1 contract
/// (ADR 0045). Kept apart from <see cref="EvsaNex.Core.Community.CommunityMapping"/>: that
/// one mirrors the internal Community schema (still used by the transition endpoints), while this
/// one speaks the versioned public vocabulary, renames included (id, searchId...).
/// </summary>
public static class ApiMapping
{
    /// <summary>The delay (in polls) past which a server is judged stale - ADR 0031.</summary>
    public const int StaleAfterPolls = 4;

    /// <summary>
    /// Missing live data falls back to the manifest entry: an empty live name uses the entry name,
    /// absent info uses the entry's max players, and a null status gives an offline card with zero
    /// players and empty lists.
    /// </summary>
    public static ApiServer ToApi(string id, EvsaNex.Core.Manifest.ServerEntry entry, ServerStatus? status, DateTimeOffset? checkedAt, IEnumerable<ApiSample> history) => new(
        Id: id,
        Name: string.IsNullOrEmpty(status?.Info?.Name) ? entry.Name : status!.Info!.Name,
        Host: entry.Host ?? string.Empty,
        QueryPort: entry.QueryPort,
        Online: status?.IsOnline ?? false,
        Players: status?.Info?.Players ?? 0,
        MaxPlayers: status?.Info?.MaxPlayers ?? entry.MaxPlayers,
        Map: status?.Info?.Map,
        SearchId: status?.LiveSearchId ?? entry.SearchId,
        CheckedAt: checkedAt,
        // Durations are integers in the public contract: round to avoid '12345.6789' in JSON.
        PlayerNames: status?.Players.Select(p => new ApiPlayer(p.Name, Math.Round(p.Duration.TotalSeconds))).ToList()
            ?? new List<ApiPlayer>(),
        Mods: status?.Mods.Select(m => new ApiMod(m.Name, m.WorkshopId, m.IsOptional)).ToList()
            ?? new List<ApiMod>(),
        History: history.ToList());

    /// <summary>
    /// Rebuilds an A2S <see cref="ServerStatus"/> from the frozen card, for the proxied routes
    /// (/mp/convoy/status, /mp/search) which still speak the portal's A2S dialect. The legacy
    /// Community wire drops <c>QueryPort</c>, the rule flags and the mod sizes:
    /// they are not part of the frozen contract.
    /// </summary>
    public static ServerStatus ToServerStatus(ApiServer server)
    {
        // The card carries no failure reason, so every offline card comes back as NoAnswer.
        if (!server.Online)
        {
            return ServerStatus.Offline(ServerFailure.NoAnswer);
        }

        // The contract drops these A2S fields, so they get fixed placeholders. Callers must not
        // read protocol, bots, server type, environment, password or secure flags as real values.
        A2sInfo info = new(
            Protocol: 0,
            Name: server.Name,
            Map: server.Map ?? string.Empty,
            Folder: string.Empty,
            Game: string.Empty,
            Players: server.Players,
            MaxPlayers: server.MaxPlayers,
            Bots: 0,
            ServerType: 'd',
            Environment: 'w',
            IsPasswordProtected: false,
            IsVacSecured: false,
            Version: string.Empty,
            GamePort: null,
            SteamId: null,
            Keywords: string.Empty,
            GameId: null);
        var mods = server.Mods.Select(m =>
            {
                // A failed parse leaves workshop at 0. NumberStyles.None also rejects signs and
                // spaces, so " 123" becomes 0, and the plausibility check then decides the
                // workshop flag.
                ulong.TryParse(
                    m.WorkshopId,
                    System.Globalization.NumberStyles.None,
                    System.Globalization.CultureInfo.InvariantCulture,
                    out ulong workshop);
                // Mod sizes are not in the contract, so they are always 0 here.
                return new AtsServerMod(
                    m.Name,
                    AtsServerMod.IsPlausibleWorkshopId(workshop),
                    m.Optional,
                    workshop,
                    0);
            })
            .ToList();
        // Math.Max clamps a negative seconds value to zero so no negative duration is built; the
        // score is not in the contract and is set to 0.
        var players = server.PlayerNames
            .Select(p => new A2sPlayer(p.Name, 0, TimeSpan.FromSeconds(Math.Max(0, p.Seconds))))
            .ToList();
        // A rebuilt card is always online here, and SearchId is passed through unchanged. The card
        // carries no round trip, so none is given.
        return new ServerStatus(true, info, mods, players, server.SearchId, null, ServerFailure.None);
    }

    /// <summary>Converts the frozen Community wire into a <see cref="ApiStatus"/> (ADR 0045).</summary>
    public static ApiStatus FromCommunity(CommunityStatus status)
    {
        List<ApiServer> list = [];
        // A one-to-one copy in field order. A field added to either record must be added here too,
        // or the positional arguments shift.
        list.AddRange(status.Servers.Select(s => new ApiServer(
            s.Id,
            s.Name,
            s.Host,
            s.QueryPort,
            s.Online,
            s.Players,
            s.MaxPlayers,
            s.Map,
            s.SearchId,
            s.CheckedAt,
            s.PlayerNames,
            s.Mods,
            s.History)));
        return new ApiStatus(status.GeneratedAt, status.PollSeconds, list);
    }

    /// <summary>
    /// True when the Community summary is recent relative to the poller cadence (besides being
    /// readable). Cadence 0 falls back to a floor (five minutes).
    /// </summary>
    public static bool IsRecent(CommunityStatus status, DateTimeOffset now) =>
        now - status.GeneratedAt <= TimeSpan.FromSeconds(
            Math.Max(300, Math.Max(1, status.PollSeconds) * StaleAfterPolls));

    /// <summary>
    /// True when this particular server is fresh relative to its own <c>checked_at</c> (a card no
    /// longer renewed in place is no longer fresh: ADR 0031).
    /// </summary>
    public static bool IsFresh(ApiStatus status, ApiServer server) =>
        server.CheckedAt is { } checkedAt &&
        status.GeneratedAt - checkedAt <= TimeSpan.FromSeconds(Math.Max(1, status.PollSeconds) * StaleAfterPolls);
}
