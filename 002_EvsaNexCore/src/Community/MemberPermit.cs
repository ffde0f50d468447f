namespace EvsaNex.Core.Community;

/// <summary>A member's permit as the company pages show it: points left, the most it can hold, and
/// whether it is suspended.</summary>
public sealed record MemberPermit(int Points, int Max, bool IsSuspended);
