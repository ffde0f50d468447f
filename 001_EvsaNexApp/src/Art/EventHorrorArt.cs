using System.Globalization;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace EvsaNex.App.Art;

/// <summary>
/// Halloween vector art drawn entirely in code, so it stays crisp on HiDPI
/// displays. Geometry is generated from a seed, making the artwork
/// deterministic and cheap to freeze once.
/// </summary>
public static class EventHorrorArt
{
    public static readonly Color Bone = Color.FromRgb(246, 239, 228);
    public static readonly Color BloodDeep = Color.FromRgb(74, 3, 10);
    public static readonly Color Blood = Color.FromRgb(158, 14, 25);
    public static readonly Color BloodBright = Color.FromRgb(194, 22, 34);
    public static readonly Color Night = Color.FromRgb(5, 2, 8);

    /// <summary>
    /// Invariant culture keeps '.' as the decimal separator so Geometry.Parse reads the path the
    /// same on every locale; "0.##" trims to two decimals, so 12.345 becomes "12.35" and 4.0
    /// becomes "4".
    /// </summary>
    private static string F(double value) => value.ToString("0.##", CultureInfo.InvariantCulture);

    /// <summary>
    /// Parses path markup and freezes the result so it can be shared across threads and reused
    /// without change tracking.
    /// </summary>
    private static Geometry Frozen(string data)
    {
        var geometry = Geometry.Parse(data);
        geometry.Freeze();
        return geometry;
    }

    /// <summary>
    /// Bulb is the radius of the round drop at the drip's lower end; Length is measured from the
    /// top of the band area, not from the band line.
    /// </summary>
    public readonly record struct Drip(double X, double HalfWidth, double Length, double Bulb);

    /// <summary>
    /// Deterministic drip layout from a seed so the artwork is stable between
    /// runs and machines. Bulbs make the shape ink-like instead of mechanical.
    /// </summary>
    public static List<Drip> PlanDrips(int seed, double width, double band, double maxLength,
        IReadOnlyList<(double From, double To)>? skip = null)
    {
        // The same seed always yields the same sequence, so a given seed and width always give the
        // same drips.
        var random = new Random(seed);
        var drips = new List<Drip>();
        var x = 6 + random.NextDouble() * 24;
        // Starts at negative infinity so the first unblocked drip is always accepted.
        var keepOut = double.NegativeInfinity; // right edge of the last emitted drip
        while (x < width - 8)
        {
            // About 12% of drips are wide (half-width 5.5 to 7.5); the rest are 1.8 to 5.2.
            var half = random.NextDouble() < 0.12 ? 5.5 + random.NextDouble() * 2.0 : 1.8 + random.NextDouble() * 3.4;
            // Half-width plus the fillet BloodBand adds on each side, so spacing accounts for the
            // drip's full footprint at the band; half 3 gives core 3 + 2.2 + 2.7 = 7.9.
            var core = half + 2.2 + half * 0.9;

            // No drip falls into a pile of skulls or under a tombstone, and keeps
            // clear of the previously emitted drip.
            var blocked = skip?.Any(range => x > range.From - 10 && x < range.To + 10) ?? false;
            // A drip needs a 3-unit gap past the previous one's right edge; random values are
            // still drawn for skipped positions, so the skip list changes which values later drips
            // get.
            if (!blocked && x - core > keepOut + 3)
            {
                keepOut = x + core;
                double tall;
                // Three length classes: 45% short stubs just below the band, 37% medium, and 18%
                // long drips of 62% to 100% of maxLength.
                var roll = random.NextDouble();
                if (roll < 0.45)
                {
                    tall = band + 5 + random.NextDouble() * 9;
                }
                else if (roll < 0.82)
                {
                    tall = band + 14 + random.NextDouble() * (maxLength * 0.45);
                }
                else
                {
                    tall = maxLength * 0.62 + random.NextDouble() * (maxLength * 0.38);
                }
                var bulb = half * (1.2 + random.NextDouble() * 0.35);
                // The clamp keeps every drip within maxLength, whichever class produced it.
                drips.Add(new Drip(x, half, Math.Min(tall, maxLength), bulb));
            }

            // 35% of steps are short (11 to 27), the rest long (30 to 122), so drips cluster in
            // places and leave wide gaps elsewhere.
            x += random.NextDouble() < 0.35 ? 11 + random.NextDouble() * 16 : 30 + random.NextDouble() * 92;
        }

        return drips;
    }

