/*
 * Renders a 270-degree ring gauge with a track, fourteen ticks, a coloured fill arc and two
 * centred text lines, all scaled from the smaller of width and height. Callers set Fraction, but
 * the arc follows Shown. Travel animates Shown, over 900 ms on appearance and Motion.State on
 * later changes, or sets it directly when motion is disabled. Arc builds each arc as a frozen
 * StreamGeometry between two fractions of the sweep. ValueText, Caption and Level redraw the
 * control as soon as they change.
 */
using System;

using System.Windows;

using System.Windows.Media;



using EvsaNex.App.ViewModels;



namespace EvsaNex.App.Controls;



// Cercle d'heures restantes : 900 ms au premier affichage, puis travel à chaque changement de valeur.

public sealed class HoursDial : FrameworkElement

{

    /// <summary>
    /// Degrees measured clockwise from the positive x axis, because screen y grows downward. 135
    /// puts the start at the lower left.
    /// </summary>
    private const double StartAngle = 135;

    /// <summary>
    /// The end falls at 135 + 270 = 405, which is 45 degrees, leaving the bottom 90 degrees open.
    /// </summary>
    private const double Sweep = 270;



    public static readonly DependencyProperty FractionProperty = DependencyProperty.Register(

        nameof(Fraction), typeof(double), typeof(HoursDial),

        new FrameworkPropertyMetadata(0.0, OnFractionChanged));



