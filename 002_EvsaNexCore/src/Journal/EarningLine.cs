namespace EvsaNex.Core.Journal;

/// <summary>
///     One bucket of earnings: its key, its totals, and what share of the
///     whole it holds, as a fraction and as a percent.
/// </summary>
public sealed record EarningLine(string Key, TripEconomics Economics, double Fraction,
    int Percent);
