namespace EvsaNex.Core.Art;

/// <summary>
/// Fitting metrics the art carries on top of its own rectangle and tagging: measured properties of the
/// drawing the render shares, not derived ones, and not tunables.
/// </summary>
public static class TruckArtMetrics
{
	/// <summary>
	/// How far a tyre travels from the ground to its rest position, in units: the front is tagged
	/// symmetric about it, so its extremes are this either side.
	/// </summary>
	public const double TyreStroke = 1.8;

	/// <summary>
	/// How much of a rim disc's footprint is the art's radius: the window rim covers the hole tile
	/// inset a little, so a wheel square to a rim overhangs it rather than showing its edge through.
	/// </summary>
	public const double RimMargin = 6.5;

	/// <summary>
	/// The same, for the drive rim's ring: its hub is open, so it needs more margin than the solid
	/// rim does to keep the hub shadow from showing through.
	/// </summary>
	public const double HubRingMargin = 8.5;

	/// <summary>Lug holes on the rim disc: a constant of the art, like the tyre stroke.</summary>
	public const int HoleCount = 5;

	/// <summary>
	/// The distance of each lug hole's centre from the rim's axis, in units of the art's rectangle.
	/// </summary>
	public const double HoleOrbit = 5.6;

	/// <summary>One tile's stretch any side of its hole's own centre, in art units.</summary>
	public const double HoleRadius = 1.7;

	/// <summary>
	/// The same metric for the spinning wheel's cap: the centre tile is a little larger than the
	/// rim's own square, so a wheel that fits its rims fits this too, with more to spare.
	/// </summary>
	public const double CapMargin = 13.4;

	/// <summary>
	/// The headlights' beam on the trailer's asphalt, the render's own geometry: a fan ahead of the
	/// bumper.
	/// </summary>
	public const double BeamLength = 470.0;

	/// <summary>The beam's near edge's half-width, in units.</summary>
	public const double BeamNearHalfWidth = 4.0;

	/// <summary>The far edge's height above the car's nose, in units.</summary>
	public const double BeamFarTop = 46.0;

	/// <summary>The far edge's height below the car's nose, in units.</summary>
	public const double BeamFarBottom = -8.0;

	/// <summary>The glare pool's centre, ahead of the car's nose, in units.</summary>
	public const double PoolCenterAhead = 230.0;

	/// <summary>The pool's horizontal radius.</summary>
	public const double PoolRadiusX = 200.0;

	/// <summary>The pool's vertical radius: the trailer is seen from behind, so the light lies flat.</summary>
	public const double PoolRadiusY = 7.0;
}
