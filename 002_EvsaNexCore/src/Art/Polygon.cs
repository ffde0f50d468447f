/*
 * Describes a painted part outlined by an ordered list of points.
 */
using System.Collections.Generic;

namespace EvsaNex.Core.Art;

public sealed record class Polygon(Paint Paint, IReadOnlyList<Point2> Points)
	: Part(Paint)
{
}
