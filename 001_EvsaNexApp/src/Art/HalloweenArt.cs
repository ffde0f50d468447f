/*
 * Builds Halloween illustrations as WPF canvases made of paths and ellipses, each laid out in its
 * own fixed coordinate space. Every public factory creates a new canvas sized to its drawing and
 * fills it through the Shape, Disc, Halo and At helpers. Children paint in the order they are
 * added, so later shapes cover earlier ones. Pumpkin and EatingPumpkin share PumpkinBody. Place
 * then fits any of these canvases to a target width and position through its render transform.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace EvsaNex.App.Art;

/// <summary>
/// Illustrations vectorielles au thème d'Halloween : citrouille, fantôme, sorcière,
/// lune, bougie et chauve-souris.
/// </summary>
public static class HalloweenArt
{
    public static readonly Color PumpkinOrange = Color.FromRgb(0xFF, 0x8A, 0x1F);
    public static readonly Color PumpkinDeep = Color.FromRgb(0xE0, 0x62, 0x0A);
    public static readonly Color Glow = Color.FromRgb(0xFF, 0xD3, 0x6B);
    public static readonly Color Violet = Color.FromRgb(0x8E, 0x4D, 0xD6);
    public static readonly Color Ink = Color.FromRgb(0x0D, 0x05, 0x16);

    /// <summary>
    /// Each call creates its own brush, so no brush instance is shared between figures.
    /// </summary>
    private static SolidColorBrush Solid(Color color) => new(color);

    /// <summary>
    /// The data string uses the WPF path markup syntax. A null fill with a stroke draws an outline
    /// only, as the pumpkin ribs do.
    /// </summary>
    private static Path Shape(string data, Brush? fill, Brush? stroke = null, double thickness = 0)
        => new()
        {
            Data = Geometry.Parse(data),
            Fill = fill,
            Stroke = stroke,
            StrokeThickness = thickness,
            StrokeLineJoin = PenLineJoin.Round,
        };

    /// <summary>
    /// The shapes are added at (0,0), so their path coordinates are read directly as canvas
    /// coordinates.
    /// </summary>
    private static void At(Canvas canvas, UIElement element, double left, double top)
    {
        Canvas.SetLeft(element, left);
        Canvas.SetTop(element, top);
        canvas.Children.Add(element);
    }

    private static Ellipse Disc(double width, double height, Brush fill)
        => new() { Width = width, Height = height, Fill = fill };

    /// <summary>
    /// A radial bloom fading from the colour at the given alpha to transparent.
    /// </summary>
    private static RadialGradientBrush Halo(Color color, byte alpha) => new(Color.FromArgb(alpha, color.R, color.G, color.B), Color.FromArgb(0, color.R, color.G, color.B));

    /// <summary>
    /// The stem is drawn first and the lobes cover its base. The side lobes span x 4 to 56 and 44
    /// to 96, and the central lobe spans x 26 to 74 and is drawn over them. The angle of 90 runs
    /// the gradient from top to bottom.
    /// </summary>
    private static void PumpkinBody(Canvas canvas)
    {
        At(canvas, Shape("M45,18 Q46,6 56,2 L61,7 Q55,11 55,19 Z", Solid(Color.FromRgb(0x4E, 0x7A, 0x2B))), 0, 0);
        At(canvas, Disc(52, 64, Solid(PumpkinDeep)), 4, 22);
        At(canvas, Disc(52, 64, Solid(PumpkinDeep)), 44, 22);
        At(canvas, Disc(48, 70, new LinearGradientBrush(Color.FromRgb(0xFF, 0xA2, 0x3A), PumpkinOrange, 90)), 26, 19);

        // The ribs between the lobes, in a darker orange.
        At(canvas, Shape("M38,24 Q31,54 38,86 M62,24 Q69,54 62,86", null, Solid(Color.FromRgb(0xB9, 0x4A, 0x05)), 1.4), 0, 0);
    }

    public static Canvas Pumpkin(bool lit = true, bool glow = true)
    {
        var art = new Canvas { Width = 100, Height = 90 };

        // The halo only appears when the pumpkin is both lit and glowing. A 150 × 120 disc at
        // (-25, -15) has its centre at (50, 45), the middle of the 100 × 90 canvas. An alpha of
        // 102 gives about 40% opacity at the centre.
        if (glow && lit)
        {
            At(art, Disc(150, 120, Halo(PumpkinOrange, 102)), -25, -15);
        }

        PumpkinBody(art);

        // The eyes, nose and mouth share one brush. When unlit they are dark purple, so the
        // carving reads as holes.
        var face = Solid(lit ? Glow : Color.FromRgb(0x2A, 0x0F, 0x3A));
        At(art, Shape("M29,48 L42,48 L35.5,34 Z M58,48 L71,48 L64.5,34 Z M46,56 L54,56 L50,48 Z", face), 0, 0);
        At(art, Shape("M25,62 L34,60 L40,69 L46,61 L54,61 L60,69 L66,60 L75,62 Q71,83 50,85 Q29,83 25,62 Z", face), 0, 0);

        return art;
    }

    /// <summary>
    /// A pumpkin whose mouth opens and closes: animate the <c>ScaleY</c> of
    /// <c>mouth</c>, which scales the mouth about its top edge.
    /// </summary>
    public static Canvas EatingPumpkin(out ScaleTransform mouth)
    {
        var art = new Canvas { Width = 100, Height = 90 };

        // A warm puddle of light where the fruit sits.
        At(art, Disc(150, 120, Halo(PumpkinOrange, 85)), -25, -15);

        PumpkinBody(art);

        // The eyes keep glowing while the mouth grows.
        At(art, Shape("M27,46 L42,46 L34,32 Z M58,46 L73,46 L66,32 Z", Solid(Glow)), 0, 0);

        // The mouth is scaled about y = 56. The group moves that edge to the origin, applies the
        // caller's ScaleY and moves it back. With ScaleY at 0.5, the chin at y = 88 is drawn at 56
        // + 32 × 0.5 = 72. Reordering the children would move the pivot.
        mouth = new ScaleTransform(1, 1);
        var hole = new Canvas();
        var g = new TransformGroup();
        g.Children.Add(new TranslateTransform(0, -56));
        g.Children.Add(mouth);
        g.Children.Add(new TranslateTransform(0, 56));
        hole.RenderTransform = g;
        // The dark hole is added before the teeth so the teeth paint over it. Both begin at y =
        // 56, so they scale together.
        hole.Children.Add(Shape("M24,56 L76,56 Q74,86 50,88 Q26,86 24,56 Z", Solid(Ink)));
        hole.Children.Add(Shape("M30,56 L36,67 L42,56 Z M44,56 L50,68 L56,56 Z M58,56 L64,67 L70,56 Z", Solid(Glow)));
        At(art, hole, 0, 0);

        return art;
    }

    public static Canvas Ghost()
    {
        var art = new Canvas { Width = 60, Height = 80 };
        // The 110 × 130 halo at (-25, -25) is centred on (30, 40), the middle of the 60 × 80
        // ghost.
        At(art, Disc(110, 130, Halo(Violet, 80)), -25, -25);

        // The sheet, with a zigzag hem.
        At(art, Shape("M30,2 C14,2 6,14 6,30 L6,70 L14,62 L22,74 L30,62 L38,74 L46,62 L54,70 L54,30 C54,14 46,2 30,2 Z",
            new LinearGradientBrush(Color.FromRgb(0xF6, 0xF2, 0xFF), Color.FromRgb(0xB9, 0xAE, 0xE4), 90)), 0, 0);

        // Two eyes and an open mouth.
        var face = Solid(Color.FromRgb(0x2A, 0x14, 0x48));
        At(art, Disc(7, 10, face), 18, 24);
        At(art, Disc(7, 10, face), 34, 24);
        At(art, Disc(9, 12, face), 26, 40);

        // Little arms sticking out on each side.
        At(art, Shape("M6,40 Q-4,44 -2,52 Q6,50 8,46 Z M54,40 Q64,44 62,52 Q54,50 52,46 Z", Solid(Color.FromRgb(0xD5, 0xCD, 0xF2))), 0, 0);
        return art;
    }

    public static Canvas Witch()
    {
        var art = new Canvas { Width = 150, Height = 90 };
        var fill = Solid(Color.FromRgb(0x2C, 0x16, 0x52));
        var edge = Solid(Color.FromRgb(0xB0, 0x8C, 0xF0));

        // The broomstick and its bristles.
        At(art, Shape("M30,62 L146,48 L146,53 L30,67 Z", fill, edge, 1.1), 0, 0);
        At(art, Shape("M34,60 L2,48 L-2,60 L3,74 L34,68 Z", fill, edge, 1.1), 0, 0);
        At(art, Shape("M30,63 L8,56 M30,65 L6,66 M30,67 L8,74", null, Solid(Color.FromRgb(0x3A, 0x1F, 0x5E)), 1.2), 0, 0);

        // The cape streaming behind, the body and the leg.
        At(art, Shape("M82,52 Q62,36 48,58 Q66,60 86,58 Z", fill, edge, 1.1), 0, 0);
        At(art, Shape("M80,52 Q86,30 102,32 L108,52 Z", fill, edge, 1.1), 0, 0);
        At(art, Shape("M96,52 L110,54 L118,68 L110,69 L104,60 Z", fill, edge, 1.1), 0, 0);

        // The head, the pointed hat and its orange band.
        var head = Disc(15, 15, fill);
        head.Stroke = edge;
        head.StrokeThickness = 1.1;
        At(art, head, 100, 18);
        At(art, Shape("M94,22 L124,17 L123,24 L96,27 Z", fill, edge, 1.1), 0, 0);
        // The hat tip reaches y = -6, which is above the canvas.
        At(art, Shape("M101,21 L116,19 Q114,8 122,-6 Q104,0 101,21 Z", fill, edge, 1.1), 0, 0);
        At(art, Shape("M101,21 L117,19 L116.5,15 L101.5,17 Z", Solid(PumpkinOrange)), 0, 0);

        return art;
    }

    public static Canvas Moon()
    {
        var art = new Canvas { Width = 300, Height = 300 };
        // The halo covers the whole 300 × 300 canvas. The 150 disc at (75, 75) puts the moon at
        // its centre.
        At(art, Disc(300, 300, Halo(PumpkinOrange, 64)), 0, 0);
        At(art, Disc(150, 150, new RadialGradientBrush(Color.FromRgb(0xFF, 0xEE, 0xC4), Color.FromRgb(0xF4, 0xB8, 0x5C))), 75, 75);

        // The seas, a little darker.
        var sea = Solid(Color.FromArgb(0x26, 0xB0, 0x6A, 0x20));
        At(art, Disc(30, 28, sea), 108, 100);
        At(art, Disc(18, 17, sea), 150, 140);
        At(art, Disc(22, 20, sea), 120, 158);
        return art;
    }

    public static Canvas Candle()
    {
        var art = new Canvas { Width = 20, Height = 60 };
        At(art, Shape("M4,24 L16,24 L16,58 L4,58 Z", Solid(Color.FromRgb(0xF1, 0xE4, 0xC8))), 0, 0);
        // The lighter drip shape covers the top of the candle body, between y 24 and 38.
        At(art, Shape("M4,24 L16,24 L16,28 Q13,34 12,28 Q11,38 8,30 Q6,32 4,28 Z", Solid(Color.FromRgb(0xFF, 0xF6, 0xE0))), 0, 0);
        // The wick stands on the wax top, from y 20 to 24.
        At(art, Shape("M9.5,24 L10.5,24 L10.5,20 L9.5,20 Z", Solid(Ink)), 0, 0);
        return art;
    }

    /// <summary>A candle flame, stretched to 20 × 26 units times <c>scale</c>.</summary>
    public static Path Flame(Brush fill, double scale = 1)
        => new()
        {
            Data = Geometry.Parse("M10,0 C17,9 16,18 10,25 C4,18 3,9 10,0 Z"),
            Fill = fill,
            Width = 20 * scale,
            Height = 26 * scale,
            Stretch = Stretch.Fill,
        };

    /// <summary>
    /// The gradient runs vertically, from pale yellow at the tip to orange at the base.
    /// </summary>
    public static Brush FlameBrush() => new LinearGradientBrush(Color.FromRgb(0xFF, 0xF0, 0xA8), PumpkinOrange, 90);

    public static Brush CandleHalo(byte alpha) => Halo(Color.FromRgb(0xFF, 0xB2, 0x3F), alpha);

    public static Canvas Bat()
    {
        var art = new Canvas { Width = 40, Height = 20 };
        At(art, Shape("M20,6 Q16,0 14,3 Q8,2 0,8 Q8,8 10,14 Q14,10 17,14 L20,18 L23,14 Q26,10 30,14 Q32,8 40,8 Q32,2 26,3 Q24,0 20,6 Z", Solid(Ink)), 0, 0);
        return art;
    }

    /// <summary>
    /// Scales the illustration to the given width and moves it to the given
    /// position through its render transform.
    /// </summary>
    public static T Place<T>(T art, double width, double left, double top) where T : Canvas
    {
        // The scale factor relies on the canvas Width that each factory sets. A 100-wide pumpkin
        // placed at width 44 gets a scale of 0.44 and a height of 39.6. Because the scale comes
        // before the translation in the group, left and top are in the parent's units. The
        // transform replaces any render transform already on the canvas, though the mouth
        // transform lives on an inner canvas and is kept.
        var scale = width / art.Width;
        art.RenderTransform = new TransformGroup
        {
            Children =
            {
                new ScaleTransform(scale, scale),
                new TranslateTransform(left, top),
            },
        };
        return art;
    }
}
