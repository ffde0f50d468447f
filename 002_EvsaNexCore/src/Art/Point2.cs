/*
 * Immutable value pair of double coordinates with value equality.
 */
namespace EvsaNex.Core.Art;

public readonly record struct Point2(double X, double Y);
