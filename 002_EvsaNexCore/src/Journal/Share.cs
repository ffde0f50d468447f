namespace EvsaNex.Core.Journal;

/// <summary>
///     One line of a distribution: its key, its amount, what share of the whole it holds, as a
///     fraction and as a percent, and how many items it counts.
/// </summary>
public sealed record Share(string Key, long Amount, double Fraction, int Percent, int Count);
