/*
 * Builds side-view car drawings as WPF Canvas objects from shapes placed at fixed coordinates.
 * Patrol and Civilian both start from Body, which lays down a shadow, the hull and two windows,
 * then add their own trim and finish with AddWheelsAndLamps, so wheels and lamps sit on top of the
 * body. Patrol also passes its beacon shapes back through the two lists, so the caller can change
 * them after the car is built.
 */
namespace EvsaNex.App.Art;

using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

public static class CarArt
{
    /// <summary>
    /// These set the Canvas size only; the shadow starts at x -10 and is 170 wide, and the beacon
    /// glows reach y -14, so parts of the drawing extend past these bounds.
    /// </summary>
    public const double Length = 150;
    public const double Height = 62;

    public static Canvas Patrol(List<Shape> redLamps, List<Shape> blueLamps)
    {
        var car = Body(Solid(26, 36, 56));
        Put(car, new Rectangle { Width = 78, Height = 13, Fill = Solid(233, 225, 210) }, 36, 31);
        // Needs a running Application that defines a DisplayFont resource, since FindResource
        // throws when the key is missing.
        Put(car, new TextBlock
        {
            Text = "POLICE", FontFamily = (FontFamily)Application.Current.FindResource("DisplayFont"),
            FontWeight = FontWeights.ExtraBold, FontSize = 12, Foreground = Solid(26, 36, 56)
        }, 55, 29.5);
        Put(car, new Rectangle { Width = 34, Height = 5, Fill = Solid(74, 87, 112) }, 58, 7);
        // Each beacon adds its glow and then its core to the given list, appending to whatever the
        // list already holds.
        foreach (var (x, color, lamps) in new (double X, Color Color, List<Shape> Lamps)[] { (58, Color.FromRgb(255, 75, 58), redLamps), (76, Color.FromRgb(79, 141, 255), blueLamps) })
        {
            var glow = new Ellipse
            {
                Width = 44, Height = 44,
                Fill = new RadialGradientBrush(Color.FromArgb(192, color.R, color.G, color.B), Color.FromArgb(0, color.R, color.G, color.B))
            };
            var core = new Rectangle { Width = 16, Height = 7, Fill = new SolidColorBrush(color) };
            // The -14 offset centres the glow over the core horizontally: for x 58 the glow spans
            // 44 to 88 and the core spans 58 to 74, both centred at 66.
            Put(car, glow, x - 14, -14);
            Put(car, core, x, 2);
            lamps.Add(glow);
            lamps.Add(core);
        }
        AddWheelsAndLamps(car);
        return car;
    }

    public static Canvas Civilian(Brush body)
    {
        var car = Body(body);
        Put(car, new Rectangle { Width = 108, Height = 3, Fill = new SolidColorBrush(Color.FromArgb(85, 255, 255, 255)) }, 14, 33);
        AddWheelsAndLamps(car);
        return car;
    }

    static Canvas Body(Brush body)
    {
        var car = new Canvas { Width = Length, Height = Height };
        Put(car, new Ellipse
        {
            Width = 170, Height = 12,
            Fill = new RadialGradientBrush(Color.FromArgb(160, 0, 0, 0), Color.FromArgb(0, 0, 0, 0))
        }, -10, 54);
        Put(car, new Polygon
        {
            Points = new PointCollection(new[] { new Point(4, 50), new Point(4, 32), new Point(30, 28), new Point(48, 12), new Point(98, 12), new Point(118, 28), new Point(146, 34), new Point(146, 50) }),
            Fill = body
        }, 0, 0);
        Put(car, new Polygon { Points = new PointCollection(new[] { new Point(52, 16), new Point(72, 16), new Point(72, 28), new Point(38, 28) }), Fill = Solid(20, 35, 61) }, 0, 0);
        Put(car, new Polygon { Points = new PointCollection(new[] { new Point(77, 16), new Point(96, 16), new Point(110, 28), new Point(77, 28) }), Fill = Solid(20, 35, 61) }, 0, 0);
        return car;
    }

    static void AddWheelsAndLamps(Canvas car)
    {
        Put(car, new Ellipse { Width = 8, Height = 6, Fill = Solid(255, 249, 236) }, 140, 36);
        Put(car, new Rectangle { Width = 5, Height = 6, Fill = Solid(255, 75, 58) }, 3, 36);
        // The hub offset of 7.5 centres it in the wheel, because 7.5 plus half of 11 equals half
        // of 26.
        foreach (var x in new double[] { 20, 108 })
        {
            Put(car, new Ellipse { Width = 26, Height = 26, Fill = Solid(18, 23, 34), Stroke = Solid(74, 87, 112), StrokeThickness = 1.6 }, x, 36);
            Put(car, new Ellipse { Width = 11, Height = 11, Fill = Solid(141, 153, 170) }, x + 7.5, 43.5);
        }
    }

    /// <summary>
    /// Children are drawn in the order they are added, so later calls to Put paint over earlier
    /// ones.
    /// </summary>
    static void Put(Canvas car, UIElement element, double x, double y)
    {
        Canvas.SetLeft(element, x);
        Canvas.SetTop(element, y);
        car.Children.Add(element);
    }

    static SolidColorBrush Solid(byte red, byte green, byte blue) => new SolidColorBrush(Color.FromRgb(red, green, blue));
}
