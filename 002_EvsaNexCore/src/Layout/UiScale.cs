namespace EvsaNex.Core.Layout;

/// <summary>
/// The window's zoom. The interface is drawn for a 1600 by 900 window; a smaller window scales it
/// down as a whole, keeping its proportions, to no less than <see cref="Smallest"/>, below which
/// the layout reflows instead. A larger window is never zoomed in.
/// </summary>
public static class UiScale
{
    public const double DesignWidth = 1600;
    public const double DesignHeight = 900;
    public const double Smallest = 0.8;

    /// <summary>The zoom for a window of this size: a 1280 by 720 window gives 0.8.</summary>
    public static double For(double width, double height) =>
        Math.Clamp(Math.Min(width / DesignWidth, height / DesignHeight), Smallest, 1.0);
}
