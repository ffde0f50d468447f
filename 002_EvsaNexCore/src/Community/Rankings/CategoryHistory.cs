namespace EvsaNex.Core.Community.Rankings;

/// <summary>
/// One transition found in a category history.
/// </summary>
/// <param name="From">When this level was established.</param>
public sealed record CategorySegment(DateTimeOffset From, RankingCategory Category, string Reason);

/// <summary>The category of a player and how it has moved.</summary>
/// <param name="Current">The category in force, or null when nothing establishes one.</param>
/// <param name="Since">When <paramref name="Current"/> was first established.</param>
/// <param name="Reason">What established it.</param>
/// <param name="Pending">A level observed but not yet confirmed, or null.</param>
/// <param name="PendingSince">When the pending level was first seen.</param>
/// <param name="PromotesAt">
/// When <paramref name="Pending"/> takes effect, or null when no pending level
/// is held.
/// </param>
/// <param name="Segments">The time-ordered transitions, oldest first.</param>
public sealed record CategoryState(
    RankingCategory? Current,
    DateTimeOffset? Since,
    string? Reason,
    RankingCategory? Pending,
    DateTimeOffset? PendingSince,
    DateTimeOffset? PromotesAt,
    IReadOnlyList<CategorySegment> Segments)
{
    /// <summary>Nothing read has established a level.</summary>
    public static CategoryState None { get; } = new(null, null, null, null, null, null, Array.Empty<CategorySegment>());

    /// <summary>
    /// The level at <paramref name="moment"/>. Null when the history
    /// establishes none by then, including a moment before the first reading.
    /// </summary>
    public RankingCategory? At(DateTimeOffset moment)
    {
        // Stays null when no segment has started by the moment, including a moment before the
        // first segment.
        RankingCategory? established = null;
        // Every segment is scanned and the last qualifying one wins. This relies on Segments being
        // oldest first; out of order, an older level could override a newer one.
        foreach (var segment in Segments)
        {
            // A promotion that starts exactly at the moment is not yet in force.
            if (segment.From < moment || (segment.From == moment && segment.Reason != "promotion"))
                established = segment.Category;
        }
        // For a promotion dated exactly at the moment, this is the level before it, or null if the
        // promotion is the first segment.
        return established;
    }
}
