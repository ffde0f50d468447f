/*
 * A WPF Grid that plays progress as a pumpkin moving across a dark track, with a gradient trail
 * behind it and a row of dots ahead. Setting Value calls Move, which either animates or directly
 * sets the private Shown property. Every change of Shown calls Lay, which positions the pumpkin,
 * widens the trail and clips away the dots already passed. Size changes rebuild the dots and lay
 * everything out again. A separate looping animation on the mouth's ScaleY runs only while
 * UpdateChomp's conditions hold, and Loaded and Unloaded subscribe to and unsubscribe from
 * Motion.StateChanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace EvsaNex.App.Art;

/// <summary>
///     THE PUMPKIN EATER — a progress bar that is played, not displayed. A little pumpkin
///     creeps to the end while "eating" the candy it passes (the trail fills from candy
///     violet to flame orange). The value eases rather than jumping; the eater chomps while
///     progress is under way.
/// </summary>
public sealed class PumpkinProgress : Grid
{
    /// <summary>
    /// Value's change callback hands the new value to Move; Lay clamps what is drawn to the range 0
    /// to 1.
    /// </summary>
    public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
        nameof(Value), typeof(double), typeof(PumpkinProgress),
        new PropertyMetadata(0d, (bar, change) => ((PumpkinProgress)bar).Move((double)change.NewValue)));

    private const double BarHeight = 42;
    private const double EaterWidth = 44;
    private const double DotStep = 13;
    private const double MouthRest = 0.55;

    /// <summary>
    /// Shown is the position actually drawn, and its callback re-lays on every change, so each
    /// animation frame moves the pumpkin.
    /// </summary>
    private static readonly DependencyProperty ShownProperty = DependencyProperty.Register(
        nameof(Shown), typeof(double), typeof(PumpkinProgress),
        new PropertyMetadata(0d, (bar, _) => ((PumpkinProgress)bar).Lay()));

    private static readonly TimeSpan Glide = TimeSpan.FromMilliseconds(400);

    private readonly Canvas _candy;
    private readonly Border _trail;
    private readonly Canvas _eater;
    private readonly ScaleTransform _mouth;
    private readonly TranslateTransform _eaterAt = new();
    /// <summary>
    /// The width the dots were last built for, used by RebuildCandy to skip rebuilds under one
    /// pixel of change.
    /// </summary>
    private double _dotsWidth;
    /// <summary>
    /// Lets UpdateChomp act only when the chomping state flips, rather than restarting the
    /// animation on each call.
    /// </summary>
    private bool _isChomping;

    public PumpkinProgress()
    {
        _candy = new Canvas { IsHitTestVisible = false };
        Height = BarHeight;
        ClipToBounds = true;
        IsHitTestVisible = false;
        MinWidth = 60;

        // The track under the candy.
        Children.Add(new Border
        {
            CornerRadius = new CornerRadius(4),
            Background = new SolidColorBrush(Color.FromArgb(0xE0, 0x0C, 0x06, 0x18)),
            BorderBrush = new SolidColorBrush(Color.FromArgb(0x55, 0x8E, 0x4D, 0xD6)),
            BorderThickness = new Thickness(0, 1, 0, 1)
        });
        _trail = new Border
        {
            HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Center,
            Height = 12, CornerRadius = new CornerRadius(6), Background = new LinearGradientBrush(
                Color.FromArgb(0x30, 0x8E, 0x4D, 0xD6), Color.FromArgb(0xE0, 0xFF, 0x8A, 0x1F), 0),
            Width = 0
        };
        Children.Add(_trail);
        Children.Add(_candy);
        var pumpkin = HalloweenArt.EatingPumpkin(out _mouth);
        var size = 38 / pumpkin.Height;
        pumpkin.RenderTransform = new ScaleTransform(size, size);
        _eater = new Canvas { Width = EaterWidth, Height = BarHeight, HorizontalAlignment = HorizontalAlignment.Left, RenderTransform = _eaterAt };
        Canvas.SetTop(pumpkin, 2);
        Canvas.SetLeft(pumpkin, (EaterWidth - pumpkin.Width * size) / 2);
        _eater.Children.Add(pumpkin);
        Children.Add(_eater);
        _mouth.ScaleY = MouthRest;
        SizeChanged += (_, _) => { RebuildCandy(); Lay(); };
        IsVisibleChanged += (_, _) => UpdateChomp();
        Loaded += (_, _) => { Motion.StateChanged += UpdateChomp; UpdateChomp(); };
        Unloaded += (_, _) => { Motion.StateChanged -= UpdateChomp; StopChomp(); };
    }

    public double Value { get => (double)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
    private double Shown => (double)GetValue(ShownProperty);

    /// <summary>Ease toward a higher value; jump when motion is off, before loading, or when going back.</summary>
    private void Move(double value)
    {
        // Only forward moves glide. In every other case the running animation is cleared first,
        // because an active animation would otherwise hide the local value set next.
        if (Motion.Enabled && IsLoaded && value > Shown)
            BeginAnimation(ShownProperty, Motion.Tween(Shown, value, Glide, Motion.Out));
        else
        {
            BeginAnimation(ShownProperty, null);
            SetValue(ShownProperty, value);
        }
        UpdateChomp();
    }

    /// <summary>Lay the pumpkin, the trail, and the candy not yet passed.</summary>
    private void Lay()
    {
        // Example: with ActualWidth 244, track is 200, Shown 0.5 gives head 100, the trail becomes
        // 122 wide, and the candy clip starts at 135.2.
        var track = Math.Max(0, ActualWidth - EaterWidth);
        var head = Math.Clamp(Shown, 0, 1) * track;
        _eaterAt.X = head;
        _trail.Width = head + 22;

        // The candy ahead of the mouth.
        _candy.Clip = new RectangleGeometry(new Rect(head + EaterWidth * 0.8, 0, Math.Max(0, ActualWidth), BarHeight));
    }

    /// <summary>Rebuild the candy from the bar's width: alternate orange and violet dots.</summary>
    private void RebuildCandy()
    {
        // Sub-pixel width changes keep the existing dots.
        if (Math.Abs(ActualWidth - _dotsWidth) < 1) return;
        _dotsWidth = ActualWidth;
        _candy.Children.Clear();
        var flame = new SolidColorBrush(Color.FromRgb(0xFF, 0x8A, 0x1F));
        var candy = new SolidColorBrush(Color.FromRgb(0xA2, 0x7E, 0xDC));
        // Frozen brushes are read-only, so the same two can be shared by every dot.
        flame.Freeze(); candy.Freeze();
        var index = 0;
        // Dots start past the eater's width, every 13 units, stopping 6 short of the edge. Index
        // 0, 3, 6 and so on are 6 wide, the others 4; even indices are orange, odd ones violet.
        for (var x = EaterWidth; x < ActualWidth - 6; x += DotStep)
        {
            var each = index % 3 == 0 ? 6d : 4d;
            var dot = new Ellipse { Width = each, Height = each, Fill = index % 2 == 0 ? flame : candy };
            Canvas.SetLeft(dot, x);
            Canvas.SetTop(dot, (BarHeight - each) / 2);
            _candy.Children.Add(dot);
            index++;
        }
    }

    /// <summary>Chomp while the bar is visible and animating; rest otherwise.</summary>
    private void UpdateChomp()
    {
        // This tests Value rather than Shown, so the chomping stops as soon as Value reaches 1,
        // even while the glide is still running.
        var chomping = Motion.Enabled && !Motion.AmbientPaused && IsLoaded && IsVisible && Value is > 0 and < 1;
        if (chomping == _isChomping) return;
        if (!chomping) { StopChomp(); return; }
        _isChomping = true;
        var chomp = new DoubleAnimation(0.15, 1, TimeSpan.FromMilliseconds(260))
        { AutoReverse = true, RepeatBehavior = RepeatBehavior.Forever };
        Timeline.SetDesiredFrameRate(chomp, 15);
        _mouth.BeginAnimation(ScaleTransform.ScaleYProperty, chomp);
    }

    private void StopChomp()
    {
        _isChomping = false;
        // The animation is removed before the rest pose is set, since a running animation would
        // hide the local value.
        _mouth.BeginAnimation(ScaleTransform.ScaleYProperty, null);
        _mouth.ScaleY = MouthRest;
    }
}
