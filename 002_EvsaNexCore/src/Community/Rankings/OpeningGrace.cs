namespace EvsaNex.Core.Community.Rankings;

/// <summary>
/// The grace the index gives a convoy after a change of rule: the deliveries
/// completed during it may be recounted under the new rule.
/// </summary>
/// <param name="From">The moment the grace starts.</param>
/// <param name="Until">The moment the grace ends, excluded.</param>
public sealed record OpeningGrace(DateTimeOffset From, DateTimeOffset Until)
{
    /// <summary>For how long after the end of the grace a delivery may still be received and covered: a day.</summary>
    public static readonly TimeSpan LateReport = TimeSpan.FromDays(1);

    /// <summary>How far a declared date may fall after the start of the run and still agree with it.</summary>
    public static readonly TimeSpan RunTolerance = TimeSpan.FromMinutes(5);

    /// <summary>Whether the moment is inside the grace.</summary>
    public bool Contains(DateTimeOffset moment) => moment >= From && moment < Until;
}

/// <summary>
/// What a convoy says of its latest run, the moment a delivery arrived — the
/// only thing that tells, inside a grace, whether a declaration belongs to
/// that run.
/// </summary>
/// <param name="StartedAt">The moment the run started; <c>null</c> when unknown.</param>
/// <param name="EndedAt">The moment the run ended; <c>null</c> when it has not ended.</param>
/// <param name="ReceivedAt">The moment the delivery was received.</param>
public sealed record GraceRun(DateTimeOffset? StartedAt, DateTimeOffset? EndedAt, DateTimeOffset ReceivedAt);

/// <summary>
/// Both overloads treat a null grace as not covering, so callers pass an absent grace without
/// checking it.
/// </summary>
public static class OpeningGraceExtensions
{
    /// <summary>Whether a grace is given and holds the moment.</summary>
    public static bool Covers(this OpeningGrace? grace, DateTimeOffset moment) => grace?.Contains(moment) == true;

    /// <summary>Whether a grace is given and holds the moment, and the run's delivery was received no later than a day after the grace ended (<see cref="OpeningGrace.LateReport"/>).</summary>
    public static bool Covers(this OpeningGrace? grace, DateTimeOffset moment, GraceRun? run)
    {
        // The moment must lie inside the grace and the delivery must be received before one day
        // after its end; no run means no cover.
        return grace?.Contains(moment) == true && run is { } play && play.ReceivedAt < grace.Until + OpeningGrace.LateReport;
    }
}

/// <summary>
/// When a change counts.
/// </summary>
public static class ChangeRule
{
    /// <summary>The moment from which a change counts: the later of the declared date and the sighting, delayed by <paramref name="delay"/>. When both the sighting and the declared date lie at or before the launch, the change counts from the start of time.</summary>
    public static DateTimeOffset CountsFrom(DateTimeOffset since, DateTimeOffset? seenAt, DateTimeOffset? launchAt, TimeSpan delay)
    {
        // A change seen and declared no later than launch counts from the start of time, so
        // deliveries before launch are not excluded.
        if (launchAt is { } launch && seenAt is { } seen && seen <= launch && since <= launch)
        {
            return DateTimeOffset.MinValue;
        }

        // The later of sighting and declared date, then the delay: declared 10:00, seen 10:30,
        // delay 15 minutes gives 10:45.
        var from = seenAt is { } watched && watched > since ? watched : since;
        return from + delay;
    }
}
