namespace EvsaNex.Core.Journal;

/// <summary>
///     The span a ledger period covers: from its start, inclusive, to its end, exclusive; a
///     missing end leaves that side open (Career has neither).
/// </summary>
public sealed record LedgerRange(LedgerPeriod Period, DateTimeOffset? Start, DateTimeOffset? End)
{
    /// <summary>Whether an instant falls inside the range.</summary>
    public bool Contains(DateTimeOffset at) =>
        (Start is not { } start || at >= start) && (End is not { } end || at < end);

    /// <summary>Whether a ledger day (<c>yyyy-MM-dd</c> on the week rules' clock) falls inside the range.</summary>
    public bool Contains(string day, WeekRules week) =>
        (Start is not { } start || string.CompareOrdinal(day, Ledger.DayOf(start, week)) >= 0)
        && (End is not { } end || string.CompareOrdinal(day, Ledger.DayOf(end, week)) < 0);
}
