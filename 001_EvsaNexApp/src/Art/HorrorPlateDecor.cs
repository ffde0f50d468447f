/*
 * Decorates a panel interior, in paint order, with a pulsing gradient strip along the base, a
 * drifting fog canvas, a grain overlay, a radial vignette and a faint mirrored cobweb at the
 * top-right corner. Only the strip's opacity and the fog offset animate, both through the base
 * `Loop`. `AddFog` is shared with the backdrop, which passes its own colour and alpha.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace EvsaNex.App.Art;

/// <summary>
/// The panel interior: a blood film rising from below, drifting fog, film grain, a dark
/// vignette and a faint cobweb in the corner
/// </summary>
public sealed class HorrorPlateDecor : HorrorLayer
{
    protected override void Build(double width, double height)
    {
        // Blood film welling up along the base, always on.
        var film = new Rectangle
        {
            Width = width,
            Height = Math.Min(220, height * 0.3),
            Fill = Freeze(new LinearGradientBrush(
                Color.FromArgb(0x40, 0xB3, 0x10, 0x1A),
                Color.FromArgb(0x00, 0xB3, 0x10, 0x1A),
                new Point(0, 1), new Point(0, 0))),
            Opacity = 0.75,
        };
        // Strip height is min(220, 30% of height); for example, height 500 gives 150. The gradient
        // runs from (0, 1) to (0, 0), so it is strongest at the bottom edge.
        Put(film, 0, height - film.Height);
        // While running, opacity swings between 0.5 and 1. Once stopped, the animation is removed
        // and the set 0.75 applies again.
        Loop(film, OpacityProperty, 0.5, 1, 4.2);

        // Fog puffs along the lower part, drifting sideways together.
        var fog = new Canvas();
        var mist = Color.FromRgb(0xCF, 0xC4, 0xDA);
        Put(fog, 0, 0);
        AddFog(fog, mist, width, height, 26);
        var drift = new TranslateTransform();
        fog.RenderTransform = drift;
        Loop(drift, TranslateTransform.XProperty, 0, -width * 0.35, 38);

        var grain = new Rectangle
        {
            Width = width,
            Height = height,
            Fill = EventHorrorArt.Grain,
            Opacity = 0.55,
        };
        Put(grain, 0, 0);

        var vignette = new Rectangle { Width = width, Height = height };
        // Clear out to 58% of the radius, then dark at the rim. The edge midpoints sit at 0.5 /
        // 0.78 ≈ 0.64 of the radius, so the sides darken only slightly and the corners most.
        vignette.Fill = Freeze(new RadialGradientBrush
        {
            RadiusX = 0.78,
            RadiusY = 0.72,
            GradientStops = new GradientStopCollection
            {
                new(Color.FromArgb(0x00, 0, 0, 0), 0.58),
                new(Color.FromArgb(0xB8, 0, 0, 0), 1),
            },
        });
        Put(vignette, 0, 0);

        // Cobweb size is 20% of the width, capped at 170.
        var corner = Math.Min(170d, width * 0.2);
        var veil = Shape(EventHorrorArt.Cobweb(11, corner), null,
            Solid(EventHorrorArt.Bone, 255), 1);
        veil.Opacity = 0.1;
        veil.RenderTransform = new ScaleTransform(-1, 1);
        Put(veil, width, 0);
    }

    /// <summary>
    /// Six puffs, each 70% of the width, stepped 36% apart from −10%, so the row runs out to 2.4
    /// widths. A leftward drift of 30–35% therefore leaves no gap at the right. Even puffs are
    /// taller (28% at 74% height) and odd ones are shorter (20% at 82%). Example: index 3 sits at
    /// left 0.98w, top 0.82h.
    /// </summary>
    internal static void AddFog(Canvas fog, Color mist, double width, double height, byte alpha)
    {
        for (var index = 0; index < 6; index++)
        {
            var puff = Fog(width * 0.7, height * (index % 2 == 0 ? 0.28 : 0.2), mist, alpha);
            SetLeft(puff, (index * width * 0.36) - (width * 0.1));
            SetTop(puff, height * (index % 2 == 0 ? 0.74 : 0.82));
            fog.Children.Add(puff);
        }
    }
}
