namespace EvsaNex.Core.Community;

/// <summary>
/// What a member may do with their company seat: leave it for another company, hand it over, or
/// take over a company whose manager has been away too long.
/// </summary>
public static class CompanyMoves
{
    /// <summary>In a company without being the one who runs it.</summary>
    public static bool IsDriver(MeView? me) =>
        me?.Company is { } company && company.CreatorPublicId != me.PublicId;

    /// <summary>
    /// A member with no company, or a driver who leaves theirs in the same move; the manager holds
    /// their own company and must hand it over or step down first.
    /// </summary>
    public static bool MayJoinAnother(MeView? me) =>
        me is not null && (me.Company is null || IsDriver(me));

    /// <summary>
    /// The members the manager can hand the company to, earliest arrival first; empty for anyone
    /// but the manager.
    /// </summary>
    public static IReadOnlyList<CompanyMemberView> Successors(MeView? me) =>
        me?.Company is { } company && company.CreatorPublicId == me.PublicId
            ? company.Members
                .Where(member => member.PublicId != me.PublicId)
                .OrderBy(member => member.JoinedAt)
                .ToList()
            : [];

    /// <summary>A driver of a company whose manager the server reports as inactive.</summary>
    public static bool CanClaim(MeView? me) =>
        IsDriver(me) && me!.Company!.ManagerInactive;
}
