/*
 * Plots ChartPoint amounts as a polyline, with points evenly spaced across the width and a
 * vertical range padded by 12% of the data range above and below. Build draws three value rules,
 * the curve, up to three interval labels, then one transparent hover grid per point that carries
 * its tooltip and accessible name. The curve and the hover grids are returned as marks.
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
using EvsaNex.Core.Localization;

namespace EvsaNex.App.Controls;

/// <summary>
/// Courbe en ligne brisée sur une échelle élargie de part et d’autre. Chaque
/// point a une zone de survol avec son infobulle ; au-delà de
/// <see cref="MaxLamps"/> points, seules les extrémités gardent une pastille.
/// </summary>
public sealed class LineChart : ChartCanvas
{
    private const double AxisWidth = 72;
    private const double TickHeight = 22;
    private const double Top = 10;
    private const double Lamp = 8;
    private const int MaxLamps = 24;

    protected override IReadOnlyList<FrameworkElement> Build(
        IReadOnlyList<object> items, Size size)
    {
        var points = items.OfType<ChartPoint>().ToList();
        // The extra 8 px on the right matches the rules' overhang past the last point.
        var plotWidth = size.Width - AxisWidth - 8;
        var plotHeight = size.Height - TickHeight - Top;
        var marks = new List<FrameworkElement>();
        if (points.Count == 0 || plotWidth <= 0 || plotHeight <= 0)
        {
            return marks;
        }

        var low = points.Min(point => point.Amount);
        var high = points.Max(point => point.Amount);
        // The floor of 1 gives a flat series a non-zero range: all values at 500 give 499.88 to
        // 500.12.
        var span = Math.Max(1, high - low);
        // Marge de 12 % en haut et en bas ; une série sans valeur négative ne
        // descend pas sous zéro.
        var floor = points.All(point => point.Amount >= 0) ? Math.Max(0d, low - span * 0.12) : low - span * 0.12;
        var ceiling = high + span * 0.12;
        // X and Y read low and high when called, so the padded bounds must be set first.
        high = ceiling;
        low = floor;

        // A single point is centred; otherwise the first point sits at the left edge and the last
        // at the right.
        double X(int index) => AxisWidth +
            (points.Count == 1 ? plotWidth / 2 : plotWidth * index / (points.Count - 1));
        // low maps to the baseline at Top + plotHeight, and high maps to Top.
        double Y(double amount) => Top + plotHeight * (1 - (amount - low) / (high - low));
        Point At(int index) => new(X(index), Y(points[index].Amount));

        // The rules sit at the padded bounds and their midpoint, so the tick labels show padded
        // amounts, not the data's own extremes.
        foreach (var (amount, opacity) in new[] { (low, 0.9), ((low + high) / 2, 0.4), (high, 0.4) })
        {
            var rule = new Rectangle { Width = plotWidth + 8, Height = 1, Fill = Line, Opacity = opacity, IsHitTestVisible = false };
            Place(rule, AxisWidth, Y(amount));
            Children.Add(rule);
            var tick = Label(Messages.FormatMoneyCompact(amount), 12, Muted);
            tick.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            Place(tick, AxisWidth - 8 - tick.DesiredSize.Width, Y(amount) - tick.DesiredSize.Height / 2);
            Children.Add(tick);
        }

        var curve = new Polyline { Stroke = Series(1), StrokeThickness = 2, StrokeLineJoin = PenLineJoin.Round, IsHitTestVisible = false };
        var ring = new PointCollection();
        foreach (var point in points.Select((point, index) => At(index)))
        {
            ring.Add(point);
        }

        curve.Points = ring;
        Children.Add(curve);
        marks.Add(curve);
        // Distinct drops repeats: one point gives {0} and two points give {0, 1}.
        foreach (var index in new[] { 0, points.Count / 2, points.Count - 1 }.Distinct())
        {
            var label = Label(points[index].Label, 12, Muted);
            label.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            // The clamp keeps each label between the axis and the control's right edge.
            Place(label, Math.Clamp(X(index) - label.DesiredSize.Width / 2, AxisWidth, Math.Max(AxisWidth, size.Width - label.DesiredSize.Width)), Top + plotHeight + 4);
            Children.Add(label);
        }

        // The hover width follows the point spacing, clamped to 6–24 px.
        var slot = Math.Clamp(plotWidth / Math.Max(1, points.Count - 1), 6, 24);
        for (var i = 0; i < points.Count; i++)
        {
            var hover = new Grid { Width = slot, Height = Lamp + 16, Background = Brushes.Transparent, ToolTip = points[i].Tooltip, Cursor = Cursors.Hand };
            // With more than MaxLamps points, only the ends keep a visible square, but every point
            // keeps its hover zone.
            if (points.Count <= MaxLamps || i == 0 || i == points.Count - 1)
            {
                hover.Children.Add(new Rectangle { Width = Lamp, Height = Lamp, Fill = Series(1), Stroke = Surface, StrokeThickness = 2 });
            }

            AutomationProperties.SetName(hover, points[i].Tooltip);
            // The grid is Lamp + 16 = 24 px tall, so −12 centres it on the point, as does −slot /
            // 2 horizontally.
            Place(hover, X(i) - slot / 2, Y(points[i].Amount) - 12);
            Children.Add(hover);
            marks.Add(hover);
        }

        return marks;
    }
}
