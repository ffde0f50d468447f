/*
 * Turns a TruckBlueprint into WPF shapes on one canvas and moves them. Every look property leads
 * to Rebuild, which picks a blueprint and mirrors it if needed, clears the children and redraws
 * them back to front: beam, parts behind the wheels, wheels, parts over them, then the Halloween
 * dressing. Travel goes to Roll instead, which only shifts the shared translate transform and
 * turns the wheel rotations that DrawWheel recorded. The season comes from the ThemeSeason
 * singleton, which the control watches only while it is loaded.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using EvsaNex.Core.Art;
using Polygon = System.Windows.Shapes.Polygon;

namespace EvsaNex.App.Art;

/// <summary>
/// A truck drawn as one Canvas: its whole <see cref="Travel"/> goes into the RenderTransform
/// and each wheel wears its own rotation.
/// </summary>
public sealed class TruckArt : Canvas
{
    /// <summary>
    /// Each look property rebuilds the whole drawing when it changes; these two brushes stay the
    /// defaults unless the Halloween look replaces them.
    /// </summary>
    public static readonly DependencyProperty BodyBrushProperty = DependencyProperty.Register(
        nameof(BodyBrush), typeof(Brush), typeof(TruckArt),
        new PropertyMetadata(new SolidColorBrush(Color.FromRgb(0xFF, 0xB2, 0x3F)), (truck, _) => ((TruckArt)truck).Rebuild()));

    public static readonly DependencyProperty TrailerBrushProperty = DependencyProperty.Register(
        nameof(TrailerBrush), typeof(Brush), typeof(TruckArt),
        new PropertyMetadata(new SolidColorBrush(Color.FromRgb(0xE9, 0xE1, 0xD2)), (truck, _) => ((TruckArt)truck).Rebuild()));

    public static readonly DependencyProperty FacesLeftProperty = DependencyProperty.Register(
        nameof(FacesLeft), typeof(bool), typeof(TruckArt),
        new PropertyMetadata(false, (truck, _) => ((TruckArt)truck).Rebuild()));

    public static readonly DependencyProperty HasTrailerProperty = DependencyProperty.Register(
        nameof(HasTrailer), typeof(bool), typeof(TruckArt),
        new PropertyMetadata(true, (truck, _) => ((TruckArt)truck).Rebuild()));

    /// <summary>Draws the trailer alone, without a tractor.</summary>
    public static readonly DependencyProperty IsTrailerOnlyProperty = DependencyProperty.Register(
        nameof(IsTrailerOnly), typeof(bool), typeof(TruckArt),
        new PropertyMetadata(false, (truck, _) => ((TruckArt)truck).Rebuild()));

    /// <summary>The cone of headlight spilling down the road ahead.</summary>
    public static readonly DependencyProperty ShowBeamProperty = DependencyProperty.Register(
        nameof(ShowBeam), typeof(bool), typeof(TruckArt),
        new PropertyMetadata(false, (truck, _) => ((TruckArt)truck).Rebuild()));

    /// <summary>
    /// Travel only calls Roll, so animating it never rebuilds the children.
    /// </summary>
    public static readonly DependencyProperty TravelProperty = DependencyProperty.Register(
        nameof(Travel), typeof(double), typeof(TruckArt),
        new PropertyMetadata(0d, (truck, change) => ((TruckArt)truck).Roll((double)change.NewValue)));

    /// <summary>
    /// Records whether the current children carry the Halloween look; Loaded compares it with the
    /// season to catch a switch made while the control was unloaded and not listening.
    /// </summary>
    private bool _dressed;
    /// <summary>
    /// One rotation per drawn wheel, filled by DrawWheel and cleared on each Rebuild so that Roll
    /// turns only the current wheels.
    /// </summary>
    private readonly List<RotateTransform> _wheelTurns = [];
    private readonly TranslateTransform _position = new();
    private TruckBlueprint _blueprint = TruckBlueprint.Create(true);

    public TruckArt()
    {
        IsHitTestVisible = false;
        // Building in the constructor gives the canvas its size and shapes before it is loaded.
        Rebuild();
        Loaded += (_, _) =>
        {
            ThemeSeason.Instance.PropertyChanged += OnSeason;
            if (_dressed != ThemeSeason.Instance.IsHalloween) Rebuild();
        };
        // Unsubscribing on Unloaded keeps the singleton's event from holding on to this control.
        Unloaded += (_, _) => ThemeSeason.Instance.PropertyChanged -= OnSeason;
    }

    private void OnSeason(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(ThemeSeason.IsHalloween)) Rebuild();
    }

    public Brush BodyBrush { get => (Brush)GetValue(BodyBrushProperty); set => SetValue(BodyBrushProperty, value); }
    public Brush TrailerBrush { get => (Brush)GetValue(TrailerBrushProperty); set => SetValue(TrailerBrushProperty, value); }
    public bool FacesLeft { get => (bool)GetValue(FacesLeftProperty); set => SetValue(FacesLeftProperty, value); }
    public bool HasTrailer { get => (bool)GetValue(HasTrailerProperty); set => SetValue(HasTrailerProperty, value); }
    public bool IsTrailerOnly { get => (bool)GetValue(IsTrailerOnlyProperty); set => SetValue(IsTrailerOnlyProperty, value); }
    public bool ShowBeam { get => (bool)GetValue(ShowBeamProperty); set => SetValue(ShowBeamProperty, value); }
    public double Travel { get => (double)GetValue(TravelProperty); set => SetValue(TravelProperty, value); }

    public double ArtLength => _blueprint.Length;

    private void Roll(double travel)
    {
        // Reassigns the shared transform only if something else has replaced RenderTransform.
        if (RenderTransform != _position) RenderTransform = _position;
        _position.X = travel;
        // The angle is travel/17 radians converted to degrees: a travel of about 53.4 (17π) gives
        // 180 degrees.
        var angle = travel / 17 * 180 / Math.PI;
        foreach (var turn in _wheelTurns) turn.Angle = angle;
    }

    private void Rebuild()
    {
        _dressed = ThemeSeason.Instance.IsHalloween;
        var blueprint = IsTrailerOnly ? TruckBlueprint.CreateTrailer() : TruckBlueprint.Create(HasTrailer);
        // Mirroring happens before sizing, so ArtLength, Width and every later coordinate use the
        // left-facing layout.
        _blueprint = FacesLeft ? blueprint.Mirrored() : blueprint;
        Width = _blueprint.Length;
        Height = _blueprint.Height;
        Children.Clear();
        _wheelTurns.Clear();
        // Children are added back to front, so the beam lies under the truck and the dressing lies
        // over it.
        if (ShowBeam) AddBeam();
        foreach (var part in _blueprint.BehindWheels) Children.Add(Draw(part));
        foreach (var wheel in _blueprint.Wheels) Children.Add(DrawWheel(wheel));
        foreach (var part in _blueprint.OverWheels) Children.Add(Draw(part));
        if (_dressed) Dress();
    }

    /// <summary>Halloween: an orange stripe along the trailer, a ghost and a bat.</summary>
    private void Dress()
    {
        var length = _blueprint.Length;
        double MirroredX(double rigX)
        {
            // A left-facing rig counts x from the other end: with length L, the ghost's 250
            // becomes L - 250.
            var onTruck = rigX - (HasTrailer || IsTrailerOnly ? 0 : 440);
            return _blueprint.FacesLeft ? length - onTruck : onTruck;
        }

        Point Mirrored(Point2 point) =>
            ToScreen(_blueprint.FacesLeft ? new Point2(length - point.X, point.Y) : point);

        // The dressing draws only on a rig that has a trailer.
        if (HasTrailer || IsTrailerOnly)
        {
            // The stripe spans x 8 to 509 at heights 52 to 62 above the bottom of the blueprint.
            var stripe = new Polygon
            {
                Points = new PointCollection(new Point2[]
                {
                    new(8, 52), new(509, 52),
                    new(509, 62), new(8, 62),
                }.Select(Mirrored)),
                Fill = Solid(255, 138, 31),
            };
            Children.Add(stripe);

            // The ghost sits at rig x 250 and the bat at 120, each shifted left by half of the 54
            // or 56 passed with it.
            var ghost = HalloweenArt.Place(HalloweenArt.Ghost(), 54, MirroredX(250) - 27, _blueprint.Height - 124);
            Children.Add(ghost);
            var bat = HalloweenArt.Place(HalloweenArt.Bat(), 56, MirroredX(120) - 28, _blueprint.Height - 112);
            Children.Add(bat);
        }
    }

    /// <summary>
    /// Blueprint y counts up from the bottom while Canvas y counts down; with a height of 120, a
    /// point at y 52 lands at 68.
    /// </summary>
    private Point ToScreen(Point2 point) => new(point.X, _blueprint.Height - point.Y);

    private Shape Draw(Part part)
    {
        switch (part)
        {
            // The Core polygon is matched here; the alias at the top makes the bare name Polygon
            // mean the WPF shape.
            case EvsaNex.Core.Art.Polygon polygon:
                return new Polygon
                {
                    Points = new PointCollection(polygon.Points.Select(ToScreen)),
                    Fill = BrushFor(part.Paint),
                };
            case Disc disc:
            {
                var ellipse = new Ellipse { Width = disc.RadiusX * 2, Height = disc.RadiusY * 2 };
                ellipse.Fill = BrushFor(part.Paint);
                var center = ToScreen(disc.Center);
                // An ellipse is placed by its top-left corner, so the radii are subtracted from
                // the center.
                Canvas.SetLeft(ellipse, center.X - disc.RadiusX);
                Canvas.SetTop(ellipse, center.Y - disc.RadiusY);
                return ellipse;
            }
            default:
                // Any other part type throws, so a new kind of Part needs its own case here.
                throw new NotSupportedException(part.GetType().Name);
        }
    }

    private Grid DrawWheel(Wheel wheel)
    {
        double diameter = wheel.Radius * 2;
        var turn = new RotateTransform();
        _wheelTurns.Add(turn);

        // Centering the render origin makes the rotation spin the whole wheel in place.
        var rim = new Grid
        {
            Width = diameter,
            Height = diameter,
            RenderTransformOrigin = new Point(0.5, 0.5),
            RenderTransform = turn,
        };
        // Layers go tyre, rim, hub ring, bolt holes, cap; each margin insets an ellipse inside the
        // same square.
        rim.Children.Add(new Ellipse { Fill = Solid(18, 23, 34), Stroke = Solid(74, 87, 112), StrokeThickness = TruckArtMetrics.TyreStroke });
        rim.Children.Add(new Ellipse { Margin = new Thickness(TruckArtMetrics.RimMargin), Fill = Solid(141, 153, 170) });
        rim.Children.Add(new Ellipse { Margin = new Thickness(TruckArtMetrics.HubRingMargin), Fill = Solid(92, 104, 122) });
        var spokes = new Canvas { Width = diameter, Height = diameter };
        for (var n = 0; n < TruckArtMetrics.HoleCount; n++)
        {
            // Holes are spaced evenly on a circle of radius HoleOrbit around the wheel center;
            // subtracting HoleRadius turns each center into a top-left corner.
            var angle = n * 2 * Math.PI / TruckArtMetrics.HoleCount;
            var hole = new Ellipse { Width = 3.4, Height = 3.4, Fill = Solid(20, 26, 38) };
            Canvas.SetLeft(hole, wheel.Radius + TruckArtMetrics.HoleOrbit * Math.Cos(angle) - TruckArtMetrics.HoleRadius);
            Canvas.SetTop(hole, wheel.Radius + TruckArtMetrics.HoleOrbit * Math.Sin(angle) - TruckArtMetrics.HoleRadius);
            spokes.Children.Add(hole);
        }
        rim.Children.Add(spokes);
        rim.Children.Add(new Ellipse { Margin = new Thickness(TruckArtMetrics.CapMargin), Fill = Solid(213, 220, 230) });

        var center = ToScreen(wheel.Center);
        Canvas.SetLeft(rim, center.X - wheel.Radius);
        Canvas.SetTop(rim, center.Y - wheel.Radius);
        return rim;
    }

    private void AddBeam()
    {
        // Direction is +1 facing right and -1 facing left, which sends the beam and the light pool
        // ahead of the headlamp.
        int direction = _blueprint.FacesLeft ? -1 : 1;
        var from = _blueprint.Headlamp;
        double toX = from.X + direction * TruckArtMetrics.BeamLength;
        var warm = Color.FromRgb(0xF4, 0xED, 0xE0);

        // The near edge hugs the lamp by BeamNearHalfWidth each way, and the far edge runs from
        // lamp height plus BeamFarTop down to the fixed height BeamFarBottom. The gradient's start
        // and end points swap for a left-facing truck, so the alpha always falls from 140 at the
        // lamp through 48 to 0 at the far end.
        var wedge = new Polygon
        {
            Points = new PointCollection(new[]
            {
                new Point2(from.X, from.Y + TruckArtMetrics.BeamNearHalfWidth), new Point2(toX, from.Y + TruckArtMetrics.BeamFarTop),
                new Point2(toX, TruckArtMetrics.BeamFarBottom), new Point2(from.X, from.Y - TruckArtMetrics.BeamNearHalfWidth),
            }.Select(ToScreen)),
            Fill = new LinearGradientBrush(new GradientStopCollection
            {
                new(Color.FromArgb(140, warm.R, warm.G, warm.B), 0),
                new(Color.FromArgb(48, warm.R, warm.G, warm.B), 0.45),
                new(Color.FromArgb(0, warm.R, warm.G, warm.B), 1),
            }, new Point(direction <= 0 ? 1 : 0, 0), new Point(direction > 0 ? 1 : 0, 0)),
        };
        Children.Add(wedge);
        // A soft disc at height 1 marks the pool of light on the road ahead.
        Children.Add(Draw(new Disc(Paint.LampGlow, new Point2(from.X + direction * TruckArtMetrics.PoolCenterAhead, 1), TruckArtMetrics.PoolRadiusX, TruckArtMetrics.PoolRadiusY)));
    }

    /// <summary>
    /// The Halloween colors replace the body and trailer only when no local value is set on this
    /// instance, so an explicitly assigned brush wins.
    /// </summary>
    private Brush BrushFor(Paint paint) => paint switch
    {
        Paint.Body => _dressed && ReadLocalValue(BodyBrushProperty) == DependencyProperty.UnsetValue
            ? Solid(255, 122, 26) : BodyBrush,
        Paint.Trailer => _dressed && ReadLocalValue(TrailerBrushProperty) == DependencyProperty.UnsetValue
            ? Solid(75, 42, 122) : TrailerBrush,
        Paint.Dark => Solid(36, 45, 64),
        Paint.Glass => Solid(20, 35, 61),
        Paint.Chrome => Solid(185, 195, 208),
        Paint.Amber => Solid(255, 178, 63),
        Paint.Red => Solid(255, 75, 58),
        Paint.Lamp => Solid(255, 249, 236),
        Paint.Shadow => new SolidColorBrush(Color.FromArgb(0x30, 0, 0, 0)),
        Paint.Highlight => new SolidColorBrush(Color.FromArgb(0x55, 0xFF, 0xFF, 0xFF)),
        Paint.Shade => new RadialGradientBrush(Color.FromArgb(0xA0, 0, 0, 0), Color.FromArgb(0, 0, 0, 0)),
        Paint.RedGlow => new RadialGradientBrush(Color.FromArgb(0xB3, 0xFF, 0x4B, 0x3A), Color.FromArgb(0, 0xFF, 0x4B, 0x3A)),
        Paint.LampGlow => new RadialGradientBrush(Color.FromArgb(0xB8, 0xF4, 0xED, 0xE0), Color.FromArgb(0, 0xF4, 0xED, 0xE0)),
        _ => Brushes.Magenta,
    };

    private static SolidColorBrush Solid(byte red, byte green, byte blue) => new(Color.FromRgb(red, green, blue));
}