    public static readonly DependencyProperty ShownProperty = DependencyProperty.Register(

        nameof(Shown), typeof(double), typeof(HoursDial),

        new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender));



    public static readonly DependencyProperty LevelProperty = DependencyProperty.Register(

        nameof(Level), typeof(GaugeLevel), typeof(HoursDial),

        new FrameworkPropertyMetadata(GaugeLevel.Good, FrameworkPropertyMetadataOptions.AffectsRender));



    public static readonly DependencyProperty ValueTextProperty = DependencyProperty.Register(

        nameof(ValueText), typeof(string), typeof(HoursDial),

        new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.AffectsRender));



    public static readonly DependencyProperty CaptionProperty = DependencyProperty.Register(

        nameof(Caption), typeof(string), typeof(HoursDial),

        new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.AffectsRender));



    public double Fraction { get => (double)GetValue(FractionProperty); set => SetValue(FractionProperty, value); }



    public double Shown { get => (double)GetValue(ShownProperty); set => SetValue(ShownProperty, value); }



    public GaugeLevel Level { get => (GaugeLevel)GetValue(LevelProperty); set => SetValue(LevelProperty, value); }



    public string ValueText { get => (string)GetValue(ValueTextProperty); set => SetValue(ValueTextProperty, value); }



    public string Caption { get => (string)GetValue(CaptionProperty); set => SetValue(CaptionProperty, value); }



    public HoursDial()

    {

        IsVisibleChanged += (_, change) =>

        {

            if (change.NewValue is true)

            {

                // Appearance always replays from 0 with a fixed 900 ms, not a Motion constant.
                Travel(0, Fraction, TimeSpan.FromMilliseconds(900));

            }

        };

    }



    private static void OnFractionChanged(DependencyObject target, DependencyPropertyChangedEventArgs change)

    {

        var dial = (HoursDial)target;

        if (dial.IsVisible)

        {

            // Starts from the current, possibly mid-animation, Shown so retargeting stays
            // continuous. A hidden dial only stores the new Fraction.
            dial.Travel(dial.Shown, (double)change.NewValue, Motion.State);

        }

    }



    private void Travel(double from, double to, TimeSpan duration)

    {

        if (!Motion.Enabled)

        {

            // Clears any running animation so the direct assignment below takes effect.
            BeginAnimation(ShownProperty, null);

            Shown = to;

            return;

        }



        BeginAnimation(ShownProperty, Motion.Tween(from, to, duration, Motion.Out));

    }



    // Arc de 270°, du sud-ouest au sud-est par le haut, dans le sens des aiguilles.

    protected override void OnRender(DrawingContext context)

    {

        double size = Math.Min(ActualWidth, ActualHeight);

        // At 20 px or less nothing is drawn at all: no track, ticks or text.
        if (size <= 20)

        {

            return;

        }



        var center = new Point(ActualWidth / 2, ActualHeight / 2);

        // Example for a 200 by 200 control: stroke 17 and radius 83, so the band covers 74.5 to
        // 91.5 px from the centre.
        double stroke = size * 0.085;

        double radius = size / 2 - stroke;



        context.DrawGeometry(null, new Pen(JournalPaint.Brush("NightLiftBrush"), stroke)

        {

            StartLineCap = PenLineCap.Flat,

            EndLineCap = PenLineCap.Flat,

        }, Arc(center, radius, 0, 1));



        var tick = new Pen(JournalPaint.Brush("LineBrush"), 1.5);

        // Index 0 to 13 inclusive gives fourteen ticks, so both ends of the sweep get a mark,
        // spaced 270/13 ≈ 20.8 degrees apart.
        for (int index = 0; index <= 13; index += 1)

        {

            double angle = (StartAngle + (Sweep * index / 13)) * Math.PI / 180;
            double cos = Math.Cos(angle);
            double sin = Math.Sin(angle);
            // Each tick lies on the same angle, 6 px long, running from marks + 2 to marks + 8.
            double marks = radius + (stroke * 0.95);

            context.DrawLine(tick, new Point(center.X + (cos * (marks + 2)), center.Y + (sin * (marks + 2))), new Point(center.X + (cos * (marks + 8)), center.Y + (sin * (marks + 8))));

        }



        // A fraction of 0.002 or less draws no fill arc, only the track.
        if (Shown > 0.002)

        {

            context.DrawGeometry(null, new Pen(JournalPaint.For(Level), stroke)

            {

                StartLineCap = PenLineCap.Flat,

                EndLineCap = PenLineCap.Flat,

            }, Arc(center, radius, 0, Math.Clamp(Shown, 0, 1)));

        }



        // The value text is 25% of size, centred horizontally and raised so 62% of its height sits
        // above the centre.
        var figure = JournalPaint.Text(this, ValueText, size * 0.25, JournalPaint.Brush("TextBrush"), FontWeights.ExtraBold, "DisplayFont");

        context.DrawText(figure, new Point(center.X - (figure.Width / 2), center.Y - (figure.Height * 0.62)));



        var label = JournalPaint.Text(this, Caption, size * 0.075, JournalPaint.Brush("SodiumBrush"), FontWeights.SemiBold, "DisplayFont");

        // The caption's top is placed from the value text's height, not its own: it starts 0.36 of
        // that height below the centre.
        context.DrawText(label, new Point(center.X - (label.Width / 2), center.Y + (figure.Height * 0.36)));

    }



    /// <summary>
    /// Builds an open, unfilled arc on a circle of the given radius, from fraction from to fraction
    /// to of the 270-degree sweep.
    /// </summary>
    private static StreamGeometry Arc(Point center, double radius, double from, double to)

    {

        // Maps a sweep fraction to a point on the circle: 0 gives the start angle and 1 the end.
        Point At(double fraction)

        {

            double angle = (StartAngle + (Sweep * fraction)) * Math.PI / 180;

            return new Point(center.X + (radius * Math.Cos(angle)), center.Y + (radius * Math.Sin(angle)));

        }



        var geometry = new StreamGeometry();

        using (StreamGeometryContext geometryContext = geometry.Open())

        {

            geometryContext.BeginFigure(At(from), isFilled: false, isClosed: false);

            // Two endpoints and a radius admit a short and a long arc, and the large-arc flag
            // picks the long one past 180 degrees. Example: fraction 0.5 spans 135 degrees
            // (short), 0.7 spans 189 (long), the full track 270 (long).
            geometryContext.ArcTo(At(to), new Size(radius, radius), 0, (to - from) * Sweep > 180, SweepDirection.Clockwise, isStroked: true, isSmoothJoin: false);

        }

        // Frozen, so the geometry becomes read-only before it is handed to the drawing context.
        geometry.Freeze();

        return geometry;

    }

}
