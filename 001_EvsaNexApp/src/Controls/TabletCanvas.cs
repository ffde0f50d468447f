/*
 * Five WPF elements each draw a logbook chart themselves in OnRender: grouped bars, a 24-hour
 * status strip, a thin gauge, a loan balance line with payment markers, and an hour-by-hour duty
 * grid with per-status totals. Data comes in through dependency properties. Those registered with
 * AffectsRender redraw when the value is replaced, while the two Bands properties subscribe to
 * INotifyCollectionChanged so that adding or removing items also redraws. Brushes and text are
 * looked up through JournalPaint and TabletPaint using PaperLedger resource names. Positions along
 * a day are fractions from 0 to 1, scaled by the drawable width and rounded to whole pixels.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using EvsaNex.App.ViewModels;
using EvsaNex.Core.Journal;
using EvsaNex.Core.Localization;

namespace EvsaNex.App.Controls;

/// <summary>Barres groupées adossées à la ligne de zéro, une étiquette sous chaque groupe.</summary>
public sealed class TabletBars : FrameworkElement
{
    /// <summary>
    /// AffectsRender redraws only when a new list is assigned, because no collection-change
    /// subscription is made for Items.
    /// </summary>
    public static readonly DependencyProperty ItemsProperty =
        DependencyProperty.Register(nameof(Items), typeof(IReadOnlyList<ChartGroup>), typeof(TabletBars),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

    public IReadOnlyList<ChartGroup>? Items
    {
        get => (IReadOnlyList<ChartGroup>?)GetValue(ItemsProperty);
        set => SetValue(ItemsProperty, value);
    }

    protected override void OnRender(DrawingContext context)
    {
        // Nothing is drawn for a null or empty list, or before the element has a size.
        if (Items is not { Count: > 0 } items || ActualWidth <= 0 || ActualHeight <= 0) return;
        const double labelYTop = 22, gap = 4;
        // plot is the height left after reserving the 22 px label strip and the gap. peak is the
        // largest amount across all groups, with an empty group counting as 0, and it is floored
        // at 1 so the division below never hits zero.
        double plot = Math.Max(0, ActualHeight - labelYTop - gap), peak = Math.Max(1, items.Max(group => group.Bars.Count == 0 ? 0 : group.Bars.Max(bar => bar.Amount)));
        // Each group gets an equal cell, and a bar is a third of the cell capped at 24 px; for
        // example, 600 px across 5 groups gives 120 px cells and 24 px bars.
        double cell = ActualWidth / items.Count, width = Math.Min(24, cell / 3);
        var labels = JournalPaint.Brush(nameof(PaperLedger.MutedBrush));
        var axis = new Pen(JournalPaint.Brush(nameof(PaperLedger.LineBrush)), 1);
        // The half-pixel offset centres the 1 px axis on a pixel row so it renders sharp.
        context.DrawLine(axis, new Point(0, plot + 0.5), new Point(ActualWidth, plot + 0.5));
        for (int i = 0; i < items.Count; i++)
        {
            // This centres the group's bars in their cell using a span of n bars plus n−1 gaps;
            // for example, a 120 px cell with two 24 px bars and a 4 px gap gives a span of 52, so
            // the first bar starts 34 px in.
            double x = i * cell + (cell - (items[i].Bars.Count * width + (items[i].Bars.Count - 1) * gap)) / 2;
            foreach (ChartBar bar in items[i].Bars)
            {
                // Height is proportional to amount/peak, negative amounts become 0, and bars under
                // 1 px are skipped. Series 1 is painted with SodiumBrush and every other series
                // with InfoBrush.
                double h = Math.Round(plot * Math.Max(0, bar.Amount) / peak);
                var brush = bar.Series == 1 ? JournalPaint.Brush(nameof(PaperLedger.SodiumBrush)) : JournalPaint.Brush(nameof(PaperLedger.InfoBrush));
                if (h >= 1) context.DrawRectangle(brush, null, new Rect(Math.Round(x), plot - h, width, h));
                x += width + gap;
            }
            // Each label is held to its cell width on one line with an ellipsis, centred, and
            // placed 6 px below the axis.
            var label = JournalPaint.Text(this, items[i].Label, 14, labels, FontWeights.SemiBold, nameof(PaperLedger.DisplayFont));
            label.MaxTextWidth = cell; label.MaxLineCount = 1;
            label.Trimming = TextTrimming.CharacterEllipsis; label.TextAlignment = TextAlignment.Center;
            context.DrawText(label, new Point(i * cell, plot + 6));
        }
    }
}

/// <summary>Les vingt-quatre heures du jour, une bande par statut de service.</summary>
public sealed class TabletDayStrip : FrameworkElement
{
    /// <summary>
    /// Bands uses a change callback rather than AffectsRender, so the callback can move the
    /// collection-change subscription from the old collection to the new one.
    /// </summary>
    public static readonly DependencyProperty BandsProperty =
        DependencyProperty.Register(nameof(Bands), typeof(IEnumerable), typeof(TabletDayStrip),
            new PropertyMetadata(null, OnBandsChanged));
    /// <summary>
    /// The default of −1 means no marker, since only values from 0 to 1 are drawn.
    /// </summary>
    public static readonly DependencyProperty NowProperty =
        DependencyProperty.Register(nameof(Now), typeof(double), typeof(TabletDayStrip),
            new FrameworkPropertyMetadata(-1d, FrameworkPropertyMetadataOptions.AffectsRender));

    public IEnumerable? Bands { get => (IEnumerable?)GetValue(BandsProperty); set => SetValue(BandsProperty, value); }
    public double Now { get => (double)GetValue(NowProperty); set => SetValue(NowProperty, value); }

    private static void OnBandsChanged(DependencyObject target, DependencyPropertyChangedEventArgs change)
    {
        var strip = (TabletDayStrip)target;
        // Unsubscribing the old collection stops it from triggering redraws of this strip after it
        // has been replaced.
        if (change.OldValue is INotifyCollectionChanged old) old.CollectionChanged -= strip.OnCollectionChanged;
        if (change.NewValue is INotifyCollectionChanged added) added.CollectionChanged += strip.OnCollectionChanged;
        strip.InvalidateVisual();
    }

    private void OnCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e) => InvalidateVisual();

    protected override void OnRender(DrawingContext context)
    {
        if (ActualWidth <= 0) return;
        const double height = 16;
        context.DrawRectangle(TabletPaint.Track, null, new Rect(0, 0, ActualWidth, height));
        // Items that are not DutyBand are ignored, and a null Bands draws only the track.
        foreach (DutyBand band in (Bands ?? Array.Empty<object>()).OfType<DutyBand>())
        {
            // From and To are clamped to the day, and a band narrower than 1 px after rounding is
            // skipped.
            double left = Math.Round(Math.Clamp(band.From, 0, 1) * ActualWidth);
            double right = Math.Round(Math.Clamp(band.To, 0, 1) * ActualWidth);
            if (right - left >= 1) context.DrawRectangle(TabletPaint.Of(band.Status), null, new Rect(left, 0, right - left, height));
        }
        // The current-time marker is 2 px wide and centred on Now, reaching 2 px above and below
        // the 16 px band.
        if (Now is >= 0 and <= 1)
            context.DrawRectangle(JournalPaint.Brush(nameof(PaperLedger.SignalBrush)), null,
                new Rect(Math.Round(Now * ActualWidth) - 1, -2, 2, height + 4));
        var mark = JournalPaint.Brush(nameof(PaperLedger.MutedBrush));
        // Captions sit at 0, 6, 12, 18 and 24 h. The first is left-aligned and the last
        // right-aligned so both stay inside the element; the others are centred, so on a 480 px
        // strip "12 h" is centred at 240.
        for (int hour = 0; hour <= 24; hour += 6)
        {
            var text = JournalPaint.Text(this, hour + " h", 13, mark, FontWeights.SemiBold, nameof(PaperLedger.DisplayFont));
            double x = hour == 0 ? 0 : hour == 24 ? ActualWidth - text.Width : ActualWidth * hour / 24 - text.Width / 2;
            context.DrawText(text, new Point(Math.Round(x), height + 4));
        }
    }
}

/// <summary>Jauge fine de ce qu'il reste, posée sur le papier d'une cellule.</summary>
public sealed class TabletMeter : FrameworkElement
{
    public static readonly DependencyProperty FractionProperty =
        DependencyProperty.Register(nameof(Fraction), typeof(double), typeof(TabletMeter),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender));
    public static readonly DependencyProperty LevelProperty =
        DependencyProperty.Register(nameof(Level), typeof(GaugeLevel), typeof(TabletMeter),
            new FrameworkPropertyMetadata(GaugeLevel.Good, FrameworkPropertyMetadataOptions.AffectsRender));
    public static readonly DependencyProperty IsAmberProperty =
        DependencyProperty.Register(nameof(IsAmber), typeof(bool), typeof(TabletMeter),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));

    /// <summary>
    /// The constructor sets a default height of 8 px.
    /// </summary>
    public TabletMeter() => Height = 8;
    public double Fraction { get => (double)GetValue(FractionProperty); set => SetValue(FractionProperty, value); }
    public GaugeLevel Level { get => (GaugeLevel)GetValue(LevelProperty); set => SetValue(LevelProperty, value); }
    public bool IsAmber { get => (bool)GetValue(IsAmberProperty); set => SetValue(IsAmberProperty, value); }

    protected override void OnRender(DrawingContext context)
    {
        if (ActualWidth <= 0 || ActualHeight <= 0) return;
        // A corner radius of half the height gives rounded, pill-shaped ends.
        double corner = ActualHeight / 2;
        context.DrawRoundedRectangle(TabletPaint.Track, null, new Rect(0, 0, ActualWidth, ActualHeight), corner, corner);
        // A NaN Fraction counts as 0 and values are clamped to 0..1, so the fill never exceeds the
        // track. The fill is drawn only from 1 px up, and IsAmber overrides the colour chosen by
        // Level.
        double amount = Math.Round(ActualWidth * Math.Clamp(double.IsNaN(Fraction) ? 0 : Fraction, 0, 1));
        if (amount >= 1)
            context.DrawRoundedRectangle(IsAmber ? JournalPaint.Brush(nameof(PaperLedger.SodiumBrush)) : JournalPaint.For(Level),
                null, new Rect(0, 0, amount, ActualHeight), corner, corner);
    }
}

/// <summary>L'historique des paiements : repères posés sur la courbe du montant qui reste.</summary>
public sealed class TabletLoanLine : FrameworkElement
{
    public static readonly DependencyProperty PointsProperty =
        DependencyProperty.Register(nameof(Points), typeof(IReadOnlyList<ChartPoint>), typeof(TabletLoanLine),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));
    public static readonly DependencyProperty MarksProperty =
        DependencyProperty.Register(nameof(Marks), typeof(IReadOnlyList<LoanMark>), typeof(TabletLoanLine),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

    public IReadOnlyList<ChartPoint>? Points { get => (IReadOnlyList<ChartPoint>?)GetValue(PointsProperty); set => SetValue(PointsProperty, value); }
    public IReadOnlyList<LoanMark>? Marks { get => (IReadOnlyList<LoanMark>?)GetValue(MarksProperty); set => SetValue(MarksProperty, value); }

    protected override void OnRender(DrawingContext context)
    {
        // X divides by Count−1, so at least two points are required, and the height must exceed
        // the 34 px reserved for label margins.
        if (Points is not { Count: >= 2 } line || ActualWidth <= 2 || ActualHeight <= 34) return;
        const double labelYTop = 30, labelYBottom = 4;
        // The 30 px top margin leaves room for mark labels above the curve. peak is floored at 1
        // to avoid division by zero.
        double plot = ActualHeight - labelYTop - labelYBottom, peak = Math.Max(1, line.Max(point => point.Amount));
        // Points are spread evenly by index, so 31 points on 600 px put index 15 at 290. Y puts
        // peak at the top of the plot and zero at its bottom.
        double X(int day) => Math.Round(ActualWidth * day / (line.Count - 1));
        double Y(double amount) => Math.Round(labelYTop + plot * (1 - amount / peak));
        var rule = new Pen(TabletPaint.Rule, 1);
        // This draws four horizontal rules at 0, ⅓, ⅔ and the full plot height.
        for (int step = 0; step <= 3; step++) { var y = Math.Round(labelYTop + plot * step / 3) + 0.5; context.DrawLine(rule, new Point(0, y), new Point(ActualWidth, y)); }
        var area = new StreamGeometry();
        using (StreamGeometryContext areaContext = area.Open())
        {
            // The fill figure starts at the bottom-left, follows every point, and ends at the
            // bottom-right; because it is closed, the bottom edge completes the shape. Its
            // segments are not stroked.
            areaContext.BeginFigure(new Point(0, labelYTop + plot), true, true);
            for (int i = 0; i < line.Count; i++) areaContext.LineTo(new Point(X(i), Y(line[i].Amount)), false, false);
            areaContext.LineTo(new Point(ActualWidth, labelYTop + plot), false, false);
        }
        area.Freeze(); context.DrawGeometry(TabletPaint.Area, null, area);
        var stroke = new StreamGeometry();
        using (StreamGeometryContext strokeContext = stroke.Open())
        {
            // The outline is a separate open, unfilled figure whose segments are stroked, so the
            // fill has no edge along its bottom or sides.
            strokeContext.BeginFigure(new Point(0, Y(line[0].Amount)), false, false);
            for (int i = 1; i < line.Count; i++) strokeContext.LineTo(new Point(X(i), Y(line[i].Amount)), true, false);
        }
        stroke.Freeze();
        var sodium = JournalPaint.Brush(nameof(PaperLedger.SodiumBrush));
        context.DrawGeometry(null, new Pen(sodium, 3) { LineJoin = PenLineJoin.Round, StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Round }, stroke);
        var marker = JournalPaint.Brush(nameof(PaperLedger.TextBrush));
        foreach (LoanMark mark in Marks ?? Array.Empty<LoanMark>())
        {
            // A mark's Day indexes the point list, and marks outside it are skipped.
            if (mark.Day < 0 || mark.Day >= line.Count) continue;
            double x = X(mark.Day), y = Y(line[mark.Day].Amount);
            // The mark on the last point uses OkBrush and all others use the line colour.
            context.DrawEllipse(mark.Day == line.Count - 1 ? JournalPaint.Brush(nameof(PaperLedger.OkBrush)) : sodium,
                null, new Point(x, y), 5.5, 5.5);
            var label = JournalPaint.Text(this, mark.Label, 14.5, marker, FontWeights.SemiBold, nameof(PaperLedger.BodyFont));
            // The label goes to the right of the marker when it fits and otherwise to its left. It
            // is then clamped to stay at or below the top-left corner, 26 px above the point.
            double left = x + 10 + label.Width <= ActualWidth ? x + 10 : x - 10 - label.Width;
            context.DrawText(label, new Point(Math.Max(0, Math.Round(left)), Math.Max(0, y - 26)));
        }
    }
}

/// <summary>La feuille où la journée des quatre statuts de service est inscrite heure par heure.</summary>
public sealed class TabletDutyGrid : FrameworkElement
{
    public static readonly DependencyProperty BandsProperty =
        DependencyProperty.Register(nameof(Bands), typeof(IEnumerable), typeof(TabletDutyGrid),
            new PropertyMetadata(null, OnBandsChanged));
    public static readonly DependencyProperty NowProperty =
        DependencyProperty.Register(nameof(Now), typeof(double), typeof(TabletDutyGrid),
            new FrameworkPropertyMetadata(-1d, FrameworkPropertyMetadataOptions.AffectsRender));
    /// <summary>
    /// These are the widths of the left caption column and the right totals column, plus the header
    /// and footer heights.
    /// </summary>
    private const double LabelWidth = 150, TotalWidth = 96, HeaderHeight = 28, FooterHeight = 26;
    /// <summary>
    /// Rows are drawn top to bottom in this order, and RowY uses a status's index here.
    /// </summary>
    private static readonly DutyStatus[] Rows = { DutyStatus.Rest, DutyStatus.Sleeper, DutyStatus.Driving, DutyStatus.OnDuty };

    public IEnumerable? Bands { get => (IEnumerable?)GetValue(BandsProperty); set => SetValue(BandsProperty, value); }
    public double Now { get => (double)GetValue(NowProperty); set => SetValue(NowProperty, value); }
    private static void OnBandsChanged(DependencyObject target, DependencyPropertyChangedEventArgs change)
    {
        var grid = (TabletDutyGrid)target;
        if (change.OldValue is INotifyCollectionChanged old) old.CollectionChanged -= grid.OnCollectionChanged;
        if (change.NewValue is INotifyCollectionChanged added) added.CollectionChanged += grid.OnCollectionChanged;
        grid.InvalidateVisual();
    }

    private void OnCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e) => InvalidateVisual();

    protected override void OnRender(DrawingContext context)
    {
        // The plot lies between the caption and totals columns, and the remaining height is shared
        // equally by the four rows.
        double plotWidth = ActualWidth - LabelWidth - TotalWidth, rowHeight = (ActualHeight - HeaderHeight - FooterHeight) / Rows.Length;
        double X(double fraction) => LabelWidth + Math.Round(Math.Clamp(fraction, 0, 1) * plotWidth);
        // This returns the vertical centre of a status's row; a status not in Rows falls back to
        // the first row through Math.Max.
        double RowY(DutyStatus id) => HeaderHeight + (Math.Max(0, Array.IndexOf(Rows, id)) + 0.5) * rowHeight;
        // The grid is skipped when the plot is narrower than 10 px or a row is 8 px or less.
        if (plotWidth <= 10 || rowHeight <= 8) return;
        double plotBottom = HeaderHeight + rowHeight * Rows.Length;
        var mark = JournalPaint.Brush(nameof(PaperLedger.MutedBrush));
        var ink = JournalPaint.Brush(nameof(PaperLedger.TextBrush));
        var rule = new Pen(TabletPaint.Rule, 1);
        var carbon = new Pen(JournalPaint.Brush(nameof(PaperLedger.LineBrush)), 1);
        context.DrawRectangle(TabletPaint.Area, null, new Rect(LabelWidth, HeaderHeight, plotWidth, plotBottom - HeaderHeight));
        // There are 25 hour lines, with every sixth hour in the darker pen. Captions appear every
        // two hours from 0 to 22 and are clamped so they neither leave the left edge nor run into
        // the totals column.
        for (int hour = 0; hour <= 24; hour++)
        {
            var hourX = X(hour / 24.0) + 0.5;
            context.DrawLine(hour % 6 == 0 ? carbon : rule, new Point(hourX, HeaderHeight), new Point(hourX, plotBottom));
            if (hour % 2 != 0 || hour == 24) continue;
            string caption = hour == 0 ? "minuit" : hour == 12 ? "midi" : hour.ToString(global::System.Globalization.CultureInfo.InvariantCulture);
            var text = JournalPaint.Text(this, caption, 14, mark, FontWeights.SemiBold, nameof(PaperLedger.DisplayFont));
            context.DrawText(text, new Point(Math.Clamp(hourX - text.Width / 2, 0, Math.Max(0, ActualWidth - TotalWidth - text.Width)), 3));
        }
        var total = JournalPaint.Text(this, "TOTAL", 14, mark, FontWeights.ExtraBold, nameof(PaperLedger.DisplayFont));
        context.DrawText(total, new Point(ActualWidth - total.Width, 3));
        // Bands are sorted by start, because the transition connectors below compare each band
        // with the one drawn just before it.
        List<DutyBand> ruled = (Bands ?? Array.Empty<object>()).OfType<DutyBand>().OrderBy(band => band.From).ToList();
        for (int i = 0; i < Rows.Length; i++)
        {
            var rowLineY = Math.Round(HeaderHeight + i * rowHeight) + 0.5;
            context.DrawLine(carbon, new Point(LabelWidth, rowLineY), new Point(LabelWidth + plotWidth, rowLineY));
            DutyStatus status = Rows[i];
            var isDriving = status == DutyStatus.Driving;
            var totalInk = JournalPaint.Brush(isDriving ? nameof(PaperLedger.SodiumBrush) : nameof(PaperLedger.TextBrush));
            // The driving row's caption uses ink and its total uses SodiumBrush; the other rows
            // use muted captions and ink totals.
            var text = JournalPaint.Text(this, Messages.DutyStatusText(status).ToUpperInvariant(), 17, isDriving ? ink : mark, FontWeights.ExtraBold, nameof(PaperLedger.DisplayFont));
            context.DrawText(text, new Point(LabelWidth - 14 - text.Width, RowY(status) - text.Height / 2));
            // A row's total is the summed fraction lengths of its bands times
            // Logbook.MinutesPerDay, rounded. For example, bands 0.25–0.5 and 0.75–0.8 add up to
            // 0.3 of a day.
            long minutes = (long)Math.Round(ruled.Where(band => band.Status == status).Sum(band => band.To - band.From) * Logbook.MinutesPerDay);
            var sum = JournalPaint.Text(this, Messages.FormatGameDuration(minutes), 21, isDriving ? totalInk : ink, FontWeights.ExtraBold, nameof(PaperLedger.DisplayFont));
            context.DrawText(sum, new Point(ActualWidth - sum.Width, RowY(status) - sum.Height / 2));
        }
        context.DrawLine(carbon, new Point(LabelWidth, plotBottom + 0.5), new Point(LabelWidth + plotWidth, plotBottom + 0.5));
        DutyBand? earlier = null;
        foreach (DutyBand band in ruled)
        {
            // Each band is at least 1 px wide so that very short spans stay visible.
            double left = X(band.From), right = Math.Max(left + 1, X(band.To));
            // When a band begins within 0.0008 of the previous band's end and changes status, a 2
            // px vertical bar joins the two row centres, producing a stepped line across the rows.
            if (earlier is not null && Math.Abs(earlier.To - band.From) < 0.0008 && earlier.Status != band.Status)
            {
                double above = RowY(earlier.Status), below = RowY(band.Status);
                context.DrawRectangle(ink, null, new Rect(left - 1, Math.Min(above, below), 2, Math.Abs(below - above)));
            }
            context.DrawRectangle(TabletPaint.Of(band.Status), null, new Rect(left, RowY(band.Status) - 6, right - left, 12));
            earlier = band;
        }
        if (Now is >= 0 and <= 1)
        {
            var nowX = X(Now);
            // The time after Now is shaded up to the right edge of the plot. The signal line
            // overshoots the plot by 4 px at each end.
            context.DrawRectangle(JournalPaint.Brush(nameof(PaperLedger.NightDeepBrush)), null, new Rect(nowX, HeaderHeight + 1, LabelWidth + plotWidth - nowX, plotBottom - HeaderHeight - 1));
            context.DrawRectangle(JournalPaint.Brush(nameof(PaperLedger.SignalBrush)), null, new Rect(nowX - 1, HeaderHeight - 4, 2, plotBottom - HeaderHeight + 8));
            // The elapsed part of the day is converted to minutes for the flag text.
            var stamp = (long)Math.Round(Now * Logbook.MinutesPerDay);
            var flag = JournalPaint.Text(this, "MAINTENANT  ·  " + Messages.FormatGameDuration(stamp), 14, JournalPaint.Brush(nameof(PaperLedger.SignalBrush)), FontWeights.ExtraBold, nameof(PaperLedger.DisplayFont));
            // The flag is centred under the marker but clamped between the caption column and the
            // totals column.
            context.DrawText(flag, new Point(Math.Clamp(nowX - flag.Width / 2, LabelWidth, Math.Max(LabelWidth, ActualWidth - TotalWidth - flag.Width)), plotBottom + 6));
        }
    }
}
