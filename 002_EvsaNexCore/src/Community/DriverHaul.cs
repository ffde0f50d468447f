/*
 * Immutable record describing one haul: its distance in kilometres, both endpoints and the cargo.
 */
namespace EvsaNex.Core.Community;

public sealed record DriverHaul(
    double DistanceKm,
    string From,
    string To,
    string Cargo);
