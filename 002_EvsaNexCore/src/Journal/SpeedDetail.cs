using System.CodeDom.Compiler;
using System.Globalization;
using System.Text.RegularExpressions;

namespace EvsaNex.Core.Journal;

/// <summary>
/// The detail line a `speeding` notice carries, and its parse: "v km/h dans une zone de L".
/// The speed is truncated to whole km/h, the limit rounded to whole km/h.
/// </summary>
public static partial class SpeedDetail
{
    /// <summary>
    /// Only whole numbers go into the line, so this culture never adds a decimal separator.
    /// </summary>
    static readonly CultureInfo French = CultureInfo.GetCultureInfo("fr-CA");

    /// <summary>
    /// For example, 87.996 and 49.5 give "88 km/h dans une zone de 50": the speed rounds to 88.00
    /// and the limit rounds away from zero.
    /// </summary>
    public static string Format(double speedKmh, double limitKmh)
        => string.Create(French, $"{Truncated(speedKmh)} km/h dans une zone de {Whole(limitKmh)}");

    /// <summary>The whole posted limit the detail line shows.</summary>
    public static int Whole(double kmh) => (int)Math.Round(kmh, MidpointRounding.AwayFromZero);

    /// <summary>
    /// The km/h the detail line shows: rounded to two decimals first, so a value a hair under a
    /// whole number is not cut down, then truncated to whole km/h.
    /// </summary>
    public static int Truncated(double kmh) => (int)Math.Floor(Math.Round(kmh, 2, MidpointRounding.AwayFromZero));

    /// <summary>
    /// The km/h form of an m/s reading.
    /// </summary>
    public static double KmhOf(double metresPerSecond) => metresPerSecond * 3.6;

    /// <summary>Speed and limit from a `speeding` detail line; false for any other shape.</summary>
    public static bool TryParse(string? detail, out int speedKmh, out int limitKmh)
    {
        // Both outputs are set before any return. If the speed parses and the limit does not, the
        // speed keeps its parsed value while the method returns false.
        speedKmh = 0;
        limitKmh = 0;
        // A null detail skips matching and returns false.
        var m = detail is null ? null : Pattern().Match(detail);
        return m is not null && m.Success
            && int.TryParse(m.Groups[1].Value, NumberStyles.None, CultureInfo.InvariantCulture, out speedKmh)
            && int.TryParse(m.Groups[2].Value, NumberStyles.None, CultureInfo.InvariantCulture, out limitKmh);
    }

    /// <summary>
    /// At most 4 digits each, so int parsing cannot overflow. \d can also match non-ASCII digits,
    /// which invariant NumberStyles.None parsing then rejects. A match running past 100 ms throws
    /// RegexMatchTimeoutException rather than returning false.
    /// </summary>
    [GeneratedRegex(@"^(\d{1,4}) km/h dans une zone de (\d{1,4})$", RegexOptions.CultureInvariant, 100)]
    private static partial Regex Pattern();
}
