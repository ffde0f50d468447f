namespace EvsaNex.Core.Journal;

/// <summary>
/// How points recover, Week 2 deliverable 5.1.2. Clean deliveries are counted after the last
/// offence, falling back to driver start when the driver has never offended.
/// </summary>
public sealed record RecoveryRules(bool Enabled, int CleanDeliveries, int Points);

/// <summary>
/// Where the record lives, Week 2 deliverable 5.1.1.
/// </summary>
public sealed record PermitRules(int MaxPoints, int OffenceLifetimeDays, long CleanWeekBonus)
{
    /// <summary>
    /// Recovery sits outside the constructor and has no default, so it stays null unless an object
    /// initializer sets it, and readers must handle that.
    /// </summary>
    public RecoveryRules Recovery { get; init; }
}
