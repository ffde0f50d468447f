using EvsaNex.Core.Community.Boards;

namespace EvsaNex.Core.Community.Rankings;

/// <summary>
/// What the leaderboard opens onto. <see cref="OwnFilter"/> is the player's own standing
/// as data; this is where that data is turned into a first read of the screen, and turned
/// back when it turns out to have been a fact about the player rather than about the week.
/// </summary>
public static class BoardOpening
{
    /// <summary>
    /// Catalog month ids as a set — the one shape <see cref="PeriodBoard.Categories"/> is
    /// asked in, derived from the same lists every key in the table comes from rather than
    /// typed out a second time.
    /// </summary>
    static readonly HashSet<string> MonthIds;

    /// <summary>
    /// The player's own category on first paint: their category when it is a category word,
    /// none otherwise, and the verified board only for a verified run.
    /// </summary>
    public static BoardFilter OwnFilter(RankingView ranking) => new(
        RankingCategory.IsCategoryWord(ranking.Category) ? ranking.Category : null,
        ranking.Verification == "verified" ? "yes" : "no");

    /// <summary>
    /// Whether the own category's own list was just shown and came back with nothing on
    /// it, while the whole week has rows.
    /// </summary>
    public static bool Widens(CommunityLeaderboard? own, CommunityLeaderboard? week)
        => own is not null && IsEmpty(own) && week is not null && !IsEmpty(week);

    /// <summary>Whether a week has no rows under it at all — nothing to be first on. A missing
    /// week counts as empty.</summary>
    public static bool IsEmpty(CommunityLeaderboard? board)
        => board is null
        || (board.BestHabits.Count == 0 && board.WorstHabits.Count == 0
        && board.TopEarners.Count == 0 && board.TopDistance.Count == 0
        && board.LongestHauls.Count == 0);

    /// <summary>
    /// Whether a month has nothing under any of its catalog keys. A missing month counts as
    /// empty.
    /// </summary>
    public static bool IsEmpty(PeriodBoard? board)
        => board is null || !board.Categories.Any(
            category => category.Entries.Count > 0 && MonthIds.Contains(category.Id));

    /// <summary>
    /// The falls past an empty own week as one decision: the whole week when it has rows,
    /// otherwise the own category's own month, and — when that is empty too — the public
    /// month where it has rows. Neither month nor public is the state where the own week
    /// was not empty, or nothing else has rows either.
    /// </summary>
    public static OpeningChoice Choose(
        bool? ownWeekEmpty,
        CommunityLeaderboard? allWeek,
        PeriodBoard? ownMonth,
        PeriodBoard? allMonth)
    {
        // Only a week known to be empty (true) falls anywhere. False or unknown keeps the own week
        // as it is. A missing whole week also stays put, since it cannot be judged.
        if (ownWeekEmpty != true || allWeek is null)
            return new OpeningChoice(false, false);
        // The whole week with rows wins over any month. Everyone is set and Month is not.
        if (!IsEmpty(allWeek))
            return new OpeningChoice(false, true);
        // Next is the own category's month. A null month counts as empty, so it is skipped.
        if (!IsEmpty(ownMonth))
            return new OpeningChoice(true, false);
        // If every fallback is empty, the opening stays on the own week. It does not land on an
        // empty public month.
        if (IsEmpty(allMonth))
            return new OpeningChoice(false, false);
        return new OpeningChoice(true, true);
    }

    /// <summary>
    /// The set is built once from the catalog's month lists. Selections with no board id are left
    /// out, so categories without one never count towards a month being non-empty.
    /// </summary>
    static BoardOpening()
    {
        HashSet<string> ids = [];
        foreach (var selection in RankingMarks.ListsOf(RankingPeriod.Month))
        {
            if (RankingMarks.BoardIdOf(selection) is { } id)
                ids.Add(id);
        }
        MonthIds = ids;
    }
}

/// <summary>
/// One fall's two axes — the period and the category it lands on — because the pair
/// travels together the whole way.
/// </summary>
/// <param name="Month">The month, rather than the week that came back empty.</param>
/// <param name="Everyone">The public category, rather than the player's own one.</param>
public sealed record OpeningChoice(bool Month, bool Everyone);
