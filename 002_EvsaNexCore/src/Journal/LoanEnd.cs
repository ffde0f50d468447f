namespace EvsaNex.Core.Journal;

/// <summary>
///     When one loan is repaid: the number of game days from today, and what was borrowed.
/// </summary>
public sealed record LoanEnd(int Day, long Original);
