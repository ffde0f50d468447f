using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace EvsaNex.App.Art;

/// <summary>
/// A vehicle of a skit: its art, scaled and stood on a ground line, moved by three tracks — the
/// left edge <see cref="X"/> in stage units, <see cref="Y"/> up or down from the ground and
/// <see cref="Tilt"/> in degrees about the point <see cref="TiltAbout"/> chose.
/// </summary>
internal sealed class GagVehicle
{
    private readonly GagStage _stage;
    private readonly Canvas _holder;
    private readonly double _scale;
    private readonly RotateTransform _tilt = new();
    private readonly TranslateTransform _move = new();

    public GagVehicle(GagStage stage, Canvas layer, FrameworkElement art, double artLength, double artHeight,
        double scale, double ground, double x, bool facesLeft)
    {
        _stage = stage;
        _scale = scale;
        Art = art;
        Length = artLength * scale;
        Ahead = facesLeft ? -1 : 1;
        // The art goes in a holder of its own so the moves never fight a transform the art keeps.
        _holder = new Canvas { Width = artLength, Height = artHeight, IsHitTestVisible = false };
        _holder.Children.Add(art);
        _holder.RenderTransform = new TransformGroup { Children = { new ScaleTransform(scale, scale), _tilt, _move } };
        _move.X = x;
        stage.Place(layer, _holder, 0, ground - artHeight * scale);
        X = new Track(x);
        Y = new Track(0);
        Tilt = new Track(0);
    }

    public FrameworkElement Art { get; }

    /// <summary>The drawn length in stage units.</summary>
    public double Length { get; }

    /// <summary>1 for a vehicle facing right, −1 facing left.</summary>
    public int Ahead { get; }

    public Track X { get; }

    public Track Y { get; }

    public Track Tilt { get; }

    /// <summary>Where the nose is at the end of <see cref="X"/> so far.</summary>
    public double Front => Ahead > 0 ? X.Value + Length : X.Value;

    /// <summary>Holds every track still until the given time; a track already past it is left as it is.</summary>
    public GagVehicle Sync(double at)
    {
        X.HoldUntil(at);
        Y.HoldUntil(at);
        Tilt.HoldUntil(at);
        return this;
    }

    /// <summary>The point the vehicle tilts about, in unscaled art units from the art's top left.</summary>
    public void TiltAbout(double artX, double artY)
    {
        _tilt.CenterX = artX * _scale;
        _tilt.CenterY = artY * _scale;
    }

    /// <summary>Moves the vehicle onto another layer when the skit reaches the given second.</summary>
    public void MoveTo(Canvas layer, double at) => _stage.At(at, () =>
    {
        (_holder.Parent as Panel)?.Children.Remove(_holder);
        layer.Children.Add(_holder);
    });

    /// <summary>Plays the tracks; steps added after this are not played.</summary>
    public void Commit()
    {
        _stage.Play(_move, TranslateTransform.XProperty, X);
        _stage.Play(_move, TranslateTransform.YProperty, Y);
        _stage.Play(_tilt, RotateTransform.AngleProperty, Tilt);
    }
}
