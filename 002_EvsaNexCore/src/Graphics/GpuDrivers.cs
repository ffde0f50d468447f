using System.Text.RegularExpressions;

namespace EvsaNex.Core.Graphics;

public static partial class GpuDrivers
{
    /// NVIDIA puts the version it lists under "NVIDIA Graphics Driver" in the last digits of the
    /// Windows version: "32.0.15.8115" is the control panel's "581.15".
    public static string? NvidiaVersion(string? windowsVersion)
    {
        var parts = windowsVersion?.Split('.');
        // Anything but four all-digit parts gives null, and the caller falls back to the Windows
        // version.
        if (parts is not { Length: 4 } || !parts.All(part => part.Length > 0 && part.All(char.IsAsciiDigit)))
        {
            return null;
        }
        // The third part plus the padded fourth is at least five characters, so the slice cannot
        // fail. 15.815 gives "150815", whose last five are "50815".
        var tail = (parts[2] + parts[3].PadLeft(4, '0'))[^5..];
        // The leading digits become an integer, so a tail of "05815" reads "58.15".
        return $"{int.Parse(tail[..3], System.Globalization.CultureInfo.InvariantCulture)}.{tail[3..]}";
    }

    /// The report packs each 16-bit component of a version into its own word (1.2.3.4 is 0x0001000200030004).
    public static string FromPacked(long packed)
        => string.Join('.', new[] { 48, 32, 16, 0 }.Select(shift => (packed >> shift & 0xFFFF).ToString(System.Globalization.CultureInfo.InvariantCulture)));

    /// The series of an AMD model from its "RX" number: four digits give the thousands ("RX 9070 XT"
    /// is 9000), three digits the hundreds ("RX 580" is 500); null without such a number.
    public static int? RadeonSeries(string model)
    {
        var match = RadeonPattern().Match(model);
        if (!match.Success)
        {
            return null;
        }
        var number = int.Parse(match.Groups["number"].Value, System.Globalization.CultureInfo.InvariantCulture);
        // 9070 gives 9000; 580 gives 500.
        return number >= 1000 ? number / 1000 * 1000 : number / 100 * 100;
    }

    /// "GeForce RTX 4070" and its laptop "GPU" and "Ti" variants; "RTX 4070" is the 40 generation.
    public static int? RtxGeneration(string model)
    {
        var match = RtxPattern().Match(model);
        // Only the first match counts; 4070 / 100 gives 40.
        return match.Success ? int.Parse(match.Groups["number"].Value, System.Globalization.CultureInfo.InvariantCulture) / 100 : null;
    }

    /// <summary>
    /// \s* allows "RX9070", but a letter straight after the digits, as in "9070XT", stops the match
    /// and gives null.
    /// </summary>
    [GeneratedRegex(@"\bRX\s*(?<number>\d{3,4})\b", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex RadeonPattern();

    [GeneratedRegex(@"\bRTX\s*(?<number>\d{4})\b", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex RtxPattern();
}
