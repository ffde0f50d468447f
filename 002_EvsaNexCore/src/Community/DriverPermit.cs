/*
 * Immutable record of a permit's points balance and suspension state.
 */
namespace EvsaNex.Core.Community;

/// <summary>
/// Only Points, MaxPoints and Suspended are required; the seven other parameters default to null
/// when omitted.
/// </summary>
public sealed record DriverPermit(
    int Points,
    int MaxPoints,
    bool Suspended,
    int? WeekOffences = null,
    int? WeekPointsLost = null,
    int? CleanWeeks = null,
    int? Held = null,
    bool? Inactive = null,
    bool? Shown = null,
    DateTimeOffset? SuspendedUntil = null);
