/*
 * Draws grouped vertical columns on a scale topped by NiceCeiling of the largest amount. Build
 * lays out the value rules, then gives each ChartGroup an equal-width transparent Canvas that
 * holds its columns and label and carries the tooltip and accessible name. Those canvases are
 * returned as marks, and Reveal later grows their Rectangle children from the baseline.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using EvsaNex.App.ViewModels;
using EvsaNex.Core.Localization;

namespace EvsaNex.App.Controls;

/// <summary>
/// Colonnes groupées par intervalle, sur une échelle arrondie. Chaque
/// intervalle est un panneau qui porte l’infobulle et le nom accessible ;
/// les colonnes montent depuis la ligne de base à l’apparition.
/// </summary>
public sealed class ColumnChart : ChartCanvas
{
    private const double AxisWidth = 58;
    private const double TickHeight = 24;
    private const double Top = 10;
    private const double Gap = 2;

    protected override IReadOnlyList<FrameworkElement> Build(
        IReadOnlyList<object> items, Size size)
    {
        // Items that are not ChartGroup are ignored.
        var groups = items.OfType<ChartGroup>().ToList();
        // The plot area leaves room for value labels on the left, interval labels below and a
        // margin on top.
        var plotWidth = size.Width - AxisWidth;
        var plotHeight = size.Height - TickHeight - Top;
        var marks = new List<FrameworkElement>();
        // Returns before adding any child, so an empty or too small chart stays blank.
        if (groups.Count == 0 || plotWidth <= 0 || plotHeight <= 0)
        {
            return marks;
        }

        // DefaultIfEmpty keeps Max from throwing when every group has no bars.
        var rawMax = groups.SelectMany(group => group.Bars).Select(bar => bar.Amount)
            .DefaultIfEmpty(0).Max();
        var ceiling = NiceCeiling(rawMax);

        // Trois graduations ; la ligne de base est la plus marquée.
        foreach (var (amount, opacity) in rawMax > 0
            ? new[] { (0.0, 0.9), (0.5, 0.4), (1.0, 0.4) }
            : [(0.0, 0.9)])
        {
            // Here amount is a fraction of the ceiling. With plotHeight 200 and amount 0.5, y is
            // 10 + 100 = 110.
            var y = Top + plotHeight * (1 - amount);
            var rule = new Rectangle { Width = plotWidth, Height = 1, Fill = Line, Opacity = opacity, IsHitTestVisible = false };
            Place(rule, AxisWidth, y);
            Children.Add(rule);
            var tick = Label(Messages.FormatMoneyCompact(ceiling * amount), 12, Muted);
            // Measuring with infinite room gives the label's natural size. The label is then
            // right-aligned 8 px left of the plot and centred on the rule.
            tick.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            Place(tick, AxisWidth - 8 - tick.DesiredSize.Width, y - tick.DesiredSize.Height / 2);
            Children.Add(tick);
        }

        // Each group owns an equal horizontal slot.
        var slot = plotWidth / groups.Count;
        // Uses the widest group so clusters line up. The floor of 1 keeps the division below valid
        // when every group is empty.
        var number = Math.Max(1, groups.Max(group => group.Bars.Count));
        // The cluster may take 64% of the slot, minus gaps. For example, slot 100 and 2 bars gives
        // (64 - 2) / 2 = 31, clamped to 30.
        var bar = Math.Clamp((slot * 0.64 - Gap * (number - 1)) / number, 3, 30);
        var cluster = bar * number + Gap * (number - 1);
        for (var i = 0; i < groups.Count; i++)
        {
            var group = groups[i];
            // Absolute left edge that centres the cluster in its slot: with slot 100 and cluster
            // 62 it is 19 px in.
            var left = AxisWidth + slot * i + (slot - cluster) / 2;
            // A transparent brush, unlike no brush, keeps the whole slot hit-testable, so hovering
            // anywhere in the interval shows the tooltip.
            var slotPanel = new Canvas
            {
                Width = slot,
                Height = plotHeight + TickHeight + Top,
                Background = Brushes.Transparent,
                ToolTip = group.Tooltip,
            };
            AutomationProperties.SetName(slotPanel, group.Tooltip);
            Place(slotPanel, AxisWidth + slot * i, 0);
            for (var b = 0; b < group.Bars.Count; b++)
            {
                // Positive amounts get at least 1.5 px so they stay visible. Zero or negative
                // amounts collapse to 0.
                var height = Math.Max(group.Bars[b].Amount > 0 ? 1.5 : 0, plotHeight * group.Bars[b].Amount / ceiling);
                var column = new Rectangle
                {
                    Width = bar,
                    Height = height,
                    Fill = Series(group.Bars[b].Series),
                    IsHitTestVisible = false,
                    RenderTransformOrigin = new Point(0.5, 1),
                };
                // The slot's own offset is subtracted because the column sits in slotPanel's
                // coordinates.
                Place(column, left - (AxisWidth + slot * i) + b * (bar + Gap), Top + plotHeight - height);
                slotPanel.Children.Add(column);
            }

            // The current interval's label is emphasised in text colour and semibold.
            var label = Label(group.Label, 12, group.IsCurrent ? JournalPaint.Brush("TextBrush") : Muted,
                group.IsCurrent ? FontWeights.SemiBold : FontWeights.Normal);
            label.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            Place(label, (slot - label.DesiredSize.Width) / 2, Top + plotHeight + 5);
            slotPanel.Children.Add(label);
            Children.Add(slotPanel);
            marks.Add(slotPanel);
        }

        // Highlight runs only once every mark exists, since it receives the full list.
        foreach (var mark in marks)
        {
            Highlight(mark, marks);
        }

        return marks;
    }

    /// <summary>
    /// <c>transform: scaleY(0→1)</c>, origine en bas — les colonnes montent
    /// depuis la ligne de base.
    /// </summary>
    protected override void Reveal(FrameworkElement mark, TimeSpan delay)
    {
        base.Reveal(mark, delay);
        // Relies on Build returning Canvas marks. Only the columns animate, not the label.
        foreach (var column in ((Canvas)mark).Children.OfType<Rectangle>())
        {
            var scale = new ScaleTransform(1, 0);
            column.RenderTransform = scale;
            scale.BeginAnimation(ScaleTransform.ScaleYProperty,
                Motion.Tween(0, 1, Motion.Panel, Motion.Decelerate, delay));
        }
    }
}
