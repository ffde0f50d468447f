/*
 * Holds a save's loans, garages and drivers as immutable records, each with values derived from
 * the stored fields.
 */
namespace EvsaNex.Core.Saves;

/// <summary>
/// A loan as the game wrote it to its save.
/// </summary>
public sealed record SaveLoan(
    long Remaining, long Original, double AnnualRate, int DurationDays)
{
    /// <summary>
    /// Negative annual rates are clamped to zero.
    /// </summary>
    public double DailyRate => Math.Max(0, AnnualRate) / 365.0;

    /// <summary>
    /// Null when the duration or the original amount is not positive; otherwise a fixed annuity
    /// installment at the daily rate, or an even split at zero rate, so 365000 over 365 days at 0%
    /// gives 1000.
    /// </summary>
    public long? DailyPayment =>
        DurationDays <= 0 || Original <= 0 ? null : (long)Math.Round(DailyRate == 0
            ? (double)Original / DurationDays
            : Original * DailyRate / (1 - Math.Pow(1 + DailyRate, -DurationDays)), MidpointRounding.AwayFromZero);
}

public sealed record SaveGarage(string City, int Status)
{
    public bool IsOwned => Status > 0;
}

public sealed record SaveDriver(
    string Id, string Hometown, string CurrentCity,
    long Revenue, long Wage, long Maintenance, long Fuel, long DistanceKm, int Days)
{
    public long Net => Revenue - Wage - Maintenance - Fuel;
}
