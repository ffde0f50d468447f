using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace EvsaNex.App.Art;

/// <summary>
///     A figure to ride beside. Built flat: each limb is a small canvas whose
///     RenderTransform is a shared RotateTransform at the joint, and the ride turns
///     the angles.
/// </summary>
public sealed class RoadFigure : Canvas
{
    public const double FigureWidth = 30;
    public const double FigureHeight = 62;
    /// <summary>
    /// Joint centres in figure coordinates. Each limb canvas fills the figure's origin, so these
    /// same points work as its rotation centres.
    /// </summary>
    private static readonly Point Shoulder = new(15, 21);
    private static readonly Point Hip = new(15, 39);

    public RoadFigure(Color shirt, Color cap)
    {
        FrontArm = new RotateTransform(0, Shoulder.X, Shoulder.Y);
        BackArm = new RotateTransform(0, Shoulder.X, Shoulder.Y);
        FrontLeg = new RotateTransform(0, Hip.X, Hip.Y);
        BackLeg = new RotateTransform(0, Hip.X, Hip.Y);
        Width = FigureWidth;
        Height = FigureHeight;
        IsHitTestVisible = false;
        var skin = RoadCast.Solid(0xF4, 0xD9, 0xB8);
        var trousers = RoadCast.Solid(0x2A, 0x3F, 0x66);
        // The back arm uses the shirt at three quarters brightness. Example: a channel of 200
        // becomes 150, so the arm behind the body reads as shaded.
        var shirtShadow = Color.FromRgb((byte)(shirt.R * 0.75), (byte)(shirt.G * 0.75), (byte)(shirt.B * 0.75));

        // The back limbs first so the body covers their tops: leg, arm — each inside
        // its own parent so one rotation carries the whole limb.
        Children.Add(Limb(BackLeg, new Rectangle { Width = 6, Height = 21, Fill = RoadCast.Solid(0x22, 0x33, 0x55) }, 12, 39, shoe: true));
        // Children are drawn in the order they are added, so the back limbs must go in before the
        // torso for it to hide their tops.
        Children.Add(Limb(BackArm, new Rectangle { Width = 5, Height = 17, Fill = new SolidColorBrush(shirtShadow) }, 12.5, 20, hand: skin));

        // The torso, head, eye, and cap do not turn.
        Children.Add(At(new Rectangle { Width = 14, Height = 21, Fill = new SolidColorBrush(shirt) }, 8, 18));
        Children.Add(At(new Ellipse { Width = 14, Height = 14, Fill = skin }, 8, 3));
        Children.Add(At(new Ellipse { Width = 2.4, Height = 2.4, Fill = RoadCast.Solid(0x06, 0x0B, 0x16) }, 17, 8));
        Children.Add(At(new Polygon
        {
            Points = new PointCollection { new(6, 8), new(22, 8), new(27, 10), new(21, 4), new(9, 3) },
            Fill = new SolidColorBrush(cap)
        }, 0, 0));

        // The front limbs last, so they pass before the body.
        Children.Add(Limb(FrontLeg, new Rectangle { Width = 6, Height = 21, Fill = trousers }, 12, 39, shoe: true));
        // These are added after the torso so the front limbs are drawn over it.
        Children.Add(Limb(FrontArm, new Rectangle { Width = 5, Height = 17, Fill = new SolidColorBrush(shirt) }, 12.5, 20, hand: skin));
    }

    public RotateTransform FrontArm { get; }
    public RotateTransform BackArm { get; }
    public RotateTransform FrontLeg { get; }
    public RotateTransform BackLeg { get; }

    /// <summary>
    ///     One rotating limb: a small canvas turned at the joint carries the part, and the
    ///     shoe or hand sits at the part's end and turns with it.
    /// </summary>
    private static Canvas Limb(RotateTransform turn, Shape part, double x, double y, bool shoe = false, Brush? hand = null)
    {
        // The limb canvas has no size, so it turns about the shared joint in figure coordinates,
        // and its children still draw outside its bounds.
        var limb = new Canvas { RenderTransform = turn };
        limb.Children.Add(At(part, x, y));
        // The shoe is placed from the part's Height, so the part needs an explicit Height for the
        // shoe to sit at its end.
        if (shoe) limb.Children.Add(At(new Ellipse { Width = 10, Height = 4.5, Fill = RoadCast.Solid(0x12, 0x17, 0x22) }, x - 1, y + part.Height - 3));
        if (hand is not null) limb.Children.Add(At(new Ellipse { Width = 5.5, Height = 5.5, Fill = hand }, x - 0.25, y + part.Height - 2));
        return limb;
    }

    private static UIElement At(UIElement element, double x, double y)
    {
        Canvas.SetLeft(element, x);
        Canvas.SetTop(element, y);
        return element;
    }
}
