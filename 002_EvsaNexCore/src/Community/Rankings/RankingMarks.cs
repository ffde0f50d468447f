using System;
using System.Collections.Generic;
using System.Linq;

namespace EvsaNex.Core.Community.Rankings;

/// <summary>
/// Maps the marks a ranking line carries to the states and tint classes the screen shows, and
/// the lists each period shows.
/// </summary>
public static class RankingMarks
{
    /// <summary>The book of a line.</summary>
    public static BookState Book(string? logbook) => logbook switch
    {
        "green" => BookState.Green,
        "orange" => BookState.Orange,
        "red" => BookState.Red,
        _ => BookState.None,
    };

    /// <summary>The permit of a line, where a suspension is the other red mark.</summary>
    public static PermitState Permit(string? permit) => permit switch
    {
        "ok" => PermitState.Valid,
        "suspended" => PermitState.Suspended,
        _ => PermitState.None,
    };

    /// <summary>The member's own line inside any of the boards handed in, first match wins.</summary>
    public static BoardEntry? LineOf(string publicId, params CommunityLeaderboard?[] boards)
    {
        // Null boards and null lists are skipped. The boards are searched in the order given, and
        // the lists in the order shown here, so an id found on several lists returns the first
        // entry.
        return boards.Where(static board => board is not null)
            .SelectMany(static board => new[]
            {
                board!.TopDistance, board.TopEarners, board.BestHabits, board.WorstHabits, board.LongestHauls,
            })
            .SelectMany(static list => list ?? Array.Empty<BoardEntry>())
            .FirstOrDefault(entry => entry.PublicId == publicId);
    }

    /// <summary>The tint class a logbook badge carries on the screen.</summary>
    public static string BookKey(BookState state) => state switch
    {
        BookState.Green => "book-green",
        BookState.Orange => "book-orange",
        BookState.Red => "book-red",
        _ => "book-none",
    };

    /// <summary>The tint class the permit badge carries on the screen.</summary>
    public static string PermitKey(PermitState state) => state switch
    {
        PermitState.Valid => "permit-valid",
        PermitState.Suspended => "permit-suspended",
        _ => "permit-none",
    };

    /// <summary>
    /// Lists a period shows. Only the week shows the companies list.
    /// </summary>
    public static IReadOnlyList<RankingList> ListsOf(RankingPeriod period) => period switch
    {
        RankingPeriod.Week =>
        [
            RankingList.Distance, RankingList.Revenue, RankingList.Habits, RankingList.Hauls,
            RankingList.Worst, RankingList.Companies,
        ],
        RankingPeriod.Month =>
        [
            RankingList.Distance, RankingList.Deliveries, RankingList.OnTime, RankingList.Clean, RankingList.PermitKept,
        ],
        _ => [],
    };

    /// <summary>
    /// The per-kind board a list reads. None for the composed lists.
    /// </summary>
    public static string? BoardIdOf(RankingList list) => list switch
    {
        RankingList.Distance => "distance",
        RankingList.Deliveries => "deliveries",
        RankingList.OnTime => "on_time",
        RankingList.Clean => "clean",
        RankingList.PermitKept => "permit_kept",
        _ => null,
    };
}
