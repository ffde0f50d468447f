/*
 * A width and height in whole pixels, printed as "1920x1080".
 */
namespace EvsaNex.Core.Graphics;

public sealed record PixelSize(int Width, int Height)
{
    /// <summary>
    /// Math.Round sends halves to the even neighbour, so 2.5 gives 2 and 3.5 gives 4.
    /// </summary>
    public static PixelSize Of(double width, double height) => new((int)Math.Round(width), (int)Math.Round(height));

    public override string ToString() => $"{Width}x{Height}";
}
