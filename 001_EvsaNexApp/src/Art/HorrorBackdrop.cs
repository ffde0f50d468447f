/*
 * Paints a full-window scene around a centred column of at most 1000 units. It draws a vertical
 * wash, a moon with craters and bats laid out in moon-radius units, a drifting fog canvas, and
 * mirrored tree silhouettes at both edges. When each side margin is at least 70 it adds a cobweb,
 * a two-layer hand and two pulsing eye pairs. `Put` adds elements in painting order, so later
 * elements cover earlier ones. Every size comes from the width, the height and the computed
 * margin, which is why the base class rebuilds the scene on each resize.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace EvsaNex.App.Art;

/// <summary>
/// The shared art as one always-on backdrop: a blood-coloured wash deepening toward the
/// base, a pale moon with bats around it, drifting fog and dead trees at both sides; where
/// the margins are wide enough, a cobweb, a clawed hand and pulsing eyes are added
/// </summary>
public sealed class HorrorBackdrop : HorrorLayer
{
    public const double PageWidth = 1000;

    protected override void Build(double width, double height)
    {
        // Side margin outside the page column. Example: width 1400 gives (1400 − 1000) / 2 = 200,
        // while width 900 gives (900 − 868) / 2 = 16.
        var margin = Math.Max(0, (width - Math.Min(PageWidth, width - 32)) / 2);

        var wash = new Rectangle { Width = width, Height = height };
        wash.Fill = Freeze(new LinearGradientBrush(
            Color.FromArgb(0x00, 0x3A, 0x0A, 0x1E),
            Color.FromArgb(0x8C, 0x3A, 0x0A, 0x1E),
            new Point(0, 0), new Point(0, 1)));
        Put(wash, 0, 0);

        // The sky: everything is placed in moon-radius units around the moon's centre.
        var deep = Color.FromRgb(0x03, 0x01, 0x05);
        // `scale` is the moon radius: 5.5% of the height clamped to 30..90. Example: height 800
        // gives 44.
        var scale = Math.Clamp(height * 0.055, 30, 90);
        // The moon centre sits at least 2.2 radii from the left edge, or at 42% of the margin when
        // that is larger. Example: radius 44 and margin 200 give max(96.8, 84) = 96.8.
        var moveX = Math.Max(scale * 2.2, margin * 0.42);
        var moveY = height * 0.18;

        double X(double unitsX) => moveX + (unitsX * scale);
        double Y(double unitsY) => moveY + (unitsY * scale);

        // The moon: a wide haze, a softer glow, the disc and a few shaded craters
        var aureole = new Ellipse { Width = scale * 7, Height = scale * 7 };
        // Each moon layer is offset by half its own diameter, so all three share the centre (X(0),
        // Y(0)).
        aureole.Fill = Halo(Color.FromRgb(0xC8, 0xC0, 0xE0), 0x2E);
        Put(aureole, X(0) - (scale * 3.5), Y(0) - (scale * 3.5));
        var wane = new Ellipse { Width = scale * 2.9, Height = scale * 2.9 };
        wane.Fill = Halo(Color.FromRgb(0xE8, 0xE2, 0xF0), 0x55);
        Put(wane, X(0) - (scale * 1.45), Y(0) - (scale * 1.45));
        var disc = new Ellipse { Width = scale * 2, Height = scale * 2 };
        disc.Fill = Freeze(new RadialGradientBrush(
            Color.FromRgb(0xF0, 0xEC, 0xF2), Color.FromRgb(0xB4, 0xAC, 0xC2))
        {
            GradientOrigin = new Point(0.4, 0.38),
        });
        Put(disc, X(0) - scale, Y(0) - scale);

        // `backing` is a crater's radius in moon radii. Subtracting it centres each crater on its
        // (x, y) offset.
        foreach (var (x, y, backing) in new[]
        {
            (-0.32, -0.18, 0.2), (0.22, 0.25, 0.14), (0.05, -0.42, 0.1), (-0.12, 0.38, 0.12),
        })
        {
            var occluding = new Ellipse { Width = scale * backing * 2, Height = scale * backing * 2 };
            occluding.Fill = Halo(Color.FromRgb(0x7A, 0x72, 0x8A), 0x50);
            Put(occluding, X(0) + (x * scale) - (scale * backing), Y(0) + (y * scale) - (scale * backing));
        }

        // Bats of several sizes scattered around the moon
        foreach (var (x, y, size) in new[]
        {
            (-1.6, -0.5, 1.1), (0.2, -0.3, 0.8), (1.5, 0.7, 0.7), (2.6, -1.3, 0.55), (-0.6, 1.6, 0.6),
        })
        {
            var bat = HalloweenArt.Bat();
            var bigness = scale * size;
            // Bat size scales with the moon. Half the bat size is subtracted from x only, so y
            // gives the top edge rather than the centre.
            Put(HalloweenArt.Place(bat, bigness, 0, 0), X(0) + (x * scale) - (bigness / 2), Y(0) + (y * scale));
        }

        // Fog puffs along the lower page, drifting sideways together under one transform
        var fog = new Canvas();
        HorrorPlateDecor.AddFog(fog, Color.FromRgb(0xB8, 0xAC, 0xCC), width, height, 48);
        var drift = new TranslateTransform();
        fog.RenderTransform = drift;
        Put(fog, 0, 0);
        // The whole fog canvas slides left by 30% of the width over 46 s, then back.
        Loop(drift, TranslateTransform.XProperty, 0, -width * 0.3, 46);

        // Trees fill the lower 46% of the height and are placed at the top of that band. Their
        // span is the margin plus 140, but never less than 360.
        var ground = height * 0.46;
        var span = Math.Max(margin + 140, 360);
        var left = EventHorrorArt.DeadTrees(5, span, ground, new[]
        {
            (span * 0.3, 0.95, -0.08), (span * 0.72, 0.62, 0.12),
        });
        Put(Shape(left, Solid(deep)), 0, height - ground);
        var right = Shape(EventHorrorArt.DeadTrees(9, span, ground, new[]
        {
            (span * 0.35, 0.7, -0.1), (span * 0.68, 1.0, 0.06),
        }), Solid(deep));
        // Flipping with ScaleX −1 and placing at x = width mirrors the right trees leftward from
        // the right edge. The cobweb below uses the same trick.
        right.RenderTransform = new ScaleTransform(-1, 1);
        Put(right, width, height - ground);

        // With narrow margins the scene stops here, after the wash, moon, bats, fog and trees.
        if (margin < 70) return;
        // The cobweb size is bounded by 90% of the margin and 30% of the height.
        var veil = Math.Min(margin * 0.9, height * 0.3);
        var cobweb = Shape(EventHorrorArt.Cobweb(23, veil), null,
            Solid(EventHorrorArt.Bone, 92), 1.1);
        cobweb.RenderTransform = new ScaleTransform(-1, 1);
        Put(cobweb, width, 0);

        // A margin of 190 gives scale 1, and the scale caps at 1.4 from a margin of 266 upward.
        var artScale = Math.Min(1.4, margin / 190d);
        var hand = EventHorrorArt.Claws();
        var handX = margin * 0.5 - (60 * artScale);
        var handY = height * 0.42;
        // An offset copy is drawn first, 2 units down and right, so the main hand painted next
        // sits on top of it.
        Put(new Path
        {
            Data = hand,
            Fill = Solid(EventHorrorArt.Bone, 38),
            RenderTransform = new ScaleTransform(artScale, artScale),
        }, handX + 2, handY + 2);
        Put(new Path
        {
            Data = hand,
            Fill = Solid(Color.FromRgb(0x6A, 0x06, 0x10), 216),
            RenderTransform = new ScaleTransform(artScale, artScale),
        }, handX, handY);

        // The right pair is larger and higher. The left pair starts 2.1 s later, so the two pulse
        // out of phase.
        Eyes(width - (margin * 0.5), height * 0.47, Math.Min(1.3, margin / 200d), 0);
        Eyes(margin * 0.62, height * 0.7, Math.Min(0.85, margin / 300d), 2.1);
    }

    /// <summary>
    /// The pair is built around the canvas origin: a glow ellipse centred on (0, 0) and eyes at x
    /// −38 and 8. Scaling about that origin and placing it at the centre point keeps the pair
    /// roughly centred there while its opacity loops from 0.55 to 1.
    /// </summary>
    private void Eyes(double centreX, double centreY, double scale, double delay)
    {
        var pair = new Canvas { RenderTransform = new ScaleTransform(scale, scale) };
        var iris = Freeze(new RadialGradientBrush(
            Color.FromRgb(0xFF, 0xD3, 0x6B), Color.FromRgb(0xE0, 0x2A, 0x0E))
        {
            GradientOrigin = new Point(0.5, 0.45),
        });
        var glow = new Ellipse { Width = 120, Height = 56, Fill = Halo(Color.FromRgb(0xFF, 0x3A, 0x1A), 0x4A) };
        Canvas.SetLeft(glow, -60);
        Canvas.SetTop(glow, -28);
        pair.Children.Add(glow);
        foreach (var (x, rim) in new[] { (-38.0, true), (8.0, false) })
        {
            var (shape, pupil) = EventHorrorArt.Eye(rim);
            var group = new Canvas();
            group.Children.Add(Shape(shape, iris));
            group.Children.Add(Shape(pupil, Solid(Color.FromRgb(0x14, 0x02, 0x04))));
            Canvas.SetLeft(group, x);
            Canvas.SetTop(group, -8);
            pair.Children.Add(group);
        }
        Put(pair, centreX, centreY);
        Loop(pair, OpacityProperty, 0.55, 1, 4.6, delay);
    }
}
