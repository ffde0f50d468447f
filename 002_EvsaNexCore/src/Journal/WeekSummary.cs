using System.Collections.Concurrent;
using System.Text.Json;

namespace EvsaNex.Core.Journal;

/// <summary>One week's worth of money actions, counts and the bits worth showing.</summary>
public sealed record WeekSummary(
    DateTimeOffset Start,
    int Deliveries,
    double DistanceKm,
    double Tonnes,
    long Revenue,
    long GameFines,
    long Tolls,
    long Penalties,
    long OtherMoves,
    long CommunityFines,
    long Bonus,
    int OffenceCount,
    int PointsLost,
    IReadOnlyList<MoneyMove> Moves)
{
    /// <summary>Net cash from the game alone: earned minus charged. Negative means a bad week.
    /// <see cref="OtherMoves" /> already carries its own sign.</summary>
    public long GameNet => Revenue - GameFines - Tolls - Penalties + OtherMoves;

    /// <summary>
    /// A week counts as clean only when no points were lost; fines, penalties and OffenceCount play
    /// no part, so a week with offences but zero points still reads as clean.
    /// </summary>
    public bool IsClean => PointsLost == 0;
}
