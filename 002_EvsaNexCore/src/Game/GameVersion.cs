using System.Text.RegularExpressions;

namespace EvsaNex.Core.Game;

/// <summary>
/// Numeric, not textual: <c>"9.9" &lt; "9.10"</c> is false as text.
/// </summary>
public static partial class GameVersion
{
    [GeneratedRegex(@"^\s*(\d+(?:\.\d+)*)")]
    private static partial Regex LeadingNumbers();

    /// <summary>
    /// The leading dotted numbers of a version, one per component; null when there are
    /// none, or when one overflows an int — which a real version never does.
    /// </summary>
    public static int[]? ParseComponents(string? version)
    {
        if (version is null)
        {
            return null;
        }
        var match = LeadingNumbers().Match(version);
        if (!match.Success)
        {
            return null;
        }
        // Only the leading dotted digits are used: "1.50.2 beta" gives [1, 50, 2].
        var parts = match.Groups[1].Value.Split('.');
        var components = new int[parts.Length];
        for (var index = 0; index < parts.Length; index++)
        {
            // A component too large for an int makes the whole version null, not a partial array.
            if (!int.TryParse(parts[index], out components[index]))
            {
                return null;
            }
        }
        return components;
    }

    /// <summary>
    /// Equality, not a floor: moving outside the requirement makes a mod untested for that
    /// release, which is what the list's warning is about — and since only recorded
    /// numbers count, a 10.0 starts from nothing, not from the 9.x recordings.
    /// </summary>
    /// <remarks>
    /// A version that parses as nothing (<c>g9999_x</c>) satisfies nothing.
    /// </remarks>
    public static bool Satisfies(string? installed, string? required)
    {
        var installedParts = ParseComponents(installed);
        var requiredParts = ParseComponents(required);
        // The required components must be a prefix of the installed ones: 9.2 is met by 9.2.1 but
        // not by 9.3 or by 9.
        return installedParts is not null && requiredParts is not null && requiredParts.Length <= installedParts.Length &&
               requiredParts.AsSpan().SequenceEqual(installedParts.AsSpan(0, requiredParts.Length));
    }

    /// <summary>
    /// <c>"9.2" &lt; "9.10"</c> numerically; a read that found nothing is neither older nor newer.
    /// </summary>
    public static bool IsOlder(string? candidate, string? reference)
    {
        var candidateParts = ParseComponents(candidate);
        var referenceParts = ParseComponents(reference);
        if (candidateParts is null || referenceParts is null)
        {
            return false;
        }
        // Missing trailing components count as zero, so 9.2 and 9.2.0 are equal and neither is
        // older.
        for (var i = 0; i < Math.Max(candidateParts.Length, referenceParts.Length); i++)
        {
            var a = i < candidateParts.Length ? candidateParts[i] : 0;
            var b = i < referenceParts.Length ? referenceParts[i] : 0;
            if (a != b)
            {
                return a < b;
            }
        }
        return false;
    }
}
