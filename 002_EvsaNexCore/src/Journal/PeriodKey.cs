namespace EvsaNex.Core.Journal;

/// <summary>
/// An accounting period: a Month or an ISO Week, with its instant interval and its
/// label ("2026-07" or "2026-W19").
/// </summary>
public readonly record struct PeriodKey(PeriodKind Kind, DateTimeOffset Start, DateTimeOffset End, string Label);
