namespace EvsaNex.Core.Community;

/// <summary>
/// Truck block embedded in a driver card.
/// </summary>
public sealed record DriverTruck(DriverCount? MostDrivenThisWeek, string? Last);
