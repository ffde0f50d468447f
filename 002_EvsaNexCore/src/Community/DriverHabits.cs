/*
 * Immutable record bundling averages, tonnage figures, a longest haul and three name-count
 * favourites.
 */
namespace EvsaNex.Core.Community;

/// <summary>
/// Positional record, so equality compares all ten components by value.
/// </summary>
public sealed record DriverHabits(
    double AverageKm,
    double OnTimeRate,
    double AverageDamage,
    double TonnesHauled,
    double HeaviestTonnes,
    DriverHaul LongestHaul,
    DriverCount FavouriteCargo,
    int CargoTypes,
    DriverCount FavouriteRoute,
    DriverCount FavouriteDestination);