    /// <summary>
    /// Dripping blood band. Drop tops are concave so several drips melt into one
    /// connected pool rather than dangling apart. Returns the filled pool and a
    /// separate selection layer for the bright highlight.
    /// </summary>
    public static (Geometry Solid, Geometry Selection) BloodBand(IReadOnlyList<Drip> drips, double width, double band, int seed)
    {
        // XOR gives the band its own random stream, so wave and lean values differ from the ones
        // PlanDrips drew from the same seed.
        var random = new Random(seed ^ 0x5A17);
        var solid = new StringBuilder();
        var selection = new StringBuilder();

        // Starts 2 units above the top so no hairline gap shows at the top edge, then drops down
        // the right side to the band line.
        solid.Append(CultureInfo.InvariantCulture, $"M0,-2 L{F(width)},-2 L{F(width)},{F(band)}");

        var cursor = width;
        // The outline runs right to left, so drips are visited by descending X; each drip's right
        // fillet must come after the wave reaching it.
        foreach (var drip in drips.OrderByDescending(d => d.X))
        {
            var fillet = 2.2 + drip.HalfWidth * 0.9;
            Wave(solid, random, cursor, drip.X + drip.HalfWidth + fillet, band);
            AppendDrip(solid, drip, band, fillet, random.NextDouble() - 0.5);
            AppendShine(selection, drip, band, fillet);
            // Moves the cursor to the left edge of this drip's fillet, where the next wave segment
            // starts.
            cursor = drip.X - drip.HalfWidth - fillet;
        }

        // Closes the last stretch of wave to the left edge before returning up to the top.
        Wave(solid, random, cursor, 0, band);
        solid.Append(" L0,-2 Z");

        return (Frozen("F1 " + solid), Frozen("F1 " + selection));
    }

    private static void Wave(StringBuilder path, Random random, double from, double to, double band)
    {
        var cursor = from;
        // Stretches of 14 units or less are left straight; longer ones are split into arcs of 14
        // to 40 units, the last trimmed so it ends exactly at the target.
        while (cursor - to > 14)
        {
            var arc = Math.Min(cursor - to, 14 + random.NextDouble() * 26);
            var mid = cursor - arc / 2;
            // The control point ranges from about 1.6 above to 2.9 below the band, so the edge
            // ripples mostly downward.
            path.Append(CultureInfo.InvariantCulture, $" Q{F(mid)},{F(band + (random.NextDouble() - 0.35) * 4.5)} {F(cursor - arc)},{F(band)}");
            cursor -= arc;
        }

        // Ends exactly on the target point even when the loop emitted no arcs.
        path.Append(CultureInfo.InvariantCulture, $" L{F(to)},{F(band)}");
    }

