namespace EvsaNex.Core.Community;

/// <summary>One kind of activity seen within the day, with its count and the players involved.</summary>
public sealed record StaffKindCount(string Type, string Label, int Count, int Players);

/// <summary>
/// One driver's day as the staff sees it: visibility, ban, fines, counts per kind, and
/// distance figures when known.
/// </summary>
public sealed record StaffPlayerDay(
    string PublicId,
    string Name,
    bool Hidden,
    bool Banned,
    int GameFines,
    IReadOnlyDictionary<string, int> Kinds,
    double? Km,
    double? Per100Km);

/// <summary>
/// A value for one driver that stands out against its limit. Pure readout for the staff,
/// never a sanction on its own.
/// </summary>
public sealed record StaffAbuseFlag(
    string Code,
    string PublicId,
    string Name,
    double Value,
    double Limit,
    string Scope);
