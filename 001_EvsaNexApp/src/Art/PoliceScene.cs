/*
 * Builds and plays a short WPF scene in which a patrol car drives in from the left with flashing
 * red and blue lamps, a driver figure appears beside it and walks toward a police station, and
 * then a face fades into the station window. Play first calls Build, which recreates every child
 * and stores the car, driver, face and lamp elements in fields; the animation steps then target
 * those fields. When Motion.Enabled is false, Play sets the final positions and opacities directly
 * instead of animating. Stop removes the transform animations and all children.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace EvsaNex.App.Art;

public sealed class PoliceScene : Canvas
{
    /// <summary>
    /// Ground below equals this height, so shapes placed at Ground minus their height stand on the
    /// canvas's bottom edge.
    /// </summary>
    public const double SceneHeight = 300;
    /// <summary>
    /// Each lamp's flash repeats for this whole span.
    /// </summary>
    public static readonly TimeSpan Duration = TimeSpan.FromSeconds(5.4);

    private const double StationWidth = 330;
    private const double StationHeight = 176;
    private const double CarLength = 150;
    private const double Ground = 300;

    /// <summary>
    /// These two transforms are kept across rebuilds and attached as RenderTransform in Build, so
    /// Play and Stop can animate or reset them directly.
    /// </summary>
    private readonly TranslateTransform _carTravel = new();
    private readonly TranslateTransform _walk = new();
    /// <summary>
    /// CarArt.Patrol fills these lists when Build creates the car, and Build clears them first so
    /// lamps from an earlier build do not pile up.
    /// </summary>
    private readonly List<Shape> _redLamps = [];
    private readonly List<Shape> _blueLamps = [];
    private Canvas _car = null!;
    private Canvas _driver = null!;
    private FrameworkElement _face = null!;
    private TruckArt _truck = null!;

    public PoliceScene()
    {
        Height = SceneHeight;
        IsHitTestVisible = false;
    }

    public void Play(double width)
    {
        Build(width);

        // Example: width 1000 gives station max(520, 560) = 560, carStop 560 - 150 - 96 = 314 and
        // walkEnd 622.
        var station = StationX(width);
        var carStop = station - CarLength - 96;
        var walkEnd = station + 62;

        if (!Motion.Enabled)
        {
            _carTravel.X = carStop;
            _driver.Opacity = 0;
            _face.Opacity = 1;
            return;
        }

        _carTravel.BeginAnimation(TranslateTransform.XProperty,
            Motion.Tween(-190, carStop, Seconds(1.50), Motion.Out));

        // Blue starts 0.16 s later, which is half of the 0.32 s cycle, so the two colours
        // alternate.
        foreach (var (lamps, begin) in new[] { (_redLamps, 0d), (_blueLamps, 0.16) })
        {
            foreach (var lamp in lamps)
            {
                var flash = new DoubleAnimationUsingKeyFrames
                {
                    Duration = Seconds(0.32),
                    RepeatBehavior = new RepeatBehavior(Duration),
                    BeginTime = Seconds(begin)
                };
                // Each cycle holds full opacity for its first half, then 0.15 for the second half.
                flash.KeyFrames.Add(new DiscreteDoubleKeyFrame(1, KeyTime.FromPercent(0)));
                flash.KeyFrames.Add(new DiscreteDoubleKeyFrame(0.15, KeyTime.FromPercent(0.5)));
                lamp.BeginAnimation(OpacityProperty, flash);
            }
        }

        // The driver stays hidden until 1.7 s, fades in by 1.9 s, stays visible until 3.7 s and is
        // gone by 3.95 s.
        var reveal = new DoubleAnimationUsingKeyFrames { Duration = Seconds(4.0) };
        reveal.KeyFrames.Add(new DiscreteDoubleKeyFrame(0, KeyTime.FromTimeSpan(Seconds(0))));
        reveal.KeyFrames.Add(new LinearDoubleKeyFrame(0, KeyTime.FromTimeSpan(Seconds(1.7))));
        reveal.KeyFrames.Add(new LinearDoubleKeyFrame(1, KeyTime.FromTimeSpan(Seconds(1.9))));
        reveal.KeyFrames.Add(new LinearDoubleKeyFrame(1, KeyTime.FromTimeSpan(Seconds(3.7))));
        reveal.KeyFrames.Add(new LinearDoubleKeyFrame(0, KeyTime.FromTimeSpan(Seconds(3.95))));
        _driver.BeginAnimation(OpacityProperty, reveal);

        // The base X is set before the delayed tween, so during the 1.8 s wait the driver sits at
        // the car's front end. With carStop 314, that is 454.
        _walk.X = carStop + CarLength - 10;
        _walk.BeginAnimation(TranslateTransform.XProperty,
            Motion.Tween(carStop + CarLength - 10, walkEnd, Seconds(1.90), Motion.In, Seconds(1.8)));
        // One up-and-down bob takes 0.38 s because of AutoReverse, and it repeats for the same 1.9
        // s as the walk tween.
        var step = new DoubleAnimation(0, -3, Seconds(0.19))
        {
            AutoReverse = true,
            RepeatBehavior = new RepeatBehavior(Seconds(1.9)),
            BeginTime = Seconds(1.8)
        };
        _walk.BeginAnimation(TranslateTransform.YProperty, step);

        // The face appears from 4.1 s, after the driver has faded out at 3.95 s.
        _face.Opacity = 0;
        _face.BeginAnimation(OpacityProperty, Motion.Tween(0, 1, Seconds(0.30), Motion.Out, Seconds(4.1)));
    }

    /// <summary>
    /// Only the reused transforms need their animations removed here; all other animations run on
    /// elements that Children.Clear discards.
    /// </summary>
    public void Stop()
    {
        _carTravel.BeginAnimation(TranslateTransform.XProperty, null);
        _walk.BeginAnimation(TranslateTransform.XProperty, null);
        _walk.BeginAnimation(TranslateTransform.YProperty, null);
        Children.Clear();
    }

    /// <summary>
    /// The station sits at 56% of the width but never left of 520, which leaves room for the car
    /// and the gate.
    /// </summary>
    private static double StationX(double width) => Math.Max(520, width * 0.56);

    private void Build(double width)
    {
        Children.Clear();
        _redLamps.Clear();
        _blueLamps.Clear();

        var station = StationX(width);
        // Example: station 560 gives 560 - 150 - 290 = 120, which the minimum raises to 260.
        var gateX = Math.Max(260, station - CarLength - 290);

        _truck = new TruckArt { HasTrailer = false, Opacity = 0.90 };
        // The truck stands 30 px left of the gate, but never closer than 10 to the canvas edge.
        Canvas.SetLeft(_truck, Math.Max(10, gateX - _truck.ArtLength - 30));
        Canvas.SetTop(_truck, Ground - _truck.Height);
        Children.Add(_truck);
        // Fence posts are placed every 46 px from 0 up to gateX, and rails run at three heights
        // above the ground.
        for (double x = 0; x <= gateX; x += 46)
            Add(new Rectangle { Width = 4, Height = 86, Fill = Solid(74, 87, 112) }, x, 214);
        foreach (var level in new[] { 84d, 58d, 32d })
            Add(new Rectangle { Width = gateX + 4, Height = 2, Fill = Solid(74, 87, 112), Opacity = 0.8 }, 0, Ground - level);
        Add(Plate("FOURRIÈRE", 17, Solid(255, 178, 63), Solid(6, 11, 22)), Math.Max(20, gateX - CarLength), 178);

        Add(new Rectangle { Width = StationWidth, Height = StationHeight, Fill = Solid(27, 44, 74) }, station, Ground - StationHeight);
        Add(new Rectangle { Width = StationWidth + 16, Height = 10, Fill = Solid(42, 63, 102) }, station - 8, 114);
        Add(Plate("POSTE DE POLICE", 24, Solid(244, 237, 224), Solid(6, 11, 22)), station + 22, 140);

        Add(new Rectangle
        {
            Width = 50,
            Height = 88,
            Fill = new LinearGradientBrush(Color.FromRgb(255, 217, 138), Color.FromRgb(255, 178, 63), 90)
        }, station + 50, 212);
        // The points are in canvas coordinates, so the polygon is placed at 0,0. It spreads the
        // door light 16 px below Ground.
        Add(new Polygon
        {
            Points = [new(station + 50, Ground), new(station + 100, Ground), new(station + CarLength, Ground + 16), new(station + 14, Ground + 16)],
            Fill = new SolidColorBrush(Color.FromArgb(46, 255, 178, 63))
        }, 0, 0);
        var actLamp = new Ellipse { Width = 12, Height = 12, Fill = Solid(111, 168, 255) };
        Add(actLamp, station + 69, 192);
        Add(new Ellipse
        {
            Width = 54,
            Height = 54,
            Fill = new RadialGradientBrush(Color.FromArgb(112, 111, 168, 255), Color.FromArgb(0, 111, 168, 255))
        }, station + 48, 171);

        // The face is added before the bars, so the bars draw over it because child order sets the
        // stacking order.
        var windowX = station + 196;
        var windowY = Ground - 112;
        Add(new Rectangle { Width = 86, Height = 62, Fill = Solid(6, 11, 22) }, windowX, windowY);
        _face = Face();
        Add(_face, windowX + 26, windowY + 12);
        for (var i = 0; i < 5; i++)
            Add(new Rectangle { Width = 5, Height = 62, Fill = Solid(141, 153, 170) }, windowX + 7 + i * 17, windowY);
        Add(new Rectangle { Width = 98, Height = 7, Fill = Solid(141, 153, 170) }, windowX - 6, windowY + 62);
        // The driver is placed at X 0, and its horizontal position comes entirely from _walk.
        _driver = Driver();
        _driver.RenderTransform = _walk;
        Add(_driver, 0, Ground - _driver.Height);

        _car = Car();
        _car.RenderTransform = _carTravel;
        // This matches the tween's start value, so the car begins off-screen.
        _carTravel.X = -190;
        Add(_car, 0, Ground - 62);
    }

    private Canvas Car() => CarArt.Patrol(_redLamps, _blueLamps);

    /// <summary>
    /// The 30 by 62 figure is drawn in its own coordinates, and its polygons use absolute points,
    /// hence the 0,0 placement.
    /// </summary>
    private static Canvas Driver()
    {
        var art = new Canvas { Width = 30, Height = 62 };
        var skin = Solid(244, 217, 184);
        var orange = Solid(255, 178, 63);
        var navy = Solid(42, 63, 102);

        void Put(UIElement element, double x, double y)
        {
            Canvas.SetLeft(element, x);
            Canvas.SetTop(element, y);
            art.Children.Add(element);
        }

        Put(new Ellipse { Width = 14, Height = 14, Fill = skin }, 8, 2);
        Put(new Polygon { Points = [new(6, 8), new(22, 8), new(27, 10), new(21, 4), new(9, 3)], Fill = Solid(255, 75, 58) }, 0, 0);
        Put(new Rectangle { Width = 14, Height = 22, Fill = orange }, 8, 17);
        Put(new Polygon { Points = [new(19, 21), new(29, 30), new(27, 34), new(17, 27)], Fill = orange }, 0, 0);
        Put(new Ellipse { Width = 6, Height = 6, Fill = skin }, 25, 29);
        Put(new Ellipse { Width = 9, Height = 9, Stroke = Solid(185, 195, 208), StrokeThickness = 2 }, 23.5, 27.5);
        Put(new Polygon { Points = [new(9, 39), new(15, 39), new(13, 60), new(6, 60)], Fill = navy }, 0, 0);
        Put(new Polygon { Points = [new(15, 39), new(22, 39), new(25, 60), new(18, 60)], Fill = navy }, 0, 0);
        return art;
    }

    private static Canvas Face()
    {
        // The face starts hidden, and Play either fades it in or sets it visible.
        var face = new Canvas { Width = 34, Height = 40, Opacity = 0 };
        var ink = Solid(6, 11, 22);

        void Put(UIElement element, double x, double y)
        {
            Canvas.SetLeft(element, x);
            Canvas.SetTop(element, y);
            face.Children.Add(element);
        }

        Put(new Ellipse { Width = 34, Height = 38, Fill = Solid(244, 217, 184) }, 0, 2);
        Put(new Polygon { Points = [new(-2, 12), new(36, 12), new(40, 15), new(30, 2), new(4, 1)], Fill = Solid(255, 75, 58) }, 0, 0);
        Put(new Ellipse { Width = 5, Height = 5, Fill = ink }, 8, 18);
        Put(new Ellipse { Width = 5, Height = 5, Fill = ink }, 21, 18);
        Put(new Rectangle { Width = 12, Height = 2.5, Fill = ink }, 11, 30);
        return face;
    }

    /// <summary>
    /// FindResource throws if no "DisplayFont" resource is reachable from the application.
    /// </summary>
    private static Border Plate(string text, double size, Brush foreground, Brush background) => new()
    {
        Background = background,
        Padding = new Thickness(10, 1, 10, 3),
        Child = new TextBlock
        {
            Text = text,
            FontFamily = (FontFamily)Application.Current.FindResource("DisplayFont"),
            FontWeight = FontWeights.ExtraBold,
            FontSize = size,
            Foreground = foreground
        }
    };

    /// <summary>
    /// This is the canvas-level counterpart of the local Put helpers used in Driver and Face.
    /// </summary>
    private void Add(UIElement element, double x, double y)
    {
        Canvas.SetLeft(element, x);
        Canvas.SetTop(element, y);
        Children.Add(element);
    }

    private static TimeSpan Seconds(double seconds) => TimeSpan.FromSeconds(seconds);

    private static SolidColorBrush Solid(byte red, byte green, byte blue) => new(Color.FromRgb(red, green, blue));
}
