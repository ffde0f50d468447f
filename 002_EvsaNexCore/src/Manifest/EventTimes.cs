using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using TimeZoneInfo = System.TimeZoneInfo;

namespace EvsaNex.Core.Manifest;

/// <summary>
/// Turning the organisers' local time of a meet into an instant, and picking out what's on when.
///
/// A meet doesn't keep its own zone list — it names one, and .NET on the machine has to know it.
/// The same zone may be known under another name (the Windows naming, «Eastern Standard Time»),
/// so the table below lists the names tried after the one given.
/// </summary>
public static class EventTimes
{
    /// <summary>Aliases — other names for the same zone, tried in order after the given id.</summary>
    private static readonly Dictionary<string, string[]> Aliases =
        new(StringComparer.OrdinalIgnoreCase)
        {
            ["America/Montreal"] = new[] { "America/Toronto", "Eastern Standard Time" },
            ["America/Toronto"] = new[] { "America/Montreal", "Eastern Standard Time" },
        };

    /// <summary>
    /// Zones that mean «Quebec local time».
    /// </summary>
    private static readonly HashSet<string> QuebecZones = new(StringComparer.OrdinalIgnoreCase)
    {
        "America/Montreal", "America/Toronto", "Eastern Standard Time",
    };

    /// <summary>
    /// Quebec local time is the zone assumed when a meet names none.
    /// </summary>
    public const string DefaultTimeZone = "America/Montreal";

    /// <summary>
    /// 180 minutes, so an event without an end lasts three hours.
    /// </summary>
    public const int DefaultDurationMinutes = 180;

    /// <summary>
    /// The first zone the system knows for this id, its own aliases last-resort; null if none —
    /// which is itself something the caller should say: an id no .NET on Windows recognises isn't
    /// a zone anyone will observe as intended.
    /// </summary>
    public static TimeZoneInfo? FindZone(string id)
    {
        // The given id is always tried first; aliases only follow it, in table order, so a known
        // id never resolves to one of its other names.
        foreach (var candidate in Aliases.TryGetValue(id, out string[]? also) ? new[] { id }.Concat(also) : new[] { id })
        {
            try
            {
                return TimeZoneInfo.FindSystemTimeZoneById(candidate);
            }
            catch (Exception ex) when (ex is TimeZoneNotFoundException or InvalidTimeZoneException)
            {
            }
        }

        // Null rather than an exception: the caller decides how to report a zone this machine
        // cannot resolve.
        return null;
    }

    /// <summary>
    /// The instant a local writing of a time means in a zone, or null if the writing itself isn't
    /// a date+time (validation already says so, but a caller asking for a moment gets an answer
    /// either way rather than an exception).
    ///
    /// Per date — `TimeZoneInfo.GetUtcOffset(DateTime)`, no `TimeZoneInfo.Local` ambient: the offset
    /// comes from the given zone, not from whatever zone the machine is set to.
    /// </summary>
    public static DateTimeOffset? ToMoment(string localText, TimeZoneInfo zone)
    {
        if (!DateTime.TryParseExact(localText, new[] { "yyyy-MM-dd'T'HH:mm", "yyyy-MM-dd'T'HH:mm:ss" }, CultureInfo.InvariantCulture,
                DateTimeStyles.None, out var local))
        {
            return null;
        }

        // Unspecified kind keeps the parsed value a wall-clock reading, so the offset is looked up
        // in the given zone and not tied to the local or UTC clock.
        var wall = DateTime.SpecifyKind(local, DateTimeKind.Unspecified);
        // For a wall time skipped or repeated by a clock change, GetUtcOffset returns the zone's
        // standard offset, so the instant may differ from the organiser's intent by the size of
        // the change.
        return new DateTimeOffset(wall, zone.GetUtcOffset(wall));
    }

    /// <summary>
    /// Whether, at `now`, an event is under way — `[start, end)`.
    /// </summary>
    public static bool IsUnderWay(CommunityEvent item, DateTimeOffset now) => item.Start <= now && now < item.End;

    /// <summary>
    /// An event still running counts as next: only events already ended are dropped, then the
    /// earliest start wins; null when nothing remains.
    /// </summary>
    public static CommunityEvent? Next(IEnumerable<CommunityEvent> events, DateTimeOffset now) =>
        events.Where(item => item.End > now).OrderBy(item => item.Start).FirstOrDefault();

    /// <summary>
    /// Whether a zone id is «Quebec local time» — one of the three names for the same zone.
    /// America/New_York or Europe/London don't count.
    /// </summary>
    public static bool IsQuebecTime(string? zoneId) => QuebecZones.Contains(zoneId ?? string.Empty);

    /// <summary>
    /// The wall-clock writing in the zone observed at the event's instant.
    /// </summary>
    public static DateTime LocalStart(CommunityEvent item)
    {
        var zone = FindZone(item.TimeZone);
        // Without a resolvable zone the stored offset's own clock reading is returned, so the
        // result may not be the organiser's local time.
        return zone is null ? item.Start.DateTime : TimeZoneInfo.ConvertTime(item.Start, zone).DateTime;
    }
}
