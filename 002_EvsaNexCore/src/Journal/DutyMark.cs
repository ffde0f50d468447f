namespace EvsaNex.Core.Journal;

/// <summary>A dated journal offence, after mapping from persisted state.</summary>
/// <param name="Type">Frozen category name. Never localise or rename it; old mark names remain bound forever.</param>
/// <param name="At">Moment the offence was detected.</param>
/// <param name="IsVoided">True when a driver voided it; it still counts in lifetime rates.</param>
public sealed record DutyMark(
    string Type,
    DateTimeOffset At,
    bool IsVoided = false);
