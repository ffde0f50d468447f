/*
 * Immutable record of a delivery count, kilometres driven and revenue held as a long.
 */
namespace EvsaNex.Core.Community;

public sealed record DriverTotals(
    int Deliveries,
    double DistanceKm,
    long Revenue);
