namespace EvsaNex.Core.Art;

/// <summary>
/// The side view of a truck as plain geometry, in art units with y up from the ground and x from
/// the rear: a tractor 308 long, a trailer 517 long, or the rig of both, 748 long, where the
/// trailer's front rides 77 over the tractor's rear. Every view is 140 high and every wheel has a
/// radius of 17. Parts are listed in drawing order: those behind the wheels, the wheels, those over
/// them.
/// </summary>
public sealed class TruckBlueprint
{
    private const double TractorLength = 308;
    private const double TrailerLength = 517;
    private const double RigLength = 748;
    private const double WheelRadius = 17;

    /// <summary>Where the tractor starts in a rig facing right: 748 − 308.</summary>
    private const double TractorInRig = RigLength - TractorLength;

    private TruckBlueprint(double length, bool facesLeft, Point2 headlamp,
        IReadOnlyList<Part> behindWheels, IReadOnlyList<Wheel> wheels, IReadOnlyList<Part> overWheels)
    {
        Length = length;
        FacesLeft = facesLeft;
        Headlamp = headlamp;
        BehindWheels = behindWheels;
        Wheels = wheels;
        OverWheels = overWheels;
    }

    public double Length { get; }

    public double Height => 140;

    public bool FacesLeft { get; }

    /// <summary>The front lamp, where a headlight beam starts.</summary>
    public Point2 Headlamp { get; }

    public IReadOnlyList<Part> BehindWheels { get; }

    public IReadOnlyList<Wheel> Wheels { get; }

    public IReadOnlyList<Part> OverWheels { get; }

    /// <summary>A rig facing right, or its tractor alone.</summary>
    public static TruckBlueprint Create(bool hasTrailer)
    {
        if (!hasTrailer)
        {
            return new TruckBlueprint(TractorLength, false, TractorHeadlamp(0),
                [Ground(TractorLength), .. TractorBehind(0)], [.. TractorWheels(0)], [.. TractorOver(0), .. TractorTail()]);
        }

        return new TruckBlueprint(RigLength, false, TractorHeadlamp(TractorInRig),
            [Ground(RigLength), .. TrailerBehind(), .. TractorBehind(TractorInRig)],
            [.. TrailerWheels(), .. TractorWheels(TractorInRig)],
            [.. TrailerOver(), .. TractorOver(TractorInRig)]);
    }

    /// <summary>A trailer facing right, with nothing under its front.</summary>
    public static TruckBlueprint CreateTrailer() =>
        new(TrailerLength, false, new Point2(TrailerLength, 48),
            [Ground(TrailerLength), .. TrailerBehind()], [.. TrailerWheels()], [.. TrailerOver()]);

    /// <summary>
    /// Where the trailer and the tractor start inside a rig, in art units from the rig's left:
    /// facing right the trailer leads from the left and the tractor starts at 440; facing left the
    /// tractor is at the left and the trailer starts at 231.
    /// </summary>
    public static (double Trailer, double Tractor) RigOffsets(bool facesLeft) =>
        facesLeft ? (RigLength - TrailerLength, 0) : (0, TractorInRig);

    /// <summary>The same truck facing the other way: every x is read from the other end.</summary>
    public TruckBlueprint Mirrored()
    {
        Point2 Flip(Point2 point) => new(Length - point.X, point.Y);

        Part FlipPart(Part part) => part switch
        {
            Polygon polygon => polygon with { Points = polygon.Points.Select(Flip).ToList() },
            Disc disc => disc with { Center = Flip(disc.Center) },
            _ => part,
        };

        return new TruckBlueprint(Length, !FacesLeft, Flip(Headlamp),
            BehindWheels.Select(FlipPart).ToList(),
            Wheels.Select(wheel => wheel with { CenterX = Length - wheel.CenterX }).ToList(),
            OverWheels.Select(FlipPart).ToList());
    }

    /// <summary>The soft dark pool on the road under the whole truck.</summary>
    private static Disc Ground(double length) => new(Paint.Shade, new Point2(length / 2, 2), length / 2 + 12, 6);

