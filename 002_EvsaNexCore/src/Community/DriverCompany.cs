namespace EvsaNex.Core.Community;

/// <summary>
/// Company block embedded in a driver card.
/// </summary>
public sealed record DriverCompany(
    long Id,
    string? Name,
    string? Tag,
    bool IsManager,
    DateTimeOffset? MemberSince = null);
