namespace EvsaNex.Core.Community;

/// <summary>
/// Local clock, jitter and backoff (spec §4.4).
/// </summary>
/// <param name="Interval">The first cycle (90 s by default).</param>
/// <param name="MaxBackoff">The quietest the loop ever gets.</param>
/// <param name="Jitter">
/// ±fraction applied to every cycle, failures included, so that no two
/// phones land on the same second (spec §5.3).
/// </param>
/// <param name="MinimumManualGap">Whoever is watching may ask for a fresh ask this often, at most.</param>
public sealed record CommunityPollingPolicy(
    TimeSpan Interval,
    TimeSpan MaxBackoff,
    double Jitter,
    TimeSpan MinimumManualGap)
{
    public static readonly CommunityPollingPolicy Default = new(
        Interval: TimeSpan.FromSeconds(90),
        MaxBackoff: TimeSpan.FromMinutes(5),
        Jitter: 0.10,
        MinimumManualGap: TimeSpan.FromSeconds(15));

    /// <summary>The next wait after this many consecutive failures.</summary>
    /// <param name="random">A value in [0, 1).</param>
    public TimeSpan NextDelay(int consecutiveFailures, double random)
    {
        // The exponent is held at 10 at most, and the cap never drops below Interval even when
        // MaxBackoff is set lower.
        var backed = Math.Min(
            Interval.TotalSeconds * Math.Pow(2, Math.Clamp(consecutiveFailures, 0, 10)),
            Math.Max(Interval.TotalSeconds, MaxBackoff.TotalSeconds));
        // Example: with no failures, Jitter 0.10 and a random of 0, the wait is 90 × 0.9 = 81 s;
        // with one failure it falls in 162–198 s.
        var jittered = backed * (1 + Jitter * (2 * random - 1));
        // The floor is the shortest jittered first cycle, 81 s by default.
        return TimeSpan.FromSeconds(Math.Max(Interval.TotalSeconds * (1 - Jitter), jittered));
    }
}
