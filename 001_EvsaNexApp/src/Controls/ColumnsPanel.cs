/*
 * Lays children out in equal-width columns that wrap into rows, where a child may span several
 * columns and each row is as tall as its tallest child. MeasureOverride derives the column count
 * and width from the available width, then records each visible child's row, column and span along
 * with the row heights. ArrangeOverride replays that stored layout without recomputing it, so it
 * depends on the preceding measure pass. Collapsed children take no cell.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace EvsaNex.App.Controls;

/// <summary>
/// Étale ses enfants en colonnes égales. Les colonnes sont réparties en
/// rangées ; chaque enfant peut absorber plusieurs colonnes à la fois.
/// </summary>
public sealed class ColumnsPanel : Panel
{
    /// <summary>Largeur minimale d’une colonne.</summary>
    public static readonly DependencyProperty MinColumnWidthProperty =
        DependencyProperty.Register(nameof(MinColumnWidth), typeof(double), typeof(ColumnsPanel),
            new FrameworkPropertyMetadata(320.0,
                FrameworkPropertyMetadataOptions.AffectsMeasure));

    /// <summary>Nombre maximal de colonnes.</summary>
    public static readonly DependencyProperty MaxColumnsProperty =
        DependencyProperty.Register(nameof(MaxColumns), typeof(int), typeof(ColumnsPanel),
            new FrameworkPropertyMetadata(3,
                FrameworkPropertyMetadataOptions.AffectsMeasure));

    /// <summary>Espacement entre deux colonnes, identique entre deux rangées.</summary>
    public static readonly DependencyProperty GapProperty =
        DependencyProperty.Register(nameof(Gap), typeof(double), typeof(ColumnsPanel),
            new FrameworkPropertyMetadata(14.0,
                FrameworkPropertyMetadataOptions.AffectsMeasure));

    /// <summary>Nombre de colonnes occupées par un enfant.</summary>
    public static readonly DependencyProperty SpanProperty =
        DependencyProperty.RegisterAttached("Span", typeof(int), typeof(ColumnsPanel),
            new FrameworkPropertyMetadata(1, FrameworkPropertyMetadataOptions.AffectsParentMeasure));

    /// <summary>
    /// Filled by MeasureOverride, read by ArrangeOverride, and cleared at each measure.
    /// </summary>
    private readonly List<(UIElement Child, int Row, int Column, int Span)> _places = new();
    private readonly List<double> _rowHeights = new();
    private int _columns = 1;
    private double _columnWidth;

    /// <summary>Largeur minimale d’une colonne.</summary>
    public double MinColumnWidth
    {
        get => (double)GetValue(MinColumnWidthProperty);
        set => SetValue(MinColumnWidthProperty, value);
    }

    /// <summary>Nombre maximal de colonnes.</summary>
    public int MaxColumns
    {
        get => (int)GetValue(MaxColumnsProperty);
        set => SetValue(MaxColumnsProperty, value);
    }

    /// <summary>Espacement entre deux colonnes, identique entre deux rangées.</summary>
    public double Gap
    {
        get => (double)GetValue(GapProperty);
        set => SetValue(GapProperty, value);
    }

    /// <summary>Colonnes absorbées par un enfant précis.</summary>
    public static int GetSpan(DependencyObject element) => (int)element.GetValue(SpanProperty);

    /// <inheritdoc cref="GetSpan" />
    public static void SetSpan(DependencyObject element, int value) => element.SetValue(SpanProperty, value);

    protected override Size MeasureOverride(Size availableSize)
    {
        // With unbounded width, the panel asks for MaxColumns minimum-width columns: 320 × 3 + 14
        // × 2 = 988 with the defaults.
        var available = double.IsInfinity(availableSize.Width)
            ? MinColumnWidth * MaxColumns + Gap * (MaxColumns - 1)
            : availableSize.Width;
        // n columns need n × min + (n − 1) × gap, hence adding one gap before dividing. For
        // example, 700 px gives 714 / 334 = 2 columns. A MaxColumns of zero or less counts as 1.
        _columns = Math.Clamp((int)((available + Gap) / (MinColumnWidth + Gap)), 1,
            Math.Max(1, MaxColumns));
        // Spreads the leftover width evenly: (700 − 14) / 2 = 343.
        _columnWidth = Math.Max(0, (available - Gap * (_columns - 1)) / _columns);
        _places.Clear();
        _rowHeights.Clear();

        var row = 0;
        var column = 0;
        foreach (UIElement child in InternalChildren)
        {
            if (child.Visibility == Visibility.Collapsed)
            {
                continue;
            }

            // A span wider than the grid takes a whole row, and a span below 1 counts as 1.
            var span = Math.Clamp(GetSpan(child), 1, _columns);
            // A child that does not fit starts a new row. Cells left over in the previous row stay
            // empty and are not backfilled.
            if (column + span > _columns)
            {
                row++;
                column = 0;
            }

            // Width is fixed by the span, and height is left free so the child reports its natural
            // height.
            child.Measure(new Size(SpanWidth(span), double.PositiveInfinity));
            // Rows grow one at a time, so this adds exactly the entry for the new row.
            if (_rowHeights.Count <= row)
            {
                _rowHeights.Add(0);
            }

            _rowHeights[row] = Math.Max(_rowHeights[row], child.DesiredSize.Height);
            _places.Add((child, row, column, span));
            column += span;
        }

        // Gaps sit only between rows, and zero rows give a height of 0.
        var total = _rowHeights.Sum() + Gap * Math.Max(0, _rowHeights.Count - 1);
        // Reports the full available width, not just the columns used.
        return new Size(available, total);
    }

    protected override Size ArrangeOverride(Size finalSize)
    {
        foreach (UIElement child in InternalChildren)
        {
            if (child.Visibility == Visibility.Collapsed)
            {
                // Collapsed children still get an arrange, at an empty rect.
                child.Arrange(new Rect());
            }
        }

        // Sommet de chaque rangée : hauteurs des rangées précédentes et leurs espacements.
        var tops = new double[_rowHeights.Count];
        // tops[0] stays 0, and each later row starts below the previous row plus one gap.
        for (var i = 1; i < tops.Length; i++)
        {
            tops[i] = tops[i - 1] + _rowHeights[i - 1] + Gap;
        }

        foreach (var (child, row, column, span) in _places)
        {
            // Children are stretched to their row's height so cells in a row align.
            child.Arrange(new Rect(
                column * (_columnWidth + Gap), tops[row],
                SpanWidth(span), _rowHeights[row]));
        }

        return finalSize;
    }

    /// <summary>Largeur de <paramref name="span"/> colonnes, espacements intérieurs compris.</summary>
    private double SpanWidth(int span) => _columnWidth * span + Gap * (span - 1);
}
