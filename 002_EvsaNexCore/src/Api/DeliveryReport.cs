using EvsaNex.Core.Journal;

namespace EvsaNex.Core.Api;

/// <summary>
/// Deliveries addressed to the member's site (ADR 0049). A trimmed-down version of
/// <see cref="Trip"/> designed for publication: no model/make (an unknown identifier would weigh
/// in the shame board for nothing) and no badge (covered by the achievements). What it carries
/// is what makes a delivery worth living - the cargo and its mass, the distance, the money, the
/// damage, the duration and the late flag - plus the truck, WHEN the member opts in to it.
/// </summary>
public sealed record DeliveryReport(
    string Id,
    DateTimeOffset At,
    string Cargo,
    double MassKg,
    string SourceCity,
    string DestinationCity,
    double DistanceKm,
    long Revenue,
    double CargoDamage,
    long GameMinutes,
    bool IsLate,
    string? Truck = null,
    string? Market = null,
    long? OfferedIncome = null,
    int? PlannedKm = null,
    string? CargoId = null,
    long? Xp = null,
    string? LevelObserved = null,
    string? Gearbox = null,
    string? Fines = null,
    DateTimeOffset? FinesSince = null)
{
    /// <summary>
    /// The truck is published only when the member opts in and the trip has a non-blank truck;
    /// whitespace alone counts as none. Every later field stays null in this short form. The full
    /// overload starts from this result through a with-expression, so the same truck rule applies
    /// there too.
    /// </summary>
    public static DeliveryReport From(Trip trip, bool withTruck) => new(
        trip.Id, trip.At, trip.Cargo, trip.MassKg, trip.SourceCity, trip.DestinationCity,
        trip.DistanceKm, trip.Revenue, trip.CargoDamage, trip.GameMinutes, trip.IsLate,
        withTruck && !string.IsNullOrWhiteSpace(trip.Truck) ? trip.Truck : null);

    /// <summary>
    /// The full report ADR 0050: the offered prize, the nominal route, the experience acquired
    /// on the trip, the gearbox, the fines and the player's level when observed. The shorter form
    /// above leaves all of these empty.
    /// </summary>
    public static DeliveryReport From(
        Trip trip,
        bool withTruck,
        string? levelObserved,
        EvsaNex.Core.Game.FinesRecord? fines = null) =>
        From(trip, withTruck) with
        {
            Fines = fines is null ? null : EvsaNex.Core.Game.GameFines.Word(fines.State),
            FinesSince = fines?.Since,
            Market = trip.Market.Length > 0 ? trip.Market : null,
            OfferedIncome = trip.OfferedIncome,
            PlannedKm = trip.PlannedKm > 0 ? trip.PlannedKm : null,
            CargoId = string.IsNullOrEmpty(trip.CargoId) ? null : trip.CargoId,
            Xp = trip.Xp,
            LevelObserved = levelObserved,
            Gearbox = string.IsNullOrEmpty(trip.Shifter) ? null : trip.Shifter,
        };
}

/// <summary>One day on the road: the serie of the 'My followup' dashboard.</summary>
public sealed record DrivingDayReport(string Day, double DrivenKm, int PlayMinutes);