    private static void AppendDrip(StringBuilder path, Drip drip, double band, double fillet, double lean)
    {
        var (x, half, length, bulb) = drip;
        // A proper blob: the tear swells around its own lower point instead of
        // tapering into a needle, so melted blood reads as droplets.
        var neck = half * 0.72;
        // Lean shifts the bulb sideways by up to 0.4 of the half-width, so drops do not all hang
        // straight.
        var bottom = x + lean * half * 0.8;
        // The neck joins the bulb 1.7 radii above the tip.
        var attach = length - 1.7 * bulb;
        // A short drip would put the bulb inside the fillet; the attach point is pushed below the
        // fillet and the length grown to match, so the drawn drip can exceed Drip.Length.
        if (attach < band + fillet + 1)
        {
            attach = band + fillet + 1;
            length = attach + 1.7 * bulb;
        }
        // The neck's first control point sits 40% of the way from the fillet to the attach point,
        // so the taper starts gently.
        var taper = band + fillet + (attach - band - fillet) * 0.4;

        // inner fillet where the drop meets the pool
        path.Append(CultureInfo.InvariantCulture, $" Q{F(x + half)},{F(band)} {F(x + half)},{F(band + fillet)}");
        path.Append(CultureInfo.InvariantCulture, $" C{F(x + half)},{F(taper)} {F(bottom + neck)},{F(attach - 0.4 * bulb)} {F(bottom + neck)},{F(attach)}");

        // tear-shaped bulb (half circle widening to its belly, easing to the tip)
        path.Append(CultureInfo.InvariantCulture, $" C{F(bottom + neck)},{F(length - 1.35 * bulb)} {F(bottom + bulb)},{F(length - 1.45 * bulb)} {F(bottom + bulb)},{F(length - bulb)}");
        // A small clockwise arc through the bulb's bottom from its right side to its left.
        path.Append(CultureInfo.InvariantCulture, $" A{F(bulb)},{F(bulb)} 0 0 1 {F(bottom - bulb)},{F(length - bulb)}");
        path.Append(CultureInfo.InvariantCulture, $" C{F(bottom - bulb)},{F(length - 1.45 * bulb)} {F(bottom - neck)},{F(length - 1.35 * bulb)} {F(bottom - neck)},{F(attach)}");

        path.Append(CultureInfo.InvariantCulture, $" C{F(bottom - neck)},{F(attach - 0.4 * bulb)} {F(x - half)},{F(taper)} {F(x - half)},{F(band + fillet)}");
        // Ends on the band at the left fillet edge, which equals the cursor BloodBand sets for the
        // next wave.
        path.Append(CultureInfo.InvariantCulture, $" Q{F(x - half)},{F(band)} {F(x - half - fillet)},{F(band)}");
    }

    /// <summary>A wet highlight stub tracing the shoulder of the drip.</summary>
    private static void AppendShine(StringBuilder path, Drip drip, double band, double fillet)
    {
        var (x, half, length, bulb) = drip;
        var attach = length - 1.7 * bulb;
        // For short drips the highlight streak is skipped and only the bulb spot drawn, with
        // length raised the way AppendDrip raises it so the spot lands on the drawn bulb.
        if (attach <= band + fillet + 6)
        {
            length = Math.Max(length, band + fillet + 1 + 1.7 * bulb);
        }
        else
        {
            var sx = x - half * 0.42;
            var top = band + fillet + 1;
            var streakEnd = attach - 1;
            var hw = Math.Max(0.5, half * 0.22);
            path.Append(CultureInfo.InvariantCulture,
                $"M{F(sx)},{F(top)} Q{F(sx - hw)},{F((top + streakEnd) / 2)} {F(sx)},{F(streakEnd)} Q{F(sx + hw)},{F((top + streakEnd) / 2)} {F(sx)},{F(top)} Z ");
        }

        // The bulb spot sits up and to the left of the bulb centre; the drip's lean is not
        // applied.
        Ellipse(path, x - bulb * 0.36, length - bulb * 1.12, bulb * 0.24, bulb * 0.38);
    }

    /// <summary>
    /// Two half arcs make a full closed ellipse, since a single arc cannot start and end at the
    /// same point.
    /// </summary>
    private static void Ellipse(StringBuilder path, double x, double y, double rx, double ry)
    {
        path.Append(CultureInfo.InvariantCulture,
            $"M{F(x - rx)},{F(y)} A{F(rx)},{F(ry)} 0 1 0 {F(x + rx)},{F(y)} A{F(rx)},{F(ry)} 0 1 0 {F(x - rx)},{F(y)} Z ");
    }

