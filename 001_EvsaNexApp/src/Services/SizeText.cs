using System.Globalization;

namespace EvsaNex.App.Services;

/// <summary>
/// A window size written as width by height, for <c>--window-size</c>: <c>1280x720</c> (an
/// upper-case X too), invariant culture. Anything else, a missing number or one not above zero,
/// gives no size.
/// </summary>
public static class SizeText
{
    public static (double width, double height)? Parse(string? text)
    {
        var parts = text?.Split('x', 'X');
        if (parts is not { Length: 2 } || !TryRead(parts[0], out var width) || !TryRead(parts[1], out var height))
        {
            return null;
        }

        return (width, height);
    }

    private static bool TryRead(string text, out double value) =>
        double.TryParse(text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out value)
        && double.IsFinite(value) && value > 0;
}
