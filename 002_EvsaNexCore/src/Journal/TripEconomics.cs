namespace EvsaNex.Core.Journal;

/// <summary>
///     A run's worth of rows, totalled, so two ledgers can be compared on
///     the one money scale.
/// </summary>
public sealed record TripEconomics(int Trips, double DistanceKm, long Revenue,
    double WheelHours, double TonneKm)
{
    /// <summary>
    ///     The trip's pay per kilometre, in cents. A window with less than a
    ///     kilometre of distance reads as no reading.
    /// </summary>
    public double? PerKm =>
        DistanceKm >= 1 ? Accounts.Cents(Revenue / DistanceKm) : null;

    /// <summary>Pay per wheel-hour; less than a minute of wheel time reads as no reading.</summary>
    public long? PerHour =>
        WheelHours >= 1.0 / 60
            ? (long)Math.Round(Revenue / WheelHours, MidpointRounding.AwayFromZero)
            : null;

    /// <summary>Pay per tonne-kilometre, same windowing as the per-km row.</summary>
    public double? PerTonneKm =>
        TonneKm >= 1 ? Accounts.Cents(Revenue / TonneKm) : null;

    /// <summary>The trip's average pay; no reading when there are no trips.</summary>
    public long? Average =>
        Trips > 0 ? (long)Math.Round((double)Revenue / Trips, MidpointRounding.AwayFromZero) : null;
}
