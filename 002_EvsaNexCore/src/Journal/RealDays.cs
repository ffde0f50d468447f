using EvsaNex.Core.Community;
using EvsaNex.Core.Telemetry;

namespace EvsaNex.Core.Journal;

/// <summary>
/// What one server-clock day drove: kilometres and real seconds of play.
/// The days and the split come from <see cref="RewardRules.Split"/>.
/// </summary>
public sealed class RealDay
{
    public string Day { get; set; } = string.Empty;

    public double DrivenKm { get; set; }

    /// <summary>Real seconds of play on that day.</summary>
    public double PlaySeconds { get; set; }
}

public sealed class RealDaysState
{
    public ulong LastSession { get; set; }

    public DateTimeOffset? LastWall { get; set; }

    public uint LastGameMinutes { get; set; }

    public double LastOdometerKm { get; set; }

    public List<RealDay> Days { get; set; } = [];
}

public static class RealDays
{
    /// <summary>The number of days kept; older ones are dropped.</summary>
    public const int DaysKept = 120;

    /// <summary>
    /// The longest silence between two ticks of one session still counted as play.
    /// Kept equal to <see cref="Logbook.MaxWheelGap"/>.
    /// </summary>
    public static readonly TimeSpan MaxPlayGap = Logbook.MaxWheelGap;

    public static void Take(RealDaysState state, TelemetryEvent tick)
    {
        // Only ticks from the same session extend a span. A new session starts fresh, and the gap
        // before it is not counted.
        bool continued = state.LastWall is not null && state.LastSession == tick.Session;

        if (continued && tick.Wall > state.LastWall!.Value)
        {
            DateTimeOffset from = state.LastWall!.Value;
            // The cast to double makes a lower reading negative instead of wrapping the uint.
            // Thirty game minutes allow at most 1 + 0.5 × 250 = 126 km.
            double gameMinutes = (double)tick.GameMinutes - state.LastGameMinutes;
            double kilometres = tick.OdometerKm - state.LastOdometerKm;

            // Never negative, never faster than 250 km per game hour (plus one km).
            bool believable = gameMinutes >= 0 && kilometres > 0 && kilometres <= 1 + gameMinutes / 60 * 250;

            // Spans longer than MaxPlayGap add no play seconds at all.
            if (tick.Wall - from <= MaxPlayGap)
            {
                // Split the span's kilometres over its days in proportion to each
                // day's real seconds.
                IReadOnlyList<(DateOnly Day, int Seconds)> parts = RewardRules.Split(from, tick.Wall);
                int total = parts.Sum(part => part.Seconds);

                foreach ((DateOnly day, int seconds) in parts)
                {
                    RealDay page = DayOf(state, day);
                    page.PlaySeconds += seconds;
                    // For example, 10 km over a span split into 45 s and 15 s gives 7.5 km and 2.5
                    // km. The total > 0 check avoids dividing by zero.
                    page.DrivenKm += believable && total > 0 ? kilometres * seconds / total : 0;
                }
            }
            else if (believable)
            {
                // After a long pause the believable distance goes to the day of this
                // tick; the pause itself is not counted as play.
                DayOf(state, RewardRules.DayOf(tick.Wall)).DrivenKm += kilometres;
            }
        }

        // The watermark moves on a first tick, a new session, or a clock that did not
        // go backwards; a backwards clock within the same session leaves it where it is.
        if (state.LastWall is null || tick.Wall >= state.LastWall.Value || !continued)
        {
            // The session, wall time, game minutes and odometer move together, so the next span is
            // measured from one consistent tick.
            state.LastSession = tick.Session;
            state.LastWall = tick.Wall;
            state.LastGameMinutes = tick.GameMinutes;
            state.LastOdometerKm = tick.OdometerKm;
        }
    }

    /// <summary>What one day drove; a day with no time at the wheel is an empty page, not a missing one.</summary>
    public static RealDay For(RealDaysState? state, DateOnly day)
    {
        // An unknown day gets a fresh page, but that page is not added to the state.
        return state?.Days.FirstOrDefault(page => page.Day == RewardRules.Format(day))
            ?? new RealDay { Day = RewardRules.Format(day), };
    }

    private static RealDay DayOf(RealDaysState state, DateOnly day)
    {
        string key = RewardRules.Format(day);
        RealDay? existing = state.Days.FirstOrDefault(item => item.Day == key);
        if (existing is not null)
        {
            return existing;
        }

        existing = new RealDay { Day = key, };
        state.Days.Add(existing);
        // Pages are kept sorted by key so that trimming from the front removes the earliest ones.
        state.Days.Sort((left, right) => string.CompareOrdinal(left.Day, right.Day));

        if (state.Days.Count > DaysKept)
        {
            // If a new day sorts before all kept days, its page is trimmed at once. The caller
            // then writes to a page the state no longer holds.
            state.Days.RemoveRange(0, state.Days.Count - DaysKept);
        }

        return existing;
    }
}
