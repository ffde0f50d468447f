namespace EvsaNex.Core.Overlay;

/// <summary>A pixel rectangle in overlay-local units: the overlay window pass-through policy and the
/// Logbook drag handle both reason in it.</summary>
public readonly record struct PixelRect(double X, double Y, double Width, double Height)
{
    public double Right => X + Width;
    public double Bottom => Y + Height;
    public double CenterX => X + Width / 2.0;
    public double CenterY => Y + Height / 2.0;
    /// <summary>
    /// Left and top edges are inside, right and bottom edges are outside, so adjacent rectangles
    /// never both claim a point.
    /// </summary>
    public bool Contains(double x, double y) => x >= X && x < Right && y >= Y && y < Bottom;
}

/// <summary>The overlay's input policy, pure: when the window takes the mouse, when a drag may start,
/// where the Logbook's pointer goes and when the tablet has lost focus.</summary>
public static class OverlayInput
{
    /// <summary>How long the tablet may stay behind another window after it opens before it counts as lost.</summary>
    public static readonly TimeSpan TabletFocusGrace = TimeSpan.FromSeconds(1);

    /// <summary>The overlay takes the mouse while locked, while the tablet is active, while Ctrl is
    /// held, or while the game's own cursor is shown.</summary>
    public static bool TakesMouse(bool isLocked, bool isTabletActive, bool isControlDown, bool isGameCursorShown)
        => isLocked || isTabletActive || isControlDown || isGameCursorShown;

    /// <summary>A drag may start while locked, while the tablet is active, or while Ctrl is held.</summary>
    public static bool CanDrag(bool isLocked, bool isTabletActive, bool isControlDown)
        => isLocked || isTabletActive || isControlDown;

    /// <summary>Where the Logbook's pointer goes: while the cursor is over the Logbook or one of our
    /// own rectangles it passes through untouched (<c>null</c>); anywhere else the Logbook is given
    /// its own centre.</summary>
    public static (double X, double Y)? PointerFor(PixelRect logbook, double cursorX, double cursorY,
        System.Collections.Generic.IEnumerable<PixelRect> ours)
        => !logbook.Contains(cursorX, cursorY) && !ours.Any(rect => rect.Contains(cursorX, cursorY))
            ? (logbook.CenterX, logbook.CenterY)
            : null;

    /// <summary>The tablet is lost once it is active, our window is not in front, and the grace
    /// period since it opened has passed.</summary>
    public static bool TabletLost(bool isTabletActive, bool isOursInFront, TimeSpan sinceStart)
        => isTabletActive && !isOursInFront && sinceStart >= TabletFocusGrace;
}
