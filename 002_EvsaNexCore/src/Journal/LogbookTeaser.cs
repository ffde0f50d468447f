using EvsaNex.Core.Community;
using EvsaNex.Core.Localization;

namespace EvsaNex.Core.Journal;

/// <summary>One muted teaser-line result; the caller decides where it is rendered and how the new marker persists.</summary>
/// <param name="Text">Localized teaser text for an authoritative board state or a pending-request count.</param>
/// <param name="IsNew">True for a request count or for a board week not yet visited.</param>
public sealed record LogbookTeaser(
    string Text,
    bool IsNew)
{
    /// <summary>
    /// Chooses the single muted teaser for the Logbook. Requests take priority; otherwise the board week
    /// and the best place on a proud board decide the text.
    /// </summary>
    /// <param name="board">Latest authoritative board, or null when none is available.</param>
    /// <param name="myPublicId">Anonymous device id, or null before it exists.</param>
    /// <param name="seenWeek">Week id whose teaser has already been visited; empty or null means unknown.</param>
    /// <param name="pendingRequests">Pending-request badge count.</param>
    /// <returns>A teaser, or null when there is no request and no board signal.</returns>
    public static LogbookTeaser? Pick(
        CommunityLeaderboard? board,
        string? myPublicId,
        string? seenWeek,
        int pendingRequests)
    {
        // Pending requests always win and are always marked new, whatever the board says.
        if (pendingRequests > 0) return new LogbookTeaser(Messages.TeaserRequests(pendingRequests), true);
        if (board is null || !HasEntries(board)) return null;

        var best = BestPlace(board, myPublicId);
        // An unseen week shows either the driver's best proud place or a generic line; a seen week
        // shows a rank line only when the driver is placed, else nothing.
        var text = board.Week != seenWeek
            ? best is { } place ? Messages.TeaserNewRank(place.Place) : "Nouveau : le classement de la semaine"
            : best is { } known ? Messages.TeaserRank(known.Place, known.Board) : null;
        return text is null ? null : new LogbookTeaser(text, board.Week != seenWeek);
    }

    /// <summary>
    /// Array order is the tie-break: on equal places the earlier board keeps the result because the
    /// comparison is strict.
    /// </summary>
    private static readonly (string Name, Func<CommunityLeaderboard, IReadOnlyList<BoardEntry>> Entries)[] ProudBoards =
    [
        ("best_habits", board => board.BestHabits),
        ("top_earners", board => board.TopEarners),
        ("top_distance", board => board.TopDistance),
        ("longest_hauls", board => board.LongestHauls)
    ];

    /// <summary>
    /// Worst-habit entries alone are enough to show a teaser, even though they never give the
    /// driver a place.
    /// </summary>
    private static bool HasEntries(CommunityLeaderboard board) =>
        ProudBoards.Any(proud => proud.Entries(board).Count > 0) || board.WorstHabits.Count > 0;

    private static (int Place, string Board)? BestPlace(CommunityLeaderboard board, string? myPublicId)
    {
        if (myPublicId is null) return null;
        (int Place, string Board)? best = null;
        foreach (var proud in ProudBoards)
        {
            // Places are one-based, so the first entry is place 1; a board with no match is
            // skipped.
            var index = (proud.Entries(board) ?? []).ToList().FindIndex(entry => entry.PublicId == myPublicId);
            if (index >= 0 && (best is null || index + 1 < best.Value.Place)) best = (index + 1, proud.Name);
        }

        return best;
    }
}
