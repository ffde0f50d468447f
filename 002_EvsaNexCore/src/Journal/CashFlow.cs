namespace EvsaNex.Core.Journal;

/// <summary>
///     A period's money coming in and going out, beside the difference
///     the balances show, so a gap between movement and change is shown
///     rather than smoothed.
/// </summary>
public sealed record CashFlow(long? Opening, long? Closing, long Inflow, long Outflow)
{
    /// <summary>What the period's money actually did — inflow less outflow.</summary>
    public long Movement => Inflow - Outflow;

    /// <summary>
    ///     Balance change the money flow did not explain — 0 when the
    ///     balances tie, <c>null</c> when the opening or the closing balance
    ///     is missing.
    /// </summary>
    public long? Unreconciled =>
        Opening is { } opening && Closing is { } closing
            ? closing - opening - Movement
            : null;
}
