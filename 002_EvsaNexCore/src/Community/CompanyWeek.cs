namespace EvsaNex.Core.Community;

/// <summary>
/// One member's line of the company week: what the leaderboard (or the member's own card)
/// already shows of the week, and the permit when it is known.
/// </summary>
/// <param name="Member">The member the line is for.</param>
/// <param name="IsYou">The line is the viewer's own.</param>
/// <param name="HasCounts">The week's figures are known: the member is on the board or has a
/// public card for this week.</param>
/// <param name="Permit">The member's permit; null when unknown or not shown.</param>
public sealed record CompanyWeekLine(
    CompanyMemberView Member,
    bool IsYou,
    bool HasCounts,
    int Deliveries,
    double DistanceKm,
    long Revenue,
    MemberPermit? Permit)
{
    public string Name => Member.DisplayName;
}

/// <summary>
/// The company's week, one line per member, from what is public already: the leaderboard's
/// rows first, then each member's card for the week. Nothing is computed that the board does
/// not show.
/// </summary>
public static class CompanyWeek
{
    /// <summary>
    /// The lines, best revenue first; members without figures come last, in the members' order.
    /// The viewer's permit is their own (<paramref name="ownPermit"/>); the others' come from
    /// their cards, on the scale the card gives or, without one, <paramref name="permitMax"/>.
    /// </summary>
    public static IReadOnlyList<CompanyWeekLine> Of(
        IReadOnlyList<CompanyMemberView> members, string? you, CommunityLeaderboard? board,
        IReadOnlyDictionary<string, DriverTotals> weeks, IReadOnlyDictionary<string, DriverPermit> permits,
        int permitMax, MemberPermit? ownPermit)
    {
        var lines = members.Select(member =>
        {
            bool isYou = member.PublicId == you;
            MemberPermit? permit = isYou
                ? ownPermit
                : permits.TryGetValue(member.PublicId, out var card) ? PermitOf(card, permitMax) : null;
            // The board's row wins: it is what every member sees. A card fills in only for a
            // member the board does not list.
            if (OnBoard(board, member.PublicId) is { } entry)
            {
                return new CompanyWeekLine(member, isYou, true, entry.Deliveries, entry.DistanceKm, entry.Revenue, permit);
            }
            return weeks.TryGetValue(member.PublicId, out var week)
                ? new CompanyWeekLine(member, isYou, true, week.Deliveries, week.DistanceKm, week.Revenue, permit)
                : new CompanyWeekLine(member, isYou, false, 0, 0, 0, permit);
        }).ToList();
        // OrderBy is stable, so equal revenues keep the members' order.
        return [.. lines.OrderByDescending(line => line.HasCounts).ThenByDescending(line => line.Revenue)];
    }

    /// <summary>The members whose week the board does not show: their card carries it.</summary>
    public static IReadOnlyList<string> CardsToFetch(IReadOnlyList<CompanyMemberView> members, CommunityLeaderboard? board) =>
        [.. members.Where(member => OnBoard(board, member.PublicId) is null).Select(member => member.PublicId)];

    /// <summary>Every member but the viewer, whose permit is known on this PC.</summary>
    public static IReadOnlyList<string> PermitCardsToFetch(IReadOnlyList<CompanyMemberView> members, string? you) =>
        [.. members.Where(member => member.PublicId != you).Select(member => member.PublicId)];

    /// <summary>The member's row on any of the board's driver lists, or null.</summary>
    private static BoardEntry? OnBoard(CommunityLeaderboard? board, string publicId) =>
        board is null
            ? null
            : board.TopEarners.Concat(board.TopDistance).Concat(board.BestHabits)
                .Concat(board.WorstHabits).Concat(board.LongestHauls)
                .FirstOrDefault(entry => entry.PublicId == publicId);

    /// <summary>A card's permit, unless the member hides it or is inactive.</summary>
    private static MemberPermit? PermitOf(DriverPermit permit, int permitMax) =>
        permit.Shown == false || permit.Inactive == true
            ? null
            : new MemberPermit(permit.Points, permit.MaxPoints > 0 ? permit.MaxPoints : permitMax, permit.Suspended);
}
