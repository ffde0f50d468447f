namespace EvsaNex.Core.Seasons;

/// <summary>One decorated season window, inclusive of both ends.</summary>
public sealed record SeasonWindow(Season Season, DateOnly First, DateOnly Last)
{
    /// <summary>
    /// Both ends are inclusive: a window ending 2027-02-28 still applies on that whole day.
    /// </summary>
    public bool Contains(DateOnly day) => day >= First && day <= Last;
}

/// <summary>
/// The seasonal-theme calendar: which decorated season, if any, falls on a
/// given day. Outside every window the normal theme shows.
/// </summary>
public static class SeasonalThemes
{
    public static readonly SeasonWindow Halloween2026 = new(Season.Halloween,
        new DateOnly(2026, 10, 15), new DateOnly(2026, 11, 13));

    public static readonly SeasonWindow Winter2026 = new(Season.Winter,
        new DateOnly(2026, 11, 12), new DateOnly(2027, 2, 28));

    /// <summary>
    /// Only windows listed here are consulted by the date-only overloads.
    /// </summary>
    public static IReadOnlyList<SeasonWindow> Windows { get; } = [Halloween2026, Winter2026];

    /// <summary>
    /// The season displayed on this day. <paramref name="enabled"/> false forces the normal
    /// theme regardless of the date.
    /// </summary>
    public static Season ActiveOn(DateOnly today, bool enabled) => ActiveOn(today, enabled, Windows);

    public static Season ActiveOn(DateOnly today, bool enabled, IReadOnlyList<SeasonWindow> windows)
    {
        if (!enabled) return Season.None;
        // The first matching window wins, so where windows overlap, list order decides the season.
        foreach (SeasonWindow window in windows)
            if (window.Contains(today)) return window.Season;
        return Season.None;
    }

    /// <summary>Time left until midnight -- when the calendar next changes.</summary>
    public static TimeSpan UntilNextMidnight(DateTime now) => now.Date.AddDays(1) - now;

    /// <summary>True on any day inside a decorated window.</summary>
    public static bool IsSeasonOn(DateOnly today) => ActiveOn(today, enabled: true) != Season.None;

    /// <summary>Like <see cref="IsSeasonOn(DateOnly)"/>, but for one specific decorated season.</summary>
    public static bool IsSeasonOn(DateOnly today, Season season) => ActiveOn(today, enabled: true) == season;
}
