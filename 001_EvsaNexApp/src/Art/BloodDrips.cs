/*
 * Draws a wet band along the top of the layer with two or three animated drips hanging from it. A
 * `Random` seeded from `Seed` sets each drip's position and thickness, so the same seed and width
 * always give the same layout. The band and drip shapes come from `EventHorrorArt` helpers fed
 * with that seed, the width and the drip positions. Each drip's root stretches through a
 * `ScaleTransform` while its drop slides through a `TranslateTransform`. Both are registered with
 * `Loop`, so the base class starts and stops them together and rebuilds everything on resize.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Shapes;

namespace EvsaNex.App.Art;

/// <summary>
/// Blood draining from beneath a page's title. The drips are scattered from a fixed seed,
/// so they fall in the same places every session rather than re-scattering.
/// </summary>
public sealed class BloodDrips : HorrorLayer
{
    public static readonly DependencyProperty SeedProperty = DependencyProperty.Register(
        nameof(Seed), typeof(int), typeof(BloodDrips), new PropertyMetadata(1));

    public static readonly DependencyProperty MaxLengthProperty = DependencyProperty.Register(
        nameof(MaxLength), typeof(double), typeof(BloodDrips), new PropertyMetadata(56.0));

    public int Seed
    {
        get => (int)GetValue(SeedProperty);
        set => SetValue(SeedProperty, value);
    }

    public double MaxLength
    {
        get => (double)GetValue(MaxLengthProperty);
        set => SetValue(MaxLengthProperty, value);
    }

    private const double Band = 8.5;

    protected override void Build(double width, double height)
    {
        // Drip length is capped at the layer height. The gradient uses absolute mapping, so its
        // stops span exactly that length rather than the shape's own bounds.
        var length = Math.Min(MaxLength, height);
        var wet = Freeze(new LinearGradientBrush
        {
            MappingMode = BrushMappingMode.Absolute,
            StartPoint = new Point(0, 0),
            EndPoint = new Point(0, length),
            GradientStops = new GradientStopCollection
            {
                new(EventHorrorArt.BloodDeep, 0),
                new(Color.FromRgb(0x7E, 0x08, 0x12), 0.14),
                new(EventHorrorArt.Blood, 0.55),
                new(Color.FromRgb(0x72, 0x06, 0x10), 1),
            },
        });
        var sheen = Solid(Color.FromRgb(0xFF, 0xD8, 0xD4), 85);
        var wetness = Freeze(new DropShadowEffect
        {
            Color = Colors.Black,
            Direction = 270,
            ShadowDepth = 2.5,
            BlurRadius = 7,
            Opacity = 0.75,
        });

        // The jitter draws below come before the per-drip thickness draws, so reordering the calls
        // changes every layout for a given seed.
        var random = new Random(Seed);
        var names = new List<double>();
        // Widths over 1200 get three drips, others two, and each fraction is jittered by up to
        // ±0.03 of the width. Example: width 1000, fraction 0.27, draw 0.8 gives 1000 × (0.27 +
        // 0.018) = 288.
        foreach (var fraction in width > 1200 ? new[] { 0.16, 0.55, 0.86 } : new[] { 0.27, 0.71 })
            names.Add(width * (fraction + ((random.NextDouble() - 0.5) * 0.06)));
        // Each drip position is passed to `PlanDrips` as an (x − 12, x + 12) pair.
        var (glisten, highlight) = EventHorrorArt.BloodBand(
            EventHorrorArt.PlanDrips(Seed, width, Band, length,
                names.Select(x => (x - 12, x + 12)).ToList()),
            width, Band, Seed);

        var strip = new Path { Data = glisten, Fill = wet, Effect = wetness };
        Put(strip, 0, 0);
        Put(Shape(highlight, sheen), 0, 0);

        for (var index = 0; index < names.Count; index++)
        {
            var drip = 3.2 + (random.NextDouble() * 1.4);
            var band = drip * 1.35;
            var moving = length * 0.32;
            // `peak` is the ScaleY at full stretch, scaled about y = `Band`, so a span of `moving`
            // reaches `length` minus room for the drop (1.7 × band) and one unit. Example: length
            // 56 and drip 4 give band 5.4 and moving 17.92, so peak = (56 − 8.5 − 9.18 − 1) /
            // 17.92 ≈ 2.08.
            var peak = (length - Band - (1.7 * band) - 1) / moving;
            var set = EventHorrorArt.GrowingDrip(names[index], Band, drip, moving, band);
            var scale = new ScaleTransform(1, 1, names[index], Band);
            var slide = new TranslateTransform();
            var map = new Path { Data = set.Root, Fill = wet, RenderTransform = scale, Effect = wetness };
            Put(map, 0, 0);
            var group = new Canvas { RenderTransform = slide };
            group.Children.Add(new Path { Data = set.Drop, Fill = wet, Effect = wetness });
            group.Children.Add(Shape(set.Shine, sheen));
            Put(group, 0, 0);
            // Each drip has its own period and start, so they never pulse together. Example: index
            // 1 runs 6.5 s each way after a 1.7 s delay.
            var duration = 5.2 + (index * 1.3);
            var delay = index * 1.7;
            Loop(scale, ScaleTransform.ScaleYProperty, 1, peak, duration, delay);
            // The slide equals the extra length that `moving` gains when scaled from 1 to `peak`.
            // Because both animations share the same duration and delay, the drop stays at the
            // stretched tip.
            Loop(slide, TranslateTransform.YProperty, 0, moving * (peak - 1), duration, delay);
        }
    }
}