    /// <summary>
    /// A single drip at the start of its life, detached from the band: a small
    /// root, a thickening neck and a swelling drop. <paramref name="bulb"/> is
    /// the drop's radius.
    /// </summary>
    public static (Geometry Root, Geometry Drop, Geometry Shine) GrowingDrip(
        double x, double band, double half, double neckLength, double bulb)
    {
        // Same fillet formula as BloodBand so the root blends into a band drawn beside it.
        var core = 2.2 + half * 0.9;
        var neck = half * 0.72;
        // The neck ends at band + neckLength; the root overshoots by 1.5 so it overlaps the drop
        // and no seam shows.
        var bottom = band + neckLength;

        var root = Frozen(
            $"F1 M{F(x - half - core)},{F(band - 2)} L{F(x + half + core)},{F(band - 2)} L{F(x + half + core)},{F(band)}" +
            $" Q{F(x + half)},{F(band)} {F(x + half)},{F(band + core)}" +
            $" C{F(x + half)},{F(band + core + neckLength * 0.4)} {F(x + neck)},{F(bottom - 4)} {F(x + neck)},{F(bottom + 1.5)}" +
            $" L{F(x - neck)},{F(bottom + 1.5)}" +
            $" C{F(x - neck)},{F(bottom - 4)} {F(x - half)},{F(band + core + neckLength * 0.4)} {F(x - half)},{F(band + core)}" +
            $" Q{F(x - half)},{F(band)} {F(x - half - core)},{F(band)} Z");

        var drop = Frozen(
            $"F1 M{F(x - neck)},{F(bottom)}" +
            $" C{F(x - neck)},{F(bottom + 0.35 * bulb)} {F(x - bulb)},{F(bottom + 0.25 * bulb)} {F(x - bulb)},{F(bottom + 0.7 * bulb)}" +
            $" A{F(bulb)},{F(bulb)} 0 0 0 {F(x + bulb)},{F(bottom + 0.7 * bulb)}" +
            $" C{F(x + bulb)},{F(bottom + 0.25 * bulb)} {F(x + neck)},{F(bottom + 0.35 * bulb)} {F(x + neck)},{F(bottom)} Z");

        var shineBuilder = new StringBuilder();
        Ellipse(shineBuilder, x - bulb * 0.36, bottom + 0.62 * bulb, bulb * 0.24, bulb * 0.38);
        return (root, drop, Frozen(shineBuilder.ToString()));
    }

    /// <summary>
    /// A row of bare, gnarled trees for the graveyard horizon: flared trunks
    /// with forking limbs and finer twigs. Every limb carries a small bend so
    /// the branches never read as straight and mechanical.
    /// </summary>
    public static Geometry DeadTrees(int seed, double width, double height, IReadOnlyList<(double X, double Scale, double Lean)> trees)
    {
        var random = new Random(seed);
        var data = new StringBuilder("F1 ");

        // Ground silhouette with slow undulation and small mounds, never flat.
        data.Append(CultureInfo.InvariantCulture, $"M0,{F(height)} L0,{F(height - 6)}");
        // Ground is built in 60-unit steps, the last one cut to end at the full width.
        for (double gx = 0; gx < width; gx += 60)
        {
            var end = Math.Min(width, gx + 60);
            data.Append(CultureInfo.InvariantCulture,
                $" Q{F(gx + 30)},{F(height - 9 - random.NextDouble() * 9)} {F(end)},{F(height - 5 - random.NextDouble() * 6)}");
        }
        data.Append(CultureInfo.InvariantCulture, $" L{F(width)},{F(height)} Z ");

        foreach (var (tx, scale, lean) in trees)
        {
            var trunk = height * scale;
            // Branch thickness grows with trunk height: a 100-unit trunk is 11 units thick.
            var thickness = 4 + trunk * 0.07;

            // Flared trunk base rising from the ground.
            data.Append(CultureInfo.InvariantCulture,
                $"M{F(tx - thickness * 2.2)},{F(height - 4)} Q{F(tx - thickness * 0.6)},{F(height - 8)} {F(tx - thickness * 0.5)},{F(height - 18)}" +
                $" L{F(tx + thickness * 0.5)},{F(height - 18)} Q{F(tx + thickness * 0.6)},{F(height - 8)} {F(tx + thickness * 2.4)},{F(height - 4)} Z ");

            // Angles are in screen coordinates where Y grows downward, so -π/2 points straight up;
            // lean tilts the whole tree.
            Branch(data, random, new Point(tx, height - 6), -Math.PI / 2 + lean, trunk * 0.42, thickness, 6);
        }

        return Frozen(data.ToString());
    }

