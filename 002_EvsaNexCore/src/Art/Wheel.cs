/*
 * Records a wheel on an axle by its horizontal position and radius.
 */
namespace EvsaNex.Core.Art;

public sealed record class Wheel(Axle Axle, double CenterX, double Radius)
{
	/// <summary>
	/// The Y coordinate equals Radius, so the circle just touches the line Y = 0.
	/// </summary>
	public Point2 Center => new Point2(CenterX, Radius);
}
