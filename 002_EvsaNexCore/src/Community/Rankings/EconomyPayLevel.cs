namespace EvsaNex.Core.Community.Rankings;

/// <summary>
/// One level's pay under the economy: the formula's per-km and fixed
/// amounts, and the safe amounts beside them.
/// </summary>
/// <param name="FormulaPerKm">The formula's amount per km.</param>
/// <param name="SafePerKm">The safe amount per km.</param>
/// <param name="FormulaFixed">The formula's fixed amount.</param>
/// <param name="SafeFixed">The safe fixed amount.</param>
public sealed record EconomyPayLevel(
    double FormulaPerKm, double SafePerKm, double FormulaFixed, double SafeFixed);
