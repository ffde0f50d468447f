using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace EvsaNex.App.Art;

/// <summary>
/// A figure of a skit, over a <see cref="RoadFigure"/>: it steps out of a cab, walks, complains and
/// climbs back in. Its tracks — position, facing, visibility and the four limbs — are kept in step,
/// each action starting when the last one ended at <see cref="Now"/>. Positions are the figure's
/// centre, in stage units.
/// </summary>
internal sealed class GagWalker
{
    /// <summary>How long stepping out of or into a cab takes.</summary>
    private const double Door = 0.25;

    /// <summary>One stride, in seconds.</summary>
    private const double Stride = 0.22;

    private readonly GagStage _stage;
    private readonly RoadFigure _figure;
    private readonly double _scale;
    private readonly double _ground;
    private readonly ScaleTransform _face;
    private readonly TranslateTransform _move = new();
    private readonly Track _x;
    private readonly Track _facing;
    private readonly Track _shown;
    private readonly Track _frontArm;
    private readonly Track _backArm;
    private readonly Track _frontLeg;
    private readonly Track _backLeg;

    /// <summary>The figure is out of sight and still until <paramref name="appearAt"/>.</summary>
    public GagWalker(GagStage stage, Canvas layer, Color shirt, Color cap, double scale, double ground, double x,
        bool facesLeft, double appearAt)
    {
        _stage = stage;
        _scale = scale;
        _ground = ground;
        _figure = new RoadFigure(shirt, cap) { Opacity = 0 };
        // Scaled and turned about the figure's middle, its feet on the ground line.
        _face = new ScaleTransform(facesLeft ? -scale : scale, scale, RoadFigure.FigureWidth / 2, 0);
        _figure.RenderTransform = new TransformGroup { Children = { _face, _move } };
        _move.X = x;
        stage.Place(layer, _figure, -RoadFigure.FigureWidth / 2, ground - RoadFigure.FigureHeight * scale);
        _x = new Track(x);
        _facing = new Track(_face.ScaleX);
        _shown = new Track(0);
        _frontArm = new Track(0);
        _backArm = new Track(0);
        _frontLeg = new Track(0);
        _backLeg = new Track(0);
        Wait(appearAt);
    }

    /// <summary>When the figure's last action ends, in seconds from the skit's start.</summary>
    public double Now => All.Max(track => track.Time);

    public double CenterX => _x.Value;

    /// <summary>The top of the head on the layer, where a speech bubble's tail points.</summary>
    public double HeadTop => _ground - (RoadFigure.FigureHeight - 3) * _scale;

    private Track[] All => [_x, _facing, _shown, _frontArm, _backArm, _frontLeg, _backLeg];

    /// <summary>Steps out of the cab.</summary>
    public GagWalker GetOut()
    {
        Align();
        _shown.To(1, Door);
        return Align();
    }

    /// <summary>Climbs back into the cab, out of sight.</summary>
    public GagWalker GetIn()
    {
        Align();
        _shown.To(0, Door);
        return Align();
    }

    public GagWalker Wait(double seconds) => Align(Now + seconds);

    /// <summary>Walks to the centre x at the given speed in units per second, facing the way it goes.</summary>
    public GagWalker WalkTo(double x, double speed)
    {
        Align();
        var seconds = Math.Abs(x - _x.Value) / Math.Abs(speed);
        if (x != _x.Value)
        {
            _facing.Jump(x > _x.Value ? _scale : -_scale);
        }

        _x.To(x, seconds);
        _frontLeg.Swing(-24, 24, Stride, seconds);
        _backLeg.Swing(24, -24, Stride, seconds);
        _frontArm.Swing(18, -18, Stride, seconds);
        _backArm.Swing(-18, 18, Stride, seconds);
        return Align();
    }

    /// <summary>Stamps its feet and shakes a fist over its head.</summary>
    public GagWalker Stomp(double seconds)
    {
        Align();
        _frontArm.To(-150, Door).Swing(-165, -130, 0.2, seconds - 2 * Door).To(0, Door);
        _frontLeg.Swing(-14, 2, 0.2, seconds);
        _backLeg.Swing(2, -14, 0.2, seconds);
        return Align();
    }

    /// <summary>Scratches its head.</summary>
    public GagWalker Scratch(double seconds)
    {
        Align();
        _frontArm.To(-160, Door).Swing(-170, -150, 0.18, seconds - 2 * Door).To(0, Door);
        return Align();
    }

    /// <summary>Writes on a pad held before it.</summary>
    public GagWalker Write(double seconds)
    {
        Align();
        _backArm.To(-70, Door).Hold(seconds - 2 * Door).To(0, Door);
        _frontArm.To(-80, Door).Swing(-86, -72, 0.15, seconds - 2 * Door).To(0, Door);
        return Align();
    }

    /// <summary>Plays the tracks; actions added after this are not played.</summary>
    public void Commit()
    {
        Align();
        _stage.Play(_move, TranslateTransform.XProperty, _x);
        _stage.Play(_face, ScaleTransform.ScaleXProperty, _facing);
        _stage.Play(_figure, UIElement.OpacityProperty, _shown);
        _stage.Play(_figure.FrontArm, RotateTransform.AngleProperty, _frontArm);
        _stage.Play(_figure.BackArm, RotateTransform.AngleProperty, _backArm);
        _stage.Play(_figure.FrontLeg, RotateTransform.AngleProperty, _frontLeg);
        _stage.Play(_figure.BackLeg, RotateTransform.AngleProperty, _backLeg);
    }

    /// <summary>Holds every track until the latest of them, or until the given time if later.</summary>
    private GagWalker Align(double until = 0)
    {
        var time = Math.Max(until, Now);
        foreach (var track in All)
        {
            track.HoldUntil(time);
        }

        return this;
    }
}
