using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace EvsaNex.App.Art;

/// <summary>
/// Banner scene: a fog layer across the whole banner, then moon, glow, bats and trees kept inside a
/// panel to the right of TextRoom.
/// </summary>
public sealed class HorrorBannerScene : HorrorLayer
{
    // The banner's left part holds the text and is kept clear of
    // illustration: only the background and fog fill the whole banner.
    public const double TextRoom = 770;

    protected override void Build(double width, double height)
    {
        // Fog gliding across the full banner, behind everything.
        var fog = new Canvas();
        HorrorPlateDecor.AddFog(fog, Color.FromRgb(0xCF, 0xC4, 0xDA), width, height * 1.5, 26);
        // The fog canvas is 1.5 times the banner height and is lifted by 0.45 of it, so its band
        // straddles the banner instead of starting at the top edge.
        var fogMove = new TranslateTransform(0, -height * 0.45);
        fog.RenderTransform = fogMove;
        Put(fog, 0, 0);
        // Slides the fog left by a quarter of the banner width over 40 units of Loop's duration;
        // width * 1.0 fog drawn from x = 0 leaves that quarter uncovered at the right end only
        // during the slide.
        Loop(fogMove, TranslateTransform.XProperty, 0, -width * 0.25, 40);

        // Width left for the art once the text column is reserved; for a 1000-wide banner this is
        // 230.
        var room = width - TextRoom;
        if (room < 160)
        {
            return; // a narrow panel has no room for the illustration
        }

        // Everything contained in a clipped panel cannot touch the text,
        // and the horizontal mask fades the art smoothly into the gradient.
        var art = new Canvas { Width = room, Height = height, ClipToBounds = true };
        art.OpacityMask = Freeze(new LinearGradientBrush
        {
            StartPoint = new Point(0, 0),
            EndPoint = new Point(1, 0),
            GradientStops = new GradientStopCollection
            {
                new GradientStop(Colors.Transparent, 0),
                new GradientStop(Colors.Black, System.Math.Min(0.4, 120 / room)),
                new GradientStop(Colors.Black, 1),
            },
        });
        Put(art, TextRoom, 0);

        var cx = room * 0.42;             // the centre of the moon
        // Moon radius unit, capped at 24; a 100-high banner gives 18.
        var step = System.Math.Min(24.0, height * 0.18);
        var horizon = height * 0.5;

        // A red glow and a pale moon, with bats flying around it.
        Add(art, new Ellipse { Width = room * 0.9, Height = height * 2.2, Fill = Halo(Color.FromRgb(0x8A, 0x10, 0x22), 102) },
            cx - room * 0.45, horizon - height * 1.1);
        Add(art, new Ellipse { Width = step * 6, Height = step * 6, Fill = Halo(Color.FromRgb(0xE8, 0xE2, 0xF0), 64) },
            cx - step * 3, horizon - step * 3);
        Add(art, new Ellipse { Width = step * 2, Height = step * 2, Fill = Freeze(new RadialGradientBrush(Color.FromRgb(0xF0, 0xEC, 0xF2), Color.FromRgb(0xB4, 0xAC, 0xC2)) { GradientOrigin = new Point(0.4, 0.38) }) },
            cx - step, horizon - step);
        (double dx, double dy, double scale)[] bats =
        [
            (-2.2, -0.9, 1.0), (1.8, -1.4, 0.75), (3.4, 0.2, 0.6),
        ];
        foreach (var (dx, dy, scale) in bats)
        {
            var bat = HalloweenArt.Bat();
            // A scale-1 bat spans 1.3 steps, about 31 units at step 24.
            var size = step * scale * 1.3;
            Add(art, HalloweenArt.Place(bat, size, 0, 0), cx + dx * step, horizon + dy * step);
        }

        // Trees are drawn last so they sit in front of the glow, moon and bats.
        Add(art, HorrorLayer.Shape(EventHorrorArt.DeadTrees(17, room, height, [(room * 0.18, 0.8, -0.1),
            (room * 0.60, 0.98, 0.05), (room * 0.86, 0.66, 0.14)]), Solid(Color.FromRgb(0x03, 0x01, 0x05), 255)), 0, 0);
    }

    private static void Add(Canvas canvas, UIElement element, double left, double top)
    {
        Canvas.SetLeft(element, left);
        Canvas.SetTop(element, top);
        canvas.Children.Add(element);
    }
}
