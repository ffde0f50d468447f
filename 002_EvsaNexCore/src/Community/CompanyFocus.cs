/*
 * Merges a stored company with its live summary (matched by id), both leaderboards and the
 * driver's own state into one view. Live name and tag replace the stored ones when a summary is
 * found. Joining is offered only when every blocking condition is false.
 */
using System.Text.Json.Serialization;

namespace EvsaNex.Core.Community;

/// <summary>
/// One company as seen by a driver: its live size, its leaderboard ranks and whether the driver may ask to join it.
/// </summary>
public sealed record CompanyFocus(
    long Id, string Name, string Tag, string DriverName,
    int? Members, int? MaxMembers, int? HabitsRank, int? EarnersRank,
    bool IsMine, bool CanAskToJoin, bool HasAsked, bool IsInactive = false)
{
    public static CompanyFocus For(DriverCompany company, string driverName,
        IReadOnlyList<CompanySummary> companies, CommunityLeaderboard? board, MeView? me)
    {
        var live = companies.FirstOrDefault(c => c.Id == company.Id);
        bool mine = me?.Company?.Id == company.Id, asked = me?.JoinRequests is { } q && q.Any(r => r.CompanyId == company.Id);
        // With no live summary the company counts as neither full nor inactive, so those two
        // checks cannot block joining.
        bool full = live is not null && live.Members >= live.MaxMembers, inactive = live?.IsInactive == true;
        return new(
            company.Id, live?.Name ?? company.Name, live?.Tag ?? company.Tag, driverName,
            live?.Members, live?.MaxMembers,
            Rank(board?.CompanyBestHabits, company.Id), Rank(board?.CompanyTopEarners, company.Id),
            mine, CanAskToJoin: !mine && CompanyMoves.MayJoinAnother(me) && !asked && !full && !inactive,
            HasAsked: asked, IsInactive: inactive);
    }
    internal static int? Rank(IReadOnlyList<CompanyBoardEntry>? entries, long id)
    {
        // Rank is the 1-based list position, so the first entry gives 1, and a missing list or
        // absent id gives null.
        int at = (entries ?? []).ToList().FindIndex(entry => entry.CompanyId == id);
        return at < 0 ? null : at + 1;
    }
}
