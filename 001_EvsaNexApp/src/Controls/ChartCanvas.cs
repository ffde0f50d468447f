using System.Collections;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace EvsaNex.App.Controls;

/// <summary>
/// Base of the journal's charts: the items are drawn again whenever they or the size change, and
/// the marks a chart returns come in one after the other when the chart is shown or its items
/// change. A resize redraws without the entrance.
/// </summary>
public abstract class ChartCanvas : Canvas
{
    public static readonly DependencyProperty ItemsProperty =
        DependencyProperty.Register(nameof(Items), typeof(IEnumerable), typeof(ChartCanvas),
            new PropertyMetadata(null, OnItemsChanged));

    /// <summary>Only the first few marks are staggered; the rest come in with the last of them.</summary>
    private const int MaxStaggeredMarks = 8;

    /// <summary>Opacity of the other marks while one is under the pointer.</summary>
    private const double Dimmed = 0.45;

    protected ChartCanvas()
    {
        SizeChanged += (_, _) => Draw(reveal: false);
        IsVisibleChanged += (_, change) =>
        {
            if (change.NewValue is true)
            {
                Draw(reveal: true);
            }
        };
    }

    public IEnumerable? Items
    {
        get => (IEnumerable?)GetValue(ItemsProperty);
        set => SetValue(ItemsProperty, value);
    }

    protected Brush Line => JournalPaint.Brush(PaperLedger.LineBrush);

    protected Brush Muted => JournalPaint.Brush(PaperLedger.MutedBrush);

    /// <summary>The colour of the page behind the chart.</summary>
    protected Brush Surface => JournalPaint.Brush(PaperLedger.SurfaceBrush);

    /// <summary>The brush of a series, numbered from 1 as the view models number them.</summary>
    protected static Brush Series(int series) => JournalPaint.Brush($"Series{series}Brush");

    /// <summary>
    /// Adds the chart's elements to <see cref="Panel.Children"/> and returns the marks: the
    /// elements that come in on reveal.
    /// </summary>
    protected abstract IReadOnlyList<FrameworkElement> Build(IReadOnlyList<object> items, Size size);

    /// <summary>Draws the chart again, with its entrance.</summary>
    protected void Rebuild() => Draw(reveal: true);

    /// <summary>The mark fades in after its delay; charts add their own movement.</summary>
    protected virtual void Reveal(FrameworkElement mark, TimeSpan delay)
    {
        mark.Opacity = 0;
        mark.BeginAnimation(OpacityProperty, Motion.Tween(0, 1, Motion.Panel, Motion.Out, delay));
    }

    protected static TextBlock Label(string text, double size, Brush foreground, FontWeight? weight = null,
        string fontKey = PaperLedger.BodyFont) => new()
        {
            Text = text,
            FontSize = size,
            Foreground = foreground,
            FontWeight = weight ?? FontWeights.Normal,
            FontFamily = JournalPaint.Font(fontKey),
            IsHitTestVisible = false,
        };

    protected static void Place(UIElement element, double left, double top)
    {
        SetLeft(element, left);
        SetTop(element, top);
    }

    /// <summary>
    /// The round top of a scale: the first of 1, 2, 5 and 10 times a power of ten that reaches the
    /// value, so its half is round too (2 000 for 1 730, half 1 000). Nothing to scale gives 1.
    /// </summary>
    protected static double NiceCeiling(double value)
    {
        if (value <= 0 || !double.IsFinite(value))
        {
            return 1;
        }

        var power = Math.Pow(10, Math.Floor(Math.Log10(value)));
        foreach (var step in new[] { 1.0, 2.0, 5.0 })
        {
            if (step * power >= value)
            {
                return step * power;
            }
        }

        return 10 * power;
    }

    /// <summary>While the pointer is over the mark, the other marks step back.</summary>
    protected static void Highlight(FrameworkElement mark, IReadOnlyList<FrameworkElement> marks)
    {
        mark.MouseEnter += (_, _) =>
        {
            foreach (var other in marks)
            {
                Fade(other, ReferenceEquals(other, mark) ? 1 : Dimmed);
            }
        };
        mark.MouseLeave += (_, _) =>
        {
            foreach (var other in marks)
            {
                Fade(other, 1);
            }
        };
    }

    private static void Fade(FrameworkElement mark, double opacity)
    {
        if (!Motion.Enabled)
        {
            mark.BeginAnimation(OpacityProperty, null);
            mark.Opacity = opacity;
            return;
        }

        // From wherever the reveal or the last fade left it.
        mark.BeginAnimation(OpacityProperty, new DoubleAnimation(opacity, Motion.Micro) { EasingFunction = Motion.Out });
    }

    private static void OnItemsChanged(DependencyObject target, DependencyPropertyChangedEventArgs change)
    {
        var chart = (ChartCanvas)target;
        // A collection that changes in place redraws the chart as a new list would.
        if (change.OldValue is INotifyCollectionChanged old)
        {
            old.CollectionChanged -= chart.OnCollectionChanged;
        }

        if (change.NewValue is INotifyCollectionChanged added)
        {
            added.CollectionChanged += chart.OnCollectionChanged;
        }

        chart.Rebuild();
    }

    private void OnCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e) => Rebuild();

    private void Draw(bool reveal)
    {
        Children.Clear();
        if (ActualWidth <= 0 || ActualHeight <= 0)
        {
            return;
        }

        var items = Items?.Cast<object>().ToList() ?? [];
        var marks = Build(items, new Size(ActualWidth, ActualHeight));
        if (!reveal || !Motion.Enabled || !IsVisible)
        {
            return;
        }

        for (var index = 0; index < marks.Count; index++)
        {
            Reveal(marks[index], Motion.Stagger * Math.Min(index, MaxStaggeredMarks));
        }
    }
}
