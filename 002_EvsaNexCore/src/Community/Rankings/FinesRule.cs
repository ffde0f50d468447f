namespace EvsaNex.Core.Community.Rankings;

/// <summary>
/// When a change of the fines setting counts on a delivery, and from when it
/// is shown.
/// </summary>
public static class FinesRule
{
    /// <summary>The states of <c>run_fines_enabled</c>.</summary>
    public const string On = "on";

    /// <summary>The state in which the job runs <b>without</b> fines.</summary>
    public const string Off = "off";

    /// <summary>How far the sighting of a change may fall after the first receipt and still count as the same moment.</summary>
    public static readonly TimeSpan FirstSightTolerance = TimeSpan.FromSeconds(2);

    /// <summary>
    /// The sighting of the change, or <c>null</c> when none was seen or it came
    /// with the first delivery: within the tolerance of it, after launch, with
    /// a declared date after the account's start.
    /// </summary>
    public static DateTimeOffset? SeenChange(
        DateTimeOffset? stateChangedAt, DateTimeOffset firstReceivedAt,
        DateTimeOffset? since, DateTimeOffset? accountStart, DateTimeOffset? launchAt)
    {
        // The sighting counts when it falls more than the tolerance after the first receipt, when
        // first receipt came at or before launch, or when the declared date is missing or not
        // after the account's start; otherwise it came with the first delivery and is dropped.
        if (stateChangedAt is { } watched
            && (watched - firstReceivedAt > FirstSightTolerance
                || launchAt is { } launch && firstReceivedAt <= launch
                || since is not { } from
                || accountStart is not { } start
                || from <= start))
        {
            return watched;
        }

        return null;
    }

    /// <summary>
    /// Whether a delivery counts for the change of its run.
    ///
    /// Inside the grace, a delivery counts when the declaration agrees with the
    /// run. Otherwise it counts once the change is shown at or before its
    /// delivery.
    /// </summary>
    public static bool DeliveryCounts(
        string fines, DateTimeOffset? finesSince, DateTimeOffset? stateChangedAt, DateTimeOffset deliveredAt,
        bool runEnded, string runFines, DateTimeOffset? launchAt, TimeSpan delay,
        OpeningGrace? grace = null, GraceRun? run = null)
    {
        // Only an ended run with fines on can count; this check comes before the grace, so the
        // grace never rescues a run without fines.
        if (!runEnded || runFines != On)
        {
            // A job not ended, or run without fines, does not count.
            return false;
        }

        // In the grace, only a declaration that agrees with this very run counts.
        if (grace.Covers(deliveredAt, run) && AgreesWithRun(fines, finesSince, run))
        {
            return true;
        }

        // A sighting after the delivery is replaced by the declared date, so a late sighting does
        // not push the counting moment past a delivery it should cover; a null sighting compares
        // false and also takes the declared date.
        var watched = stateChangedAt <= deliveredAt ? stateChangedAt : finesSince;
        return ShownFrom(fines, finesSince, watched, launchAt, delay) is { } since
            && since <= deliveredAt;
    }

    /// <summary>
    /// From what moment the change is shown and counted. <c>null</c> when the
    /// fines are not on, or no date was declared.
    /// </summary>
    public static DateTimeOffset? ShownFrom(
        string state, DateTimeOffset? since, DateTimeOffset? stateChangedAt, DateTimeOffset? launchAt, TimeSpan delay)
    {
        if (state != On || since is not { } from)
        {
            return null;
        }

        return ChangeRule.CountsFrom(from, stateChangedAt, launchAt, delay);
    }

    /// <summary>
    /// Whether the declaration agrees with the run: the fines are not off, and
    /// the declared date falls no later than the run's start plus the tolerance.
    /// </summary>
    private static bool AgreesWithRun(string fines, DateTimeOffset? finesSince, GraceRun run)
    {
        // Missing dates agree: without a declared date or a run start there is nothing to
        // contradict the run.
        if (fines == Off)
        {
            return false;
        }

        // With a run started at 12:00, a date declared at 12:04 agrees, one at 12:06 does not.
        return finesSince is not { } since
            || run.StartedAt is not { } started
            || since <= started + OpeningGrace.RunTolerance;
    }

    /// <summary>
    /// Whether the convoy shows the change at its shown moment.
    /// </summary>
    public static bool IsShown(DateTimeOffset? shownFrom, DateTimeOffset now) => shownFrom is { } from && from <= now;

    /// <summary>
    /// Whether the convoy shows the change at its shown moment, or already at
    /// once in the grace.
    /// </summary>
    public static bool IsShown(DateTimeOffset? shownFrom, DateTimeOffset now, OpeningGrace? grace) =>
        shownFrom is { } from && (from <= now || grace.Covers(now));
}
