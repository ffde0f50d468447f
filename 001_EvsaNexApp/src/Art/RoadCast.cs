/*
 * Builds small WPF vector figures: a word bubble, a smoke or steam puff, a starburst, a moose and
 * a tow rig. Each is assembled from shapes placed on a Canvas, or stacked in a StackPanel, and
 * returned for the caller to position. Hit testing is switched off on every returned root, so the
 * figures never catch mouse input. Some brushes come from application resources through
 * Application.Current, so those keys must exist before any method runs. Moose and TowGear also
 * hand back, through out parameters, the transforms or shape a caller can animate.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace EvsaNex.App.Art;

/// <summary>
/// Vector-native cast: the bubbles, exhaust puffs, the moose and the tow rig's
/// cab-light — generic parts the Story surface dresses its frames with. Some colours resolve from
/// the application resources, the rest are fixed brushes built by <see cref="Solid"/>.
/// </summary>
public static class RoadCast
{
  /// <summary>A glowing amber word-bubble pinned by its tail.</summary>
  public static FrameworkElement Bubble(string text, bool tailOnLeft)
  {
    var bubble = new Border
    {
      Background = (Brush)Application.Current.FindResource("TextBrush"),
      Padding = new(8, 1, 8, 3),
      Child = new TextBlock
      {
        Text = text,
        FontFamily = (System.Windows.Media.FontFamily)Application.Current.FindResource("DisplayFont"),
        FontWeight = FontWeights.SemiBold,
        FontSize = 14.5,
        Foreground = (Brush)Application.Current.FindResource("NightDeepBrush"),
      },
    };
    // The tail is an 11-wide, 7-tall triangle whose tip sits near the chosen side (x 2 or x 9). It
    // reuses the bubble's brush so both parts match, and its -0.5 top margin tucks it slightly
    // under the bubble's bottom edge.
    var tail = new Polygon
    {
      Points = tailOnLeft ? [new(0, 0), new(11, 0), new(2, 7)] : [new(0, 0), new(11, 0), new(9, 7)],
      Fill = bubble.Background,
      HorizontalAlignment = tailOnLeft ? HorizontalAlignment.Left : HorizontalAlignment.Right,
      Margin = new(9, -0.5, 9, 0),
    };
    var dock = new StackPanel { IsHitTestVisible = false };
    dock.Children.Add(bubble);
    dock.Children.Add(tail);
    // Measuring against infinite space gives the returned panel a DesiredSize before it enters any
    // layout, so a caller can size or offset it straight away.
    dock.Measure(new(double.PositiveInfinity, double.PositiveInfinity));
    return dock;
  }

  /// <summary>A smoke / steam puff: four overlapping blobs.</summary>
  public static Canvas Puff(bool isSmoke)
  {
    // Smoke is a darker blue-grey at alpha 192, and steam a paler grey at alpha 176, so
    // overlapping blobs build up denser patches.
    var colour = isSmoke ? Color.FromArgb(192, 58, 69, 92) : Color.FromArgb(176, 169, 182, 204);
    // The transform origin (0.5, 0.8) puts the pivot for scaling or rotating at (20, 20.8), near
    // the bottom centre of the 40x26 canvas.
    var canvas = new Canvas { Width = 40, Height = 26, IsHitTestVisible = false, RenderTransformOrigin = new(0.5, 0.8) };
    foreach (var (x, y, d) in new List<(double X, double Y, double D)>
             {
               (2, 10, 14),
               (12, 2, 18),
               (24, 8, 15),
               (15, 12, 13)
             })
    {
      var blob = new Ellipse { Width = d, Height = d, Fill = new SolidColorBrush(colour) };
      Canvas.SetLeft(blob, x);
      Canvas.SetTop(blob, y);
      canvas.Children.Add(blob);
    }

    return canvas;
  }

  /// <summary>The clutch-bang starburst — sodium rays flaring around a bright core.</summary>
  public static Canvas Spark()
  {
    var canvas = new Canvas { Width = 24, Height = 24, IsHitTestVisible = false, RenderTransformOrigin = new(0.5, 0.5) };
    var points = new PointCollection();
    // The loop makes 16 vertices at 22.5° steps around (12,12), alternating radius 12 and 4.5,
    // which gives eight rays. For example, i=0 gives (24,12) and i=1 gives about (16.16,13.72).
    for (var i = 0; i < 16; i++)
    {
      var rx = i % 2 == 0 ? 12.0 : 4.5;
      var angle = i * Math.PI / 8;
      points.Add(new(12 + (rx * Math.Cos(angle)), 12 + (rx * Math.Sin(angle))));
    }

    canvas.Children.Add(new Polygon { Points = points, Fill = (Brush)Application.Current.FindResource("SodiumBrush") });
    // A margin of 8.5 places the 7x7 core at 8.5..15.5, centring it on 12 like the rays.
    canvas.Children.Add(new Ellipse { Width = 7, Height = 7, Fill = Solid(255, 249, 236), Margin = new(8.5) });
    return canvas;
  }

  public static Canvas Moose(out RotateTransform[] legs)
  {
    var canvas = new Canvas { Width = 110, Height = 96, IsHitTestVisible = false };
    var hide = Solid(74, 52, 40);
    var dark = Solid(46, 33, 26);
    legs = new RotateTransform[4];

    // Four legs, each in its own canvas swung by a rotate transform about its top.
    (double X, SolidColorBrush Fill)[] defs = [(18, dark), (64, dark), (26, hide), (72, hide)];
    for (var i = 0; i < defs.Length; i++)
    {
      var legX = defs[i].X;
      var legFill = defs[i].Fill;
      // Each leg pivots about its top centre. For the first leg, x=18 gives a pivot of (21,58).
      legs[i] = new(0, legX + 3, 58);
      // Wrapping each leg in its own canvas means the rotation moves only that leg.
      var col = new Canvas { RenderTransform = legs[i] };
      var lower = new Rectangle { Width = 6, Height = 38, Fill = legFill };
      Put(col, lower, legX, 58);
      canvas.Children.Add(col);

      // Because the body is inserted after index 1, legs 0 and 1 (dark) sit behind it while legs 2
      // and 3 (hide) are added later and overlap it. The out array keeps this same order.
      if (i == 1)
      {
        // Body, head, snout, eye and antlers are drawn over the far pair of legs.
        var bodyShape = new Polygon
        {
          Points =
          [
            new(12, 44),
            new(14, 34),
            new(30, 28),
            new(58, 26),
            new(70, 20),
            new(80, 30),
            new(84, 46),
            new(76, 64),
            new(18, 64)
          ],
          Fill = hide
        };
        Put(canvas, bodyShape, 0, 0);
        var head = new Polygon { Points = [new(78, 30), new(90, 26), new(104, 34), new(108, 44), new(100, 48), new(90, 44), new(84, 46)], Fill = hide };
        Put(canvas, head, 0, 0);
        var snout = new Polygon { Points = [new(86, 44), new(90, 54), new(94, 46)], Fill = dark };
        Put(canvas, snout, 0, 0);
        var eye = new Ellipse { Width = 3.4, Height = 3.4, Fill = Solid(6, 11, 22) };
        Put(canvas, eye, 94, 32);
        var antlers = new Polygon
        {
          Points =
          [
            new(84, 24),
            new(72, 12),
            new(70, 2),
            new(76, 8),
            new(78, 0),
            new(82, 9),
            new(86, 2),
            new(88, 14),
            new(94, 6),
            new(92, 20),
            new(88, 26)
          ],
          Fill = Solid(201, 167, 122)
        };
        Put(canvas, antlers, 0, 0);
      }
    }

    return canvas;
  }

  public static Canvas TowGear(out Shape beacon)
  {
    var canvas = new Canvas { Width = 308, Height = 140, IsHitTestVisible = false };
    var steel = Solid(141, 153, 170);

    // The arm runs from about (106,100) down-left to (9,60), and the cable hangs from x 7 between
    // y 62 and y 96, where the hook begins.
    var arm = new Polygon { Points = [new(104, 104), new(108, 96), new(12, 56), new(6, 64)], Fill = Solid(92, 104, 122) };
    Put(canvas, arm, 0, 0);
    var cable = new Rectangle { Width = 2, Height = 34, Fill = steel };
    Put(canvas, cable, 7, 62);

    var hook = new Polygon { Points = [new(4, 96), new(12, 96), new(12, 100), new(6, 100), new(6, 104), new(2, 100)], Fill = steel };
    Put(canvas, hook, 0, 0);
    var plate = new Rectangle { Width = 40, Height = 5, Fill = Solid(36, 45, 64) };
    // At x=-26 the plate extends past the canvas's left edge. A Canvas does not clip its children
    // by default, so that part is still drawn.
    Put(canvas, plate, -26, 104);

    // The light: a warm glow behind the cab, with the beacon lamp on top of it.
    var warmth = new Ellipse
    {
      Width = 34,
      Height = 34,
      Fill = new RadialGradientBrush(Color.FromArgb(176, 255, 178, 63), Color.FromArgb(0, 255, 178, 63))
    };
    // The 34-wide glow, centred near (137,9), fades from alpha 176 to transparent. The 14x6 beacon
    // placed next is centred at (137,8), so it sits on the glow.
    Put(canvas, warmth, 120, -8);
    beacon = new Rectangle { Width = 14, Height = 6, Fill = (Brush)Application.Current.FindResource("SodiumBrush") };
    Put(canvas, beacon, 130, 5);
    return canvas;
  }

  /// <summary>
  /// Each call returns a new, fully opaque brush.
  /// </summary>
  internal static SolidColorBrush Solid(byte red, byte green, byte blue) => new(Color.FromRgb(red, green, blue));

  private static void Put(Canvas canvas, UIElement element, double x, double y)
  {
    Canvas.SetLeft(element, x);
    Canvas.SetTop(element, y);
    canvas.Children.Add(element);
  }
}
