namespace EvsaNex.Core.IO;

/// <summary>
/// How many times an operation that failed for a passing reason (the network, a file held a
/// moment) is tried, and how long is waited between two attempts.
/// </summary>
public sealed record Retry(int Attempts, TimeSpan Delay)
{
    /// <summary>Three attempts, three seconds apart.</summary>
    public static Retry Transient { get; } = new(Attempts: 3, Delay: TimeSpan.FromSeconds(3));
}
