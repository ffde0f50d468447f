using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace EvsaNex.App.Art;

/// <summary>
/// Where one skit plays: three layers of the road scene (behind the far traffic's front, the near
/// lane, and over everything) in stage coordinates, which stay fixed to the road while the road
/// itself scrolls left by <see cref="Drift"/> units a second. Every animation of the skit runs on a
/// clock started with the stage, so the skit pauses and resumes as one, and the stage reports when
/// its last animation and action are done.
/// </summary>
internal sealed class GagStage
{
    /// <summary>How fast the road scrolls left under the skit, in units per second.</summary>
    public const double Drift = 22;

    /// <summary>How long the drift clock runs: far longer than any skit.</summary>
    private const double Horizon = 600;

    /// <summary>The stage lingers this long after its last animation before it reports the end.</summary>
    private const double Linger = 0.3;

    private readonly TranslateTransform _drift = new();
    private readonly AnimationClock _driftClock;
    private readonly List<(IAnimatable Target, DependencyProperty Property, AnimationClock Clock)> _played = [];
    private readonly List<(double At, Action Action)> _cues = [];
    private double _end;
    private bool _finished;

    public GagStage(Canvas far, Canvas near, Canvas top, double width)
    {
        Far = far;
        Near = near;
        Top = top;
        Width = width;
        foreach (var layer in new[] { far, near, top })
        {
            layer.RenderTransform = _drift;
        }

        _driftClock = new DoubleAnimation(0, -Drift * Horizon, TimeSpan.FromSeconds(Horizon)).CreateClock();
        _driftClock.CurrentTimeInvalidated += (_, _) => Tick();
        _drift.ApplyAnimationClock(TranslateTransform.XProperty, _driftClock);
    }

    /// <summary>Raised once, when every animation and every action of the skit is done.</summary>
    public event Action? Finished;

    public Canvas Far { get; }

    public Canvas Near { get; }

    public Canvas Top { get; }

    /// <summary>The width of the screen the skit plays across.</summary>
    public double Width { get; }

    /// <summary>Where a stage x is on the screen at the given second of the skit.</summary>
    public static double ScreenX(double x, double at) => x - Drift * at;

    public void Place(Canvas layer, UIElement element, double left, double top)
    {
        Canvas.SetLeft(element, left);
        Canvas.SetTop(element, top);
        layer.Children.Add(element);
    }

    public void Play(IAnimatable target, DependencyProperty property, Track track)
    {
        Play(target, property, track.ToTimeline());
    }

    public void Play(IAnimatable target, DependencyProperty property, AnimationTimeline timeline)
    {
        var clock = timeline.CreateClock();
        target.ApplyAnimationClock(property, clock);
        _played.Add((target, property, clock));
        _end = Math.Max(_end, EndOf(timeline));
    }

    /// <summary>Runs the action when the skit reaches the given second.</summary>
    public void At(double seconds, Action action)
    {
        _cues.Add((seconds, action));
        _end = Math.Max(_end, seconds);
    }

    public void Pause()
    {
        _driftClock.Controller?.Pause();
        foreach (var (_, _, clock) in _played)
        {
            clock.Controller?.Pause();
        }
    }

    public void Resume()
    {
        _driftClock.Controller?.Resume();
        foreach (var (_, _, clock) in _played)
        {
            clock.Controller?.Resume();
        }
    }

    /// <summary>Takes the skit off the road: its animations are released and its layers emptied.</summary>
    public void Clear()
    {
        _finished = true;
        _cues.Clear();
        foreach (var (target, property, _) in _played)
        {
            target.ApplyAnimationClock(property, null);
        }

        _played.Clear();
        _drift.ApplyAnimationClock(TranslateTransform.XProperty, null);
        _driftClock.Controller?.Stop();
        Far.Children.Clear();
        Near.Children.Clear();
        Top.Children.Clear();
    }

    private void Tick()
    {
        if (_finished || _driftClock.CurrentTime is not { } now)
        {
            return;
        }

        var seconds = now.TotalSeconds;
        // Cues are run in the order of their times; an action may add a cue of its own.
        foreach (var cue in _cues.Where(cue => cue.At <= seconds).OrderBy(cue => cue.At).ToList())
        {
            _cues.Remove(cue);
            cue.Action();
        }

        if (_cues.Count == 0 && seconds >= _end + Linger)
        {
            _finished = true;
            Finished?.Invoke();
        }
    }

    /// <summary>When a timeline stops changing, in seconds from the start; a forever one counts its first run.</summary>
    private static double EndOf(Timeline timeline)
    {
        var begin = timeline.BeginTime?.TotalSeconds ?? 0;
        if (timeline.RepeatBehavior.HasDuration)
        {
            return begin + timeline.RepeatBehavior.Duration.TotalSeconds;
        }

        var once = timeline.Duration.HasTimeSpan ? timeline.Duration.TimeSpan.TotalSeconds : 0;
        var times = timeline.RepeatBehavior.HasCount ? timeline.RepeatBehavior.Count : 1;
        return begin + once * times * (timeline.AutoReverse ? 2 : 1);
    }
}
