namespace EvsaNex.Core.Journal;

/// <summary>A bonus that gives points back once enough distance and enough perfect deliveries are reached.</summary>
/// <param name="MinDistanceKm">The distance that has to be covered for the bonus to hold.</param>
/// <param name="PerfectDeliveries">The count of perfect deliveries required.</param>
/// <param name="PointsBack">How many points the bonus gives back.</param>
public sealed record GameScaleBonus(int MinDistanceKm, int PerfectDeliveries, int PointsBack);