    private static void Branch(StringBuilder path, Random random, Point from, double angle, double length, double thickness, int depth)
    {
        // No limb runs straight: each carries a small bend and the twigs fan out.
        var bend = angle + (random.NextDouble() - 0.5) * 0.55;
        // Each limb is two halves, the second turned by the bend, drawn as a six-point polygon
        // tapering from thickness to width.
        var midpoint = from + Direction(angle) * (length * 0.5);
        var end = midpoint + Direction(bend) * (length * 0.5);
        // Each limb ends at 60% of its start thickness, never below 0.6.
        var width = Math.Max(0.6, thickness * 0.6);

        var m = (thickness + width) / 2;
        var fromA = from + Normal(angle) * (thickness / 2);
        var midA = midpoint + Normal((angle + bend) / 2) * (m / 2);
        var endA = end + Normal(bend) * (width / 2);
        var endB = end - Normal(bend) * (width / 2);
        var midB = midpoint - Normal((angle + bend) / 2) * (m / 2);
        var fromB = from - Normal(angle) * (thickness / 2);
        path.Append(CultureInfo.InvariantCulture,
            $"M{F(fromB.X)},{F(fromB.Y)} L{F(midB.X)},{F(midB.Y)} L{F(endB.X)},{F(endB.Y)} L{F(endA.X)},{F(endA.Y)} L{F(midA.X)},{F(midA.Y)} L{F(fromA.X)},{F(fromA.Y)} Z ");

        // Recursion stops at depth zero or when a limb is shorter than 5, which bounds the work;
        // depth 6 with up to 3 forks can still reach hundreds of limbs.
        if (depth == 0 || length < 5)
        {
            return;
        }

        var forks = random.NextDouble() < 0.30 ? 3 : 2;
        for (var f = 0; f < forks; f++)
        {
            // Primary limbs fork wide; the extra one is a crooked twig.
            var spread = (0.32 + random.NextDouble() * 0.50) * (f % 2 == 0 ? -1 : 1);
            var child = bend + (f == forks - 1 && forks == 3 ? (random.NextDouble() - 0.5) * 0.30 : spread);
            // A small bias, strongest when the child points sideways, so horizontal limbs droop
            // downward on screen.
            child += Math.Sin(child + Math.PI / 2) * 0.12;
            // The first child keeps the full end width; others are thinner. Each child is 58% to
            // 78% as long as its parent.
            Branch(path, random, end, child, length * (0.58 + random.NextDouble() * 0.20), width * (f == 0 ? 1 : 0.85), depth - 1);
        }
    }

    private static Vector Direction(double angle) => new(Math.Cos(angle), Math.Sin(angle));

    private static Vector Normal(double angle) => new(-Math.Sin(angle), Math.Cos(angle));

