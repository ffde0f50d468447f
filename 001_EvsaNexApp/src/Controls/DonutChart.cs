/*
 * Draws a ring chart from the ChartSlice items with a positive amount. Starting at the top, each
 * slice gets a clockwise arc sector sized by its share of the total, and an empty total draws a
 * faded background ring instead. A figure and its caption are measured and stacked in the middle.
 * Changing CenterText or CenterCaption triggers Rebuild, and Reveal expands each sector from 86%
 * around the control's centre.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using EvsaNex.App.ViewModels;

namespace EvsaNex.App.Controls;

/// <summary>
/// Répartition en anneau. Chaque secteur porte son infobulle et son nom
/// accessible. Le centre affiche un texte et son libellé, deux
/// <see cref="TextBlock"/> mesurés puis centrés dans l’anneau.
/// </summary>
public sealed class DonutChart : ChartCanvas
{
    /// <summary>Texte affiché au centre.</summary>
    public static readonly DependencyProperty CenterTextProperty =
        DependencyProperty.Register(nameof(CenterText), typeof(string), typeof(DonutChart),
            new PropertyMetadata(string.Empty, (target, _) => ((DonutChart)target).Rebuild()));

    /// <summary>Libellé du centre, petites capitales.</summary>
    public static readonly DependencyProperty CenterCaptionProperty =
        DependencyProperty.Register(nameof(CenterCaption), typeof(string), typeof(DonutChart),
            new PropertyMetadata(string.Empty, (target, _) => ((DonutChart)target).Rebuild()));

    /// <summary>Texte affiché au centre.</summary>
    public string CenterText
    {
        get => (string)GetValue(CenterTextProperty);
        set => SetValue(CenterTextProperty, value);
    }

    /// <summary>Libellé du centre.</summary>
    public string CenterCaption
    {
        get => (string)GetValue(CenterCaptionProperty);
        set => SetValue(CenterCaptionProperty, value);
    }

    protected override IReadOnlyList<FrameworkElement> Build(
        IReadOnlyList<object> items, Size size)
    {
        // Non-positive amounts are dropped so they neither take angle nor appear as marks.
        var slices = items.OfType<ChartSlice>().Where(slice => slice.Amount > 0).ToList();
        // The smaller side sets the diameter so the ring fits and stays centred.
        var diameter = Math.Min(size.Width, size.Height);
        var center = new Point(size.Width / 2, size.Height / 2);
        var outer = diameter / 2;
        // The ring band is 38% of the radius: an outer radius of 100 gives an inner radius of 62.
        var inner = outer * 0.62;
        var total = slices.Sum(slice => slice.Amount);
        var marks = new List<FrameworkElement>();

        // A non-positive total means no slices remain, so the loop below adds nothing and no marks
        // are returned; the centre texts are still drawn.
        if (total <= 0)
        {
            // Budget vide : un anneau de fond.
            var empty = new Ellipse
            {
                Width = diameter - 2, Height = diameter - 2,
                Stroke = Line, StrokeThickness = outer - inner, Opacity = 0.5,
            };
            // Offsets by 1 px to match the 2 px shrink, keeping the ring centred.
            Place(empty, center.X - diameter / 2 + 1, center.Y - diameter / 2 + 1);
            Children.Add(empty);
        }

        // With the y axis pointing down, −90° is the top, and growing angles move clockwise on
        // screen.
        var start = -90.0;
        foreach (var slice in slices)
        {
            // For example, amounts 30 and 10 give sweeps of 270° and 90°: the first from −90° to
            // 180°, the second from 180° to 270°.
            var sweep = 360.0 * slice.Amount / total;
            var path = new Path
            {
                Data = Ring(center, outer, inner, start, sweep),
                Fill = Series(slice.Series),
                // Un trait de la couleur du fond sépare deux secteurs voisins.
                Stroke = Surface,
                StrokeThickness = slices.Count > 1 ? 2 : 0,
                ToolTip = slice.Tooltip,
                Cursor = Cursors.Hand,
            };
            AutomationProperties.SetName(path, slice.Tooltip);
            Children.Add(path);
            marks.Add(path);
            // Each sector starts where the previous one ended.
            start += sweep;
        }

        // Highlight runs once every mark exists, since it receives the full list.
        foreach (var mark in marks)
        {
            Highlight(mark, marks);
        }

        // The figure's size follows the hole: an inner radius of 62 gives 22.3, with 16 as the
        // floor.
        var figure = Label(CenterText, Math.Max(16, inner * 0.36),
            JournalPaint.Brush("TextBrush"), FontWeights.ExtraBold, "DisplayFont");
        var caption = Label(CenterCaption.ToUpperInvariant(), 12.5, Muted,
            FontWeights.SemiBold, "DisplayFont");
        foreach (var text in new[] { figure, caption })
        {
            text.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
        }

        // The two texts are centred as one block, with the caption directly below the figure.
        var stack = figure.DesiredSize.Height + caption.DesiredSize.Height;
        Place(figure, center.X - figure.DesiredSize.Width / 2, center.Y - stack / 2);
        Place(caption, center.X - caption.DesiredSize.Width / 2,
            center.Y - stack / 2 + figure.DesiredSize.Height);
        Children.Add(figure);
        Children.Add(caption);
        return marks;
    }

    /// <summary>
    /// Secteur d’anneau : arc extérieur dans le sens horaire depuis l’angle de
    /// départ, ligne vers le cercle intérieur, puis arc intérieur en sens
    /// inverse. Un anneau complet est formé de deux cercles en pair-impair.
    /// </summary>
    private static Geometry Ring(Point center, double outer, double inner,
        double startDegrees, double sweepDegrees)
    {
        // A lone slice sweeps 360°, where an arc's start and end coincide and the arc would
        // vanish. Two circles under EvenOdd instead leave the hole unfilled.
        if (sweepDegrees >= 359.99)
        {
            var whole = new GeometryGroup { FillRule = FillRule.EvenOdd };
            whole.Children.Add(new EllipseGeometry(center, outer, outer));
            whole.Children.Add(new EllipseGeometry(center, inner, inner));
            whole.Freeze();
            return whole;
        }

        // Converts a polar angle measured from the +x axis to a point around the centre.
        Point At(double radius, double degrees)
        {
            var radians = degrees * Math.PI / 180;
            return new Point(center.X + radius * Math.Cos(radians),
                center.Y + radius * Math.Sin(radians));
        }

        var end = startDegrees + sweepDegrees;
        // The large-arc flag makes ArcSegment take the long way between the same endpoints once
        // the sweep passes 180°.
        var large = sweepDegrees > 180;
        var figure = new PathFigure { StartPoint = At(outer, startDegrees), IsClosed = true };
        figure.Segments.Add(new ArcSegment(At(outer, end), new Size(outer, outer), 0,
            large, SweepDirection.Clockwise, true));
        // Drops to the inner circle at the end angle; the reverse inner arc then returns to the
        // start angle, and IsClosed joins back to the outer start.
        figure.Segments.Add(new LineSegment(At(inner, end), true));
        figure.Segments.Add(new ArcSegment(At(inner, startDegrees), new Size(inner, inner), 0,
            large, SweepDirection.Counterclockwise, true));
        var geometry = new PathGeometry([figure]);
        // Freezing the geometry makes it unmodifiable from then on.
        geometry.Freeze();
        return geometry;
    }

    protected override void Reveal(FrameworkElement mark, TimeSpan delay)
    {
        base.Reveal(mark, delay);
        // L’anneau se déploie autour de son centre.
        var scale = new ScaleTransform(0.86, 0.86, ActualWidth / 2, ActualHeight / 2);
        mark.RenderTransform = scale;
        scale.BeginAnimation(ScaleTransform.ScaleXProperty,
            Motion.Tween(0.86, 1, Motion.Panel, Motion.Decelerate, delay));
        scale.BeginAnimation(ScaleTransform.ScaleYProperty,
            Motion.Tween(0.86, 1, Motion.Panel, Motion.Decelerate, delay));
    }
}
