namespace EvsaNex.Core.Journal;

/// <summary>
///     One unbroken stretch of the game clock in a driving run: one session, one profile, the
///     game minutes only moving forward and never by more than a time skip.
/// </summary>
public sealed class ClockStretch
{
    /// <summary>The telemetry session the stretch was read in.</summary>
    public ulong Session { get; set; }

    /// <summary>The profile key that held the seat, when it was known at the time.</summary>
    public string? Profile { get; set; }

    /// <summary>The wall clock of the stretch's first and last readings.</summary>
    public DateTimeOffset From { get; set; }

    public DateTimeOffset To { get; set; }

    /// <summary>The game clock of the stretch's first and last readings, in game minutes.</summary>
    public uint FirstMinute { get; set; }

    public uint LastMinute { get; set; }
}