    /// <summary>
    /// A radial web in the upper corner: spokes from the anchor with rings that
    /// sag between spokes. One dangling strand adds the airborne feel.
    /// </summary>
    public static Geometry Cobweb(int seed, double size)
    {
        var random = new Random(seed);
        List<double> angles = [];
        // Eight spokes spread over a quarter turn with slight jitter, fanning from a corner at the
        // origin into +X/+Y.
        for (var i = 0; i <= 7; i++)
        {
            angles.Add(Math.PI / 2 * i / 7 + (random.NextDouble() - 0.5) * 0.10);
        }

        var radii = angles.Select(_ => size * (0.78 + random.NextDouble() * 0.22)).ToList();
        var data = new StringBuilder();

        // spokes from the anchor corner
        for (var a = 0; a < angles.Count; a++)
        {
            var tip = Direction(angles[a]) * radii[a];
            data.Append(CultureInfo.InvariantCulture, $"M0,0 L{F(tip.X)},{F(tip.Y)} ");
        }

        // sagging rings
        for (var ring = 1; ring <= 7; ring++)
        {
            // Rings sit at (ring/7.5)^1.15 of each spoke's radius, so the outermost stays inside
            // the spoke tips (about 0.92) and inner rings bunch slightly toward the anchor.
            var fraction = Math.Pow(ring / 7.5, 1.15);
            for (var a = 0; a < angles.Count - 1; a++)
            {
                var p1 = Direction(angles[a]) * (radii[a] * fraction);
                var p2 = Direction(angles[a + 1]) * (radii[a + 1] * fraction);
                // Pulling the control point 12% to 18% toward the anchor makes each ring segment
                // sag inward.
                var control = (p1 + p2) / 2 * (0.82 + random.NextDouble() * 0.06);
                data.Append(CultureInfo.InvariantCulture, $"M{F(p1.X)},{F(p1.Y)} Q{F(control.X)},{F(control.Y)} {F(p2.X)},{F(p2.Y)} ");
            }
        }

        // dangling thread from an outer node
        var node = Direction(angles[3]) * (radii[3] * 0.6);
        data.Append(CultureInfo.InvariantCulture, $"M{F(node.X)},{F(node.Y)} Q{F(node.X + 6)},{F(node.Y + size * 0.25)} {F(node.X - 2)},{F(node.Y + size * 0.42)}");

        return Frozen(data.ToString());
    }

    /// <summary>
    /// Four long, curved claw blades; the middle two are longer and wider.
    /// </summary>
    public static Geometry Claws()
    {
        var data = new StringBuilder("F1 ");
        for (var i = 0; i < 4; i++)
        {
            var x = 8 + i * 22 + (i == 3 ? 4 : 0);
            var y = 6 + i * 8 - (i == 3 ? 10 : 0);
            var length = 128 + (i is 1 or 2 ? 32 : 0);
            var side = i is 1 or 2 ? 6.5 : 5;
            var tipX = x + 34;
            var tipY = y + length;
            var keepX = x + 26;
            var keepY = y + length * 0.45;
            data.Append(CultureInfo.InvariantCulture,
                $"M{F(x)},{F(y)} Q{F(keepX - side)},{F(keepY)} {F(tipX)},{F(tipY)} Q{F(keepX + side)},{F(keepY - 2)} {F(x)},{F(y)} Z ");
        }

        return Frozen(data.ToString());
    }

    /// <summary>
    /// An almond eye: lens with a slit pupil, drawn in two layers.
    /// <paramref name="facesLeft"/> mirrors the lens shape.
    /// </summary>
    public static (Geometry Eye, Geometry Pupil) Eye(bool facesLeft)
    {
        var eye = Frozen(facesLeft
            ? "M0,8 Q12,-2 30,5 Q16,16 0,8 Z"
            : "M30,8 Q18,-2 0,5 Q14,16 30,8 Z");
        var pupil = Frozen("M15,2.2 Q17.2,7.5 15,12.4 Q12.8,7.5 15,2.2 Z");
        return (eye, pupil);
    }

