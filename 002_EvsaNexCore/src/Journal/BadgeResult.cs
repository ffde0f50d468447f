namespace EvsaNex.Core.Journal;

/// <summary>The pure decision for the Logbook's green badge.</summary>
/// <param name="IsGreen">True when no reason failed.</param>
/// <param name="Reasons">Failed reasons in stable column order.</param>
/// <param name="DrivingDays">Number of days in the window on which the driver drove.</param>
public sealed record BadgeResult(
    bool IsGreen,
    IReadOnlyList<BadgeReason> Reasons,
    int DrivingDays);
