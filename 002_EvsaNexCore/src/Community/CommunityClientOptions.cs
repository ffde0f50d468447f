namespace EvsaNex.Core.Community;

/// <summary>
/// Timeouts, retries, caps, and the declared client identity (spec §5.1).
/// </summary>
public sealed class CommunityClientOptions
{
    /// <summary>
    /// Applies to each request on its own.
    /// </summary>
    public TimeSpan RequestTimeout { get; init; } = TimeSpan.FromSeconds(10);
    /// <summary>
    /// Assumed here to count every attempt, so the default 3 means up to two retries after the
    /// first try.
    /// </summary>
    public int MaxAttempts { get; init; } = 3;

    public TimeSpan RetryBaseDelay { get; init; } = TimeSpan.FromSeconds(1);

    /// <summary>
    /// The ceiling for any single wait between attempts, however far RetryBaseDelay grows.
    /// </summary>
    public TimeSpan MaxRetryDelay { get; init; } = TimeSpan.FromSeconds(30);

    /// <summary>Renew the convoy token this long before it expires.</summary>
    public TimeSpan RefreshMargin { get; init; } = TimeSpan.FromMinutes(2);

    /// <summary>The declared client identity (spec §1.4).</summary>
    public string Client { get; init; } = "EvsaNex";

    /// <summary>The community API's own cap (spec §4.4).</summary>
    public int MaxDeliveriesPerReport { get; init; } = 10;

    /// <summary>The community API's own cap (spec §4.4).</summary>
    public int MaxOffencesPerReport { get; init; } = 50;

    /// <summary>
    /// Refuse a response larger than this, before buffering it (§5.1): a
    /// peer we did not pin must not be able to make us hold an unbounded
    /// body.
    /// </summary>
    public int MaxResponseBytes { get; init; } = 1 << 20;
}