    /// <summary>
    /// A worn mask: small radial washes plus short scrape streaks, drawn once
    /// into an alpha bitmap.
    /// </summary>
    private static ImageBrush WornMask()
    {
        var random = new Random(3342);
        const int width = 220, height = 120;
        var pixels = new uint[width * height];
        // Starts fully opaque black; washes and scrapes only lower alpha, since Set keeps the
        // minimum.
        Array.Fill(pixels, 0xFF000000u);

        void Set(int cx, int cy, uint alpha)
        {
            // Coordinates wrap both ways so marks crossing an edge continue on the far side and
            // the tile repeats without seams.
            cx = (cx % width + width) % width;
            cy = (cy % height + height) % height;
            var current = pixels[cy * width + cx] >> 24;
            pixels[cy * width + cx] = Math.Min(current, alpha) << 24;
        }

        for (var wash = 0; wash < 260; wash++)
        {
            var wx = random.Next(width);
            var wy = random.Next(height);
            var sizePx = 0.6 + random.NextDouble() * (random.NextDouble() < 0.15 ? 2.2 : 1.1);
            for (var y = (int)(wy - sizePx - 1); y <= wy + sizePx + 1; y++)
            {
                for (var x = (int)(wx - sizePx - 1); x <= wx + sizePx + 1; x++)
                {
                    var distance = Math.Sqrt((x - wx) * (x - wx) + (y - wy) * (y - wy));
                    if (distance > sizePx + 0.5)
                    {
                        continue;
                    }

                    // Alpha rises from at least 12% at a wash's centre to opaque at its rim.
                    var alpha = (uint)Math.Clamp(255 * Math.Max(0.12, (distance - sizePx + 0.5) * 0.9), 0, 255);
                    Set(x, y, alpha);
                }
            }
        }

        for (var scrape = 0; scrape < 9; scrape++)
        {
            var sx = random.NextDouble() * width;
            var sy = random.NextDouble() * height;
            var length = 12 + random.Next(30);
            var slope = (random.NextDouble() - 0.5) * 0.5;
            for (var step = 0; step < length; step++)
            {
                // Scrapes leave alpha 70 where nothing lower was already set.
                Set((int)(sx + step), (int)(sy + step * slope), 70);
            }
        }

        var source = BitmapSource.Create(width, height, 96, 96, PixelFormats.Bgra32, null, pixels, width * 4);
        source.Freeze();
        var brush = new ImageBrush(source) { TileMode = TileMode.Tile, Viewport = new Rect(0, 0, width, height), ViewportUnits = BrushMappingMode.Absolute, Stretch = Stretch.None };
        brush.Freeze();
        return brush;
    }

    private static BitmapSource Noise(int size, int seed, Func<Random, int, int, uint> pixel)
    {
        var random = new Random(seed);
        var data = new uint[size * size];
        for (var y = 0; y < size; y++)
        {
            for (var x = 0; x < size; x++)
            {
                var value = pixel(random, x, y);
                var alpha = value >> 24;
                // Pbgra32 requires colour premultiplied by alpha; with alpha 40 and tone 255 the
                // stored channels are 40.
                var intensity = ((value & 0xFF) * alpha / 255);
                data[y * size + x] = alpha << 24 | intensity << 16 | intensity << 8 | intensity;
            }
        }

        var bitmap = BitmapSource.Create(size, size, 96, 96, PixelFormats.Pbgra32, null, data, size * 4);
        bitmap.Freeze();
        return bitmap;
    }

    private static ImageBrush Tile(BitmapSource source, double size)
    {
        var brush = new ImageBrush(source) { TileMode = TileMode.Tile, Viewport = new Rect(0, 0, size, size), ViewportUnits = BrushMappingMode.Absolute, Stretch = Stretch.None };
        brush.Freeze();
        return brush;
    }

    public static ImageBrush Grain { get; } = Tile(
        Noise(160, 0x2B1D, static (random, _, _) =>
        {
            var roll = random.NextDouble();
            if (roll > 0.55)
            {
                // About 45% of pixels stay fully transparent.
                return 0;
            }

            var alpha = (uint)random.Next(10, 46);
            // Of the marked pixels, about 55% are light and 45% dark, each 10 to 45 alpha.
            var tone = (uint)(roll < 0.3 ? 0xFF : 0x00);
            return alpha << 24 | tone << 16 | tone << 8 | tone;
        }),
        160);

    /// <summary>
    /// Declared after the static helpers it uses; static initialisers run in textual order, so
    /// Grain is built first.
    /// </summary>
    public static ImageBrush Worn { get; } = WornMask();
}