    private static Polygon Box(Paint paint, double left, double bottom, double right, double top) =>
        new(paint, [new(left, bottom), new(right, bottom), new(right, top), new(left, top)]);

    private static Polygon Shape(Paint paint, double x, params (double X, double Y)[] points) =>
        new(paint, points.Select(point => new Point2(x + point.X, point.Y)).ToList());

    private static Point2 TractorHeadlamp(double x) => new(x + 306, 52);

    // The tractor, from its rear at x: chassis and tank behind the wheels, the cab over them. The
    // fifth wheel sits at 48 between the drive axles; the cab door is 123 behind the nose.
    private static IEnumerable<Part> TractorBehind(double x) =>
    [
        Box(Paint.Shadow, x + 4, 14, x + 300, 22),
        Box(Paint.Dark, x, 22, x + 300, 34),
        Box(Paint.Chrome, x + 30, 34, x + 70, 40),
        Box(Paint.Dark, x + 174, 96, x + 181, 140),
    ];

    private static IEnumerable<Wheel> TractorWheels(double x) =>
    [
        new(Axle.Drive, x + 40, WheelRadius),
        new(Axle.Drive, x + 78, WheelRadius),
        new(Axle.Steer, x + 268, WheelRadius),
    ];

    private static IEnumerable<Part> TractorOver(double x) =>
    [
        Box(Paint.Dark, x + 104, 22, x + 120, 44),
        Box(Paint.Chrome, x + 122, 20, x + 184, 42),
        Box(Paint.Highlight, x + 122, 36, x + 184, 39),
        Shape(Paint.Body, x, (172, 30), (302, 30), (306, 40), (306, 80), (296, 86), (276, 128), (184, 134), (172, 128)),
        Shape(Paint.Glass, x, (200, 88), (244, 88), (244, 120), (206, 122)),
        Shape(Paint.Glass, x, (252, 88), (286, 88), (272, 122), (250, 122)),
        Box(Paint.Highlight, x + 176, 70, x + 300, 74),
        Box(Paint.Dark, x + 245, 36, x + 247, 124),
        Box(Paint.Chrome, x + 294, 24, x + 308, 40),
        new Disc(Paint.Lamp, new Point2(x + 302, 52), 4, 3.5),
        new Disc(Paint.Amber, new Point2(x + 298, 64), 3, 3),
        new Disc(Paint.Amber, new Point2(x + 270, 129), 3, 2),
    ];

    /// <summary>The tail lamp of a tractor running without a trailer.</summary>
    private static IEnumerable<Part> TractorTail() =>
    [
        new Disc(Paint.RedGlow, new Point2(3, 31), 10, 10),
        Box(Paint.Red, 0, 28, 6, 34),
    ];

    // The trailer, from its rear at 0: a box from 8 to 509 standing on a rail at 44, two axles at
    // the rear (the rear one at 65), the landing gear ahead of them and the kingpin at 488, 38
    // above the road.
    private static IEnumerable<Part> TrailerBehind() =>
    [
        Box(Paint.Shadow, 20, 16, 480, 30),
        Box(Paint.Dark, 20, 30, 480, 38),
        Box(Paint.Chrome, 380, 12, 386, 38),
        Box(Paint.Dark, 376, 8, 390, 12),
    ];

    private static IEnumerable<Wheel> TrailerWheels() =>
    [
        new(Axle.Trailer, 65, WheelRadius),
        new(Axle.Trailer, 103, WheelRadius),
    ];

    private static IEnumerable<Part> TrailerOver() =>
    [
        Box(Paint.Dark, 8, 38, 509, 44),
        Box(Paint.Trailer, 8, 44, 509, 140),
        Box(Paint.Highlight, 8, 134, 509, 140),
        Box(Paint.Dark, 8, 44, 12, 140),
        Box(Paint.Dark, 30, 28, 120, 36),
        new Disc(Paint.RedGlow, new Point2(4, 44), 10, 10),
        Box(Paint.Red, 0, 40, 8, 48),
        new Disc(Paint.Amber, new Point2(505, 136), 2.5, 2),
    ];
}
