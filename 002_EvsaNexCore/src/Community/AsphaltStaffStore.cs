/*
 * Immutable records carrying staff-facing data: a per-day offence summary that bundles totals,
 * per-kind counts, top players, abuse flags and a fines-off player list, plus entries of a
 * moderation audit log.
 */
namespace EvsaNex.Core.Community;

public sealed record StaffFinesOff(
    string PublicId,
    string Name,
    string State,
    DateTimeOffset? Since,
    DateTimeOffset? CountsAgainAt);

public sealed record StaffFinesOffList(
    int DelayHours,
    IReadOnlyList<StaffFinesOff> Players,
    int UnknownPlayers);

public sealed record StaffDayTotals(
    int GameFines,
    int OffendingPlayers,
    int ActivePlayers,
    double? AvgPerActivePlayer,
    double Km,
    double? Per100Km,
    int Launcher,
    int Logbook);

public sealed record StaffOffenceDay(
    string Day,
    StaffDayTotals Totals,
    IReadOnlyList<StaffKindCount> Kinds,
    IReadOnlyList<StaffPlayerDay> Top,
    IReadOnlyList<StaffAbuseFlag> Flags,
    StaffFinesOffList FinesOff);

/// <summary>
/// Reason, TargetPublicId and TargetRecord are nullable, so readers must handle entries without
/// them, while ModeratorName and TargetName are always set.
/// </summary>
public sealed record StaffAuditEntry(
    long Id,
    DateTimeOffset At,
    string Action,
    string? Reason,
    string ModeratorName,
    string TargetName,
    string? TargetPublicId,
    string? TargetRecord);
