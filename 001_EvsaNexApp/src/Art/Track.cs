using System.Windows.Media.Animation;

namespace EvsaNex.App.Art;

/// <summary>
/// One animated value of a skit, written step by step from its start at time 0: every step starts
/// where the last one ended, so <see cref="Time"/> and <see cref="Value"/> are always the end of
/// the track so far. Times are seconds from the skit's start; the stage's Play turns the steps into
/// key frames.
/// </summary>
internal sealed class Track
{
    /// <summary>Eases in and out: a start and a stop without a jolt.</summary>
    public static readonly IEasingFunction Smooth = Freeze(new SineEase { EasingMode = EasingMode.EaseInOut });

    /// <summary>Even deceleration down to a stop: the speed falls linearly to zero.</summary>
    private static readonly IEasingFunction Braking = Freeze(new QuadraticEase { EasingMode = EasingMode.EaseOut });

    /// <summary>Even acceleration from a stop, the mirror of braking.</summary>
    private static readonly IEasingFunction Pulling = Freeze(new QuadraticEase { EasingMode = EasingMode.EaseIn });

    private readonly double _start;
    private readonly List<DoubleKeyFrame> _frames = [];

    public Track(double start)
    {
        _start = start;
        Value = start;
    }

    /// <summary>When the track ends so far, in seconds from the skit's start.</summary>
    public double Time { get; private set; }

    /// <summary>The value the track ends on so far.</summary>
    public double Value { get; private set; }

    /// <summary>Keeps the value until the given time; a time already passed changes nothing.</summary>
    public Track HoldUntil(double time)
    {
        if (time > Time)
        {
            Time = time;
            Add(new LinearDoubleKeyFrame(Value, At(Time)));
        }

        return this;
    }

    public Track Hold(double seconds) => HoldUntil(Time + seconds);

    /// <summary>Moves to the value over the given seconds, linearly unless an easing is given.</summary>
    public Track To(double value, double seconds, IEasingFunction? easing = null)
    {
        Time += Math.Max(0, seconds);
        Value = value;
        Add(new EasingDoubleKeyFrame(value, At(Time), easing));
        return this;
    }

    /// <summary>Sets the value at once, without passing through the values between.</summary>
    public Track Jump(double value)
    {
        Value = value;
        Add(new DiscreteDoubleKeyFrame(value, At(Time)));
        return this;
    }

    /// <summary>Travels to the value at a steady speed, in units per second.</summary>
    public Track Cruise(double to, double speed) => To(to, Math.Abs(to - Value) / Math.Abs(speed));

    /// <summary>
    /// Slows from the speed to a stop right on the value: an even deceleration covers the distance
    /// in twice the time a steady run would take.
    /// </summary>
    public Track Brake(double to, double speed) => To(to, 2 * Math.Abs(to - Value) / Math.Abs(speed), Braking);

    /// <summary>Pulls away from a stop and reaches the speed on the value, the mirror of <see cref="Brake"/>.</summary>
    public Track Pull(double to, double speed) => To(to, 2 * Math.Abs(to - Value) / Math.Abs(speed), Pulling);

    /// <summary>
    /// Swings between the two values, a swing about every <paramref name="step"/> seconds, for the
    /// given seconds, and comes back to where it was: a leg's stride or an arm's shake.
    /// </summary>
    public Track Swing(double from, double to, double step, double seconds)
    {
        var rest = Value;
        var swings = Math.Max(1, (int)Math.Round(seconds / step));
        var each = seconds / swings;
        for (var swing = 0; swing < swings; swing++)
        {
            To(swing == swings - 1 ? rest : swing % 2 == 0 ? from : to, each, Smooth);
        }

        return this;
    }

    /// <summary>The steps as one animation from the skit's start, holding its end.</summary>
    internal DoubleAnimationUsingKeyFrames ToTimeline()
    {
        var timeline = new DoubleAnimationUsingKeyFrames
        {
            Duration = TimeSpan.FromSeconds(Math.Max(Time, 0.001)),
            FillBehavior = FillBehavior.HoldEnd,
        };
        timeline.KeyFrames.Add(new DiscreteDoubleKeyFrame(_start, KeyTime.FromTimeSpan(TimeSpan.Zero)));
        foreach (var frame in _frames)
        {
            timeline.KeyFrames.Add(frame);
        }

        return timeline;
    }

    /// <summary>Frames are frozen so one track can be played onto several properties.</summary>
    private void Add(DoubleKeyFrame frame) => _frames.Add(Freeze(frame));

    private static KeyTime At(double seconds) => KeyTime.FromTimeSpan(TimeSpan.FromSeconds(seconds));

    private static T Freeze<T>(T freezable) where T : System.Windows.Freezable
    {
        freezable.Freeze();
        return freezable;
    }
}
