using EvsaNex.Core.Community.Rankings;
using EvsaNex.Core.Game;

namespace EvsaNex.Core.Journal;

/// <summary>
///     Watches the game clock for a save switch: loading another save of the same profile sets
///     the game clock back, which the run's clock stretches show.
/// </summary>
public static class SaveSwitch
{
    /// <summary>
    ///     Notes one reading on the open run: it extends the last stretch while the session and the
    ///     profile stay the same and the game clock moves forward by no more than a time skip;
    ///     anything else starts a new stretch.
    /// </summary>
    public static void Note(DrivingRun run, DriveSample sample, string? profile, string? previousProfile,
        int timeSkipMinutes)
    {
        if (run.Clock is [.., { } last]
            && last.Session == sample.Session
            && ProfileTimeline.Same(profile, previousProfile)
            && sample.GameMinutes >= last.LastMinute
            && sample.GameMinutes - last.LastMinute <= (uint)Math.Max(0, timeSkipMinutes))
        {
            last.LastMinute = sample.GameMinutes;
            last.To = sample.Wall;
            return;
        }

        run.Clock.Add(new ClockStretch
        {
            Session = sample.Session,
            Profile = profile,
            From = sample.Wall,
            To = sample.Wall,
            FirstMinute = sample.GameMinutes,
            LastMinute = sample.GameMinutes,
        });
    }

    /// <summary>
    ///     The largest setback of the game clock in each run, by profile key: a stretch that starts
    ///     earlier than the same profile's previous stretch ended. A stretch noted without its
    ///     profile takes the one the game's log gives for its start; with none, it is left out.
    /// </summary>
    public static Dictionary<(DrivingRun Run, string Prefix), ClockBack> ClockBacks(JournalState state,
        IReadOnlyList<DrivingRun> runs)
    {
        var backs = new Dictionary<(DrivingRun Run, string Prefix), ClockBack>();
        foreach (DrivingRun run in runs)
        {
            var lastOf = new Dictionary<string, ClockStretch>(StringComparer.Ordinal);
            foreach (ClockStretch stretch in run.Clock)
            {
                if ((stretch.Profile ?? ProfileTimeline.ProfileAt(state, stretch.Session, stretch.From)) is not { } profile)
                {
                    continue;
                }

                string key = ProfileLocator.KeyOf(profile);
                if (lastOf.TryGetValue(key, out var before) && stretch.FirstMinute < before.LastMinute)
                {
                    var minutes = (int)(before.LastMinute - stretch.FirstMinute);
                    // The largest setback is kept; an equal one later does not replace the first.
                    if (!backs.TryGetValue((run, key), out var known) || minutes > known.Minutes)
                    {
                        backs[(run, key)] = new ClockBack(stretch.From, minutes);
                    }
                }

                lastOf[key] = stretch;
            }
        }

        return backs;
    }
}
