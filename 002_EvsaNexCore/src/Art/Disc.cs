/*
 * Describes an elliptical painted part: a center point plus separate horizontal and vertical
 * radii.
 */
namespace EvsaNex.Core.Art;

public sealed record class Disc(
	Paint Paint,
	Point2 Center,
	double RadiusX,
	double RadiusY
) : Part(Paint)
{
}
