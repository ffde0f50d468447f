namespace EvsaNex.Core.Journal;

/// <summary>
///     One period of a series: its start, its ledger totals, and whether it
///     is the current period.
/// </summary>
public sealed record PeriodPoint(DateTimeOffset Start, LedgerTotals Totals, bool IsCurrent);
