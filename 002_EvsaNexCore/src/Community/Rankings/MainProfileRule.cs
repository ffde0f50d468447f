/*
 * Decides, from a history of main-profile changes, which profile was main at a given moment and
 * whether driving on it counts toward rankings. MainAt picks an entry by choice time and Current
 * by seen time. CountsFrom turns a change into the moment it starts counting, through ChangeRule.
 * Counts adds an optional opening grace on top of that. WithFirstSight prepares a history by
 * marking at most its earliest-seen entry as first sight, which CountsFrom then handles specially.
 */
using System.Linq;

namespace EvsaNex.Core.Community.Rankings;
public static class MainProfileRule
{

    public static MainProfileChange? MainAt(IEnumerable<MainProfileChange> history, DateTimeOffset at)
    {
        // Changes chosen after `at` are ignored. Among equal ChosenAt values the latest SeenAt
        // wins, because LastOrDefault takes the end of the sorted order. An empty or all-future
        // history gives null.
        var eligible = history.Where(change => change.ChosenAt <= at).OrderBy(change => change.ChosenAt).ThenBy(change => change.SeenAt);
        return eligible.LastOrDefault();
    }

    public static MainProfileChange? Current(IEnumerable<MainProfileChange> history)
    {
        // Sorting by SeenAt first means the most recently noticed change wins, even if it was
        // chosen earlier than another entry.
        return history.OrderBy(change => change.SeenAt).ThenBy(change => change.ChosenAt).LastOrDefault();
    }

    public static DateTimeOffset CountsFrom(MainProfileChange change, DateTimeOffset? launchAt, TimeSpan delay)
    {
        // A first-sight change seen after launch, or seen when there is no launch time, passes no
        // seen time to ChangeRule.
        var seenAt = change.FirstSight && (launchAt is not { } launch || change.SeenAt > launch) ? (DateTimeOffset?)null : change.SeenAt;
        return ChangeRule.CountsFrom(change.ChosenAt, seenAt, launchAt, delay);
    }

    public static List<MainProfileChange> WithFirstSight(IEnumerable<MainProfileChange> history, DateTimeOffset? accountStart)
    {
        // Every mark is cleared first, so only the earliest-seen entry can carry it. An empty list
        // or a missing account start leaves no entry marked.
        var trail = history.OrderBy(change => change.SeenAt).ThenBy(change => change.ChosenAt).Select(change => change with { FirstSight = false }).ToList();
        if (trail.Count > 0 && accountStart is { } start && trail[0].ChosenAt > start)
        {
            trail[0] = trail[0] with { FirstSight = true };
        }
        return trail;
    }

    public static bool Counts(IEnumerable<MainProfileChange> history, string? drivenProfile, DateTimeOffset at, DateTimeOffset? launchAt, TimeSpan delay, OpeningGrace? grace = null, GraceRun? run = null)
    {
        if (drivenProfile is null)
        {
            return false;
        }

        var main = MainAt(history, at);
        if (main is null || !string.Equals(main.ProfileKey, drivenProfile, StringComparison.Ordinal))
        {
            return false;
        }

        // A matching main counts once its counting time is at or before `at`. It also counts
        // inside a covered grace window, if it was seen by the run's receipt or within tolerance
        // of the run's end.
        return CountsFrom(main, launchAt, delay) <= at || (OpeningGraceExtensions.Covers(grace, at, run) && HeardByThen(main, run));
    }

    static bool HeardByThen(MainProfileChange main, GraceRun? run)
    {
        // This runs only after Covers returned true, because the && in Counts short-circuits.
        return main.SeenAt <= run!.ReceivedAt || (run.EndedAt is { } end && main.SeenAt <= end + OpeningGrace.RunTolerance);
    }

    public static string StateOf(MainProfileChange? current, DateTimeOffset? launchAt, TimeSpan delay, DateTimeOffset now)
    {
        // Example: a change whose counting time is an hour in the future gives "waiting". A null
        // change always gives "none".
        return current is null ? "none" : CountsFrom(current, launchAt, delay) <= now ? "counts" : "waiting";
    }
}
