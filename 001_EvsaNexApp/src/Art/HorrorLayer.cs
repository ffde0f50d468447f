/*
 * Base canvas for decorative layers. Subclasses draw in `Build` and register animations through
 * `Loop`. The base clears and rebuilds on every size change and attaches or detaches all
 * registered animations at once. Animations run only when `Motion.Enabled` is set,
 * `Motion.AmbientPaused` is not, the layer is loaded and visible, and `Motion.GetCovered` returns
 * false. `Update` re-checks these on load, on visibility change, on `Motion.StateChanged` and
 * after each rebuild. Hit testing is off and content is clipped to the layer's bounds.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace EvsaNex.App.Art;

/// <summary>
/// Common lifetime and accessibility rules for our authored shared graphics: hit-testing
/// disabled and animation clock rooted at the host's visibility.
/// </summary>
public abstract class HorrorLayer : Canvas
{
    /// <summary>
    /// Any shorter requested duration is raised to this value.
    /// </summary>
    public const double MinCycleSeconds = 3.6;

    private static readonly IEasingFunction Ease = Freeze(new SineEase
    {
        EasingMode = EasingMode.EaseInOut,
    });

    /// <summary>
    /// Each entry holds what `Run` needs to attach a timeline to its target, or to detach it.
    /// </summary>
    private readonly List<(IAnimatable Target, DependencyProperty Property, AnimationTimeline Timeline)> _loops = new();

    private bool _running;

    protected HorrorLayer()
    {
        IsHitTestVisible = false;
        ClipToBounds = true;
        // The `Motion` handler is attached while loaded and removed on unload, so an unloaded
        // layer stops reacting to motion changes.
        Loaded += (_, _) =>
        {
            Motion.StateChanged += Update;
            Update();
        };
        Unloaded += (_, _) =>
        {
            Motion.StateChanged -= Update;
            Run(false);
        };
        IsVisibleChanged += (_, _) => Update();
        SizeChanged += (_, _) => Rebuild();
    }

    protected abstract void Build(double width, double height);

    protected void Loop(IAnimatable target, DependencyProperty property,
        double from, double to, double seconds, double delay = 0)
    {
        // Example: `Loop(..., 2.0)` runs 3.6 s each way. `AutoReverse` makes a full period twice
        // the duration, and the delay applies once before the first cycle.
        var duration = Math.Max(seconds, MinCycleSeconds);
        var timeline = new DoubleAnimation(from, to, TimeSpan.FromSeconds(duration))
        {
            AutoReverse = true,
            RepeatBehavior = RepeatBehavior.Forever,
            BeginTime = TimeSpan.FromSeconds(delay),
            EasingFunction = Ease,
        };
        Timeline.SetDesiredFrameRate(timeline, 20);
        // Frozen so the same timeline can be attached again each time `Run` restarts.
        timeline.Freeze();
        _loops.Add((target, property, timeline));
    }

    protected void Put(UIElement element, double left, double top)
    {
        SetLeft(element, left);
        SetTop(element, top);
        Children.Add(element);
    }

    protected static Path Shape(Geometry data, Brush? fill, Brush? stroke = null,
        double thickness = 0) => new()
        {
            Data = data,
            Fill = fill,
            Stroke = stroke,
            StrokeThickness = thickness,
            StrokeStartLineCap = PenLineCap.Round,
            StrokeEndLineCap = PenLineCap.Round,
        };

    protected static SolidColorBrush Solid(Color color, byte alpha = 255)
        => Freeze(new SolidColorBrush(Color.FromArgb(alpha, color.R, color.G, color.B)));

    protected static RadialGradientBrush Halo(Color color, byte alpha) => Freeze(new RadialGradientBrush(
        Color.FromArgb(alpha, color.R, color.G, color.B),
        Color.FromArgb(0, color.R, color.G, color.B)));

    protected static Ellipse Fog(double width, double height, Color color, byte alpha) =>
        new() { Width = width, Height = height, Fill = Halo(color, alpha) };

    protected static T Freeze<T>(T freezable) where T : Freezable
    {
        freezable.Freeze();
        return freezable;
    }

    /// <summary>
    /// Animations are detached before the children and list are cleared, so no old target keeps
    /// running. `Build` is skipped at zero size. `Update` then starts the new loops if conditions
    /// allow.
    /// </summary>
    private void Rebuild()
    {
        Run(false);
        Children.Clear();
        _loops.Clear();
        if (ActualWidth > 0 && ActualHeight > 0) Build(ActualWidth, ActualHeight);
        Update();
    }

    private void Update() => Run(Motion.Enabled && !Motion.AmbientPaused && IsLoaded && IsVisible
        && !Motion.GetCovered(this));

    private void Run(bool run)
    {
        // Only a repeated start is skipped. A stop always walks the list and passes null, which
        // removes the animation so the property returns to its base value. `Rebuild` relies on
        // this: its stop resets `_running`, letting the following start go through.
        if (run == _running && run) return;
        _running = run;
        foreach (var (target, property, timeline) in _loops)
            target.BeginAnimation(property, run ? timeline : null);
    }
}
