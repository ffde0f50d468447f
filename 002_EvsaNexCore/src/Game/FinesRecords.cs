namespace EvsaNex.Core.Game;

/// <summary>
/// One fines reading, with when it was read.
/// </summary>
public sealed class FinesReading
{
    /// <summary>
    /// The profile the reading was taken under.
    /// </summary>
    public string Profile { get; set; } = string.Empty;

    /// <summary>
    /// When the reading was taken.
    /// </summary>
    public DateTimeOffset At { get; set; }

    /// <summary>
    /// The state the reading found.
    /// </summary>
    public FinesState State { get; set; }
}

/// <summary>
/// The last state a profile's fines were seen in, and when it began.
/// </summary>
public sealed class FinesRecord
{
    /// <summary>
    /// The state the profile's fines are in now.
    /// </summary>
    public FinesState State { get; set; }

    /// <summary>
    /// When the profile's fines entered the current state, when known.
    /// </summary>
    public DateTimeOffset? Since { get; set; }

    /// <summary>
    /// The state the profile's fines were in before the current one, when known.
    /// </summary>
    public FinesState? Before { get; set; }

    /// <summary>
    /// When the state changed from the one before it.
    /// </summary>
    public DateTimeOffset? BeforeSince { get; set; }
}
