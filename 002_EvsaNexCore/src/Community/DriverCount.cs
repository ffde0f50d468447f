/*
 * Immutable record pairing a name with an integer count, compared by value.
 */
namespace EvsaNex.Core.Community;

public sealed record DriverCount(
    string Name,
    int Count);
