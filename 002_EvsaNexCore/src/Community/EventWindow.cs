using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace EvsaNex.Core.Community;

/// <summary>
/// The clock of an org event (v0.9.23) — one parse for every reader.
///
/// v0.9.28: an <c>announce_from</c> on the config — the moment the events surface may wake, independent of the game start
/// (which stays the honest date of every totals).
/// </summary>
public static class EventWindow
{
    /// <summary>The first launcher version that reads the event surfaces according to <c>announce_from</c>. An OLDER launcher
    /// ignores the knob and keeps the v0.9.27 window behavior.</summary>
    public static readonly Version AnnounceLauncher = new(0, 9, 28);

    /// <summary>Whether this launcher honors the announcement.</summary>
    public static bool ShowsAnnouncement(Version? launcher) => launcher != null && launcher >= AnnounceLauncher;

    public static DateTimeOffset? AnnounceOf(EventConfig config) => Parse(config.AnnounceFrom);

    /// <summary>"announce" | "live" | "closing" | "final" | null — from the MOMENT, never from the status.
    ///
    /// v0.9.28: the announce window opens at <paramref name="announceFrom"/> — independent of the game start; null = v0.9.27
    /// behavior (no announce window). The announce window closes at <paramref name="startsAt"/>.</summary>
    public static string? PhaseAt(bool armed, DateTimeOffset startsAt, DateTimeOffset endsAt, int graceHours,
        int resultsShownDays, DateTimeOffset now, DateTimeOffset? announceFrom = null)
    {
        if (!armed) return null;
        // Before the start only the announce window can show; with no announceFrom, or before it,
        // nothing shows.
        if (now < startsAt) return announceFrom is { } from && now >= from ? "announce" : null;
        if (now < endsAt) return "live";
        // The grace hours follow endsAt; with 6 hours, an event ending at 18:00 stays "closing"
        // until 00:00.
        var final = endsAt.AddHours(graceHours);
        if (now < final) return "closing";
        // Results stay visible for resultsShownDays after the grace ends, so 6 hours and 7 days
        // keep "final" until 7 days past midnight.
        if (now < final.AddDays(resultsShownDays)) return "final";
        return null;
    }

    public static DateTimeOffset FinalAt(DateTimeOffset endsAt, int graceHours) => endsAt.AddHours(graceHours);

    /// <summary>The config's own words → an instant. Explicit offset wins; else the event is written in
    /// America/Montreal. Null on anything else.</summary>
    public static DateTimeOffset? Parse(string? text)
    {
        if (string.IsNullOrWhiteSpace(text)) return null;
        var trimmed = text.Trim();

        // Only a string ending in Z or a numeric offset is read as aware, so a bare date never
        // falls through to the machine's local zone.
        if (Regex.IsMatch(trimmed, @"(Z|[+-]\d{2}:?\d{2})$", RegexOptions.CultureInvariant)
            && DateTimeOffset.TryParse(trimmed, CultureInfo.InvariantCulture, DateTimeStyles.None, out var aware))
            return aware.ToUniversalTime();

        if (!DateTime.TryParseExact(trimmed,
            new[] { "yyyy-MM-dd HH:mm", "yyyy-MM-ddTHH:mm", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-ddTHH:mm:ss" },
            CultureInfo.InvariantCulture, DateTimeStyles.None, out var naive))
            return null;
        // Unspecified kind lets the zone lookups read the value as Quebec wall clock rather than
        // local or UTC time.
        naive = DateTime.SpecifyKind(naive, DateTimeKind.Unspecified);

        var zone = RewardRules.DayZone;
        // A time skipped by spring forward or repeated by fall back has no single instant, so it
        // is refused rather than guessed.
        if (zone.IsInvalidTime(naive) || zone.IsAmbiguousTime(naive)) return null; // an impossible wall clock is the
                                                                                   // ADMIN's error, not ours
        return new DateTimeOffset(naive, zone.GetUtcOffset(naive)).ToUniversalTime();
    }

    /// <summary>"2026-08-16 12:00 UTCoffset" in America/Montreal — the launcher's banner time. The "UTC" prefix is what an
    /// org's reader thinks in; the offset is Quebec's own.</summary>
    public static string Local(DateTimeOffset moment) =>
        TimeZoneInfo.ConvertTime(moment, RewardRules.DayZone).ToString("yyyy-MM-dd HH:mm 'UTC'zzz", CultureInfo.InvariantCulture);
}

/// <summary>
/// The display-ready totals of an org event. Ranking order is kilometers, then deliveries, then last_at, then handle.
/// </summary>
public sealed record EventTotals(ulong SteamId, string PublicId, string DisplayName, double Km, int Deliveries,
    DateTimeOffset LastAt, bool Verified, int Place = 0, int Unplanned = 0, int Capped = 0);

public static class EventRanking
{
    /// <summary>Ranks the totals with at least one delivery: kilometers decide, deliveries break a tie, then who got there
    /// first, then the handle ordinally — a rank is never decided by a fall of the dice or the locale.</summary>
    public static List<EventTotals> Order(IEnumerable<EventTotals> totals) =>
        totals.Where(row => row.Deliveries > 0)
              .OrderByDescending(row => Math.Round(row.Km, 1))
              .ThenByDescending(row => row.Deliveries)
              .ThenBy(row => row.LastAt)
              .ThenBy(row => row.PublicId, StringComparer.Ordinal)
              .ToList();
}

/// <summary>One line of the top shown.</summary>
public sealed record EventBoardLine(int Rank, string PublicId, string Name, double Km, int Deliveries, bool Verified);
