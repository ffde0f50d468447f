/*
 * Checks the names of mod files and patches served under a "mods" path, and decides whether a
 * direct mod link is members-only by comparing its origin with a list of origins or the API's
 * origin. Patch names are built from a published file name and the first 16 hex digits of a
 * SHA-256, and can be parsed back into that file name. Wildcard patterns follow the same character
 * rules as file names.
 */
using System.Net.Http.Json;

using EvsaNex.Core.Manifest;

namespace EvsaNex.Core.Community;

public sealed record ServedModFile(string Name, long SizeBytes, string Sha256);

public static partial class ModAccess
{
    public const string GrantPrefix = "g1.";

    public const int TermsTextVersion = 3;

    public const int DownloadLogTermsVersion = 3;

    public const int DownloadLogMonthsInTerms = 12;

    public const string BetaWreckerRole = "beta_depanneuse";

    private const string PatchExtension = ".odpatch";

    /// <summary>
    /// True only for a Direct mod whose link is https and ends in a valid file under "mods". A
    /// non-empty origin list must contain the link's origin, compared ordinally. An empty list
    /// falls back to matching the API URL's origin.
    /// </summary>
    public static bool IsMembersOnly(ModEntry mod, Uri apiUrl, IReadOnlyList<string>? origins = null)
    {
        var link = mod.Url;
        if (mod.Source is not ModSource.Direct || link is not { Scheme: "https" } || WebName(mod) is null)
        {
            return false;
        }

        origins ??= TrustedApi.BuildOrigins;
        var origin = TrustedApi.OriginOf(link);
        return origins.Count > 0
            ? origins.Contains(origin, StringComparer.Ordinal)
            : apiUrl is not null && TrustedApi.OriginOf(apiUrl) == origin;
    }

    public static string? WebName(ModEntry mod)
    {
        var link = mod.Url;
        if (link is null)
        {
            return null;
        }

        var segments = link.AbsolutePath.Split('/');
        // "/mods/truck.zip" splits into "", "mods" and "truck.zip", which is the minimum of three
        // segments; the second-to-last segment must be exactly "mods".
        if (segments.Length < 3 || segments[^2] is not "mods" || !IsFileName(segments[^1]))
        {
            return null;
        }

        return segments[^1];
    }

    /// <summary>
    /// A valid name is at most 128 characters and starts with a letter or digit. It contains only
    /// letters, digits, '.', '_' and '-', ends in .scs or .zip (case-sensitive), and has no "..".
    /// </summary>
    public static bool IsFileName(string? name) =>
        name is not null
        && name.Length <= 128
        && FileNamePattern().IsMatch(name)
        && !name.Contains("..", StringComparison.Ordinal);

    /// <summary>
    /// Only lowercase hex is accepted, so an uppercase digest is rejected.
    /// </summary>
    public static bool IsSha256(string? text) =>
        text is not null && text.Length == 64 && text.All(Char.IsAsciiHexDigitLower);

    [System.Text.RegularExpressions.GeneratedRegex(@"\A[A-Za-z0-9][A-Za-z0-9._-]*\.(?:scs|zip)\z", System.Text.RegularExpressions.RegexOptions.CultureInvariant)]
    private static partial System.Text.RegularExpressions.Regex FileNamePattern();

    public static string PatchName(string webName, string fromSha256)
    {
        if (!IsFileName(webName) || !IsSha256(fromSha256))
        {
            throw new ArgumentException("A patch is named after a published mod file and a SHA-256.");
        }

        // For example, "truck.zip" with a hash starting "0123456789abcdef" gives
        // "truck.zip.0123456789abcdef.odpatch".
        return webName + "." + fromSha256[..16] + PatchExtension;
    }

    public static string? PatchTarget(string? name)
    {
        // Reverses PatchName: it strips ".odpatch", requires exactly 16 lowercase hex digits after
        // the last dot, and requires the remainder to be a valid file name, which it returns.
        if (name is null || name.Length > 160
            || !name.EndsWith(PatchExtension, StringComparison.Ordinal))
        {
            return null;
        }

        var bare = name[..^PatchExtension.Length];
        var dot = bare.LastIndexOf('.');
        if (dot < 0 || bare.Length - dot - 1 != 16 || !bare[(dot + 1)..].All(Char.IsAsciiHexDigitLower))
        {
            return null;
        }

        var webName = bare[..dot];
        return IsFileName(webName) ? webName : null;
    }

    public static bool IsPatchName(string? name) => PatchTarget(name) is not null;

    public static bool IsServedName(string? name) => IsFileName(name) || IsPatchName(name);

    public static string? PatchWebName(Uri url)
    {
        var segments = url.AbsolutePath.Split('/');
        return segments.Length >= 3 && segments[^2] is "mods" && IsPatchName(segments[^1]) ? segments[^1] : null;
    }

    public static bool IsRoleKey(string? role) =>
        role is not null && role.Length is >= 1 and <= 32
        && role.All(character => Char.IsAsciiLetterLower(character) || Char.IsAsciiDigit(character) || character == '_');

    /// <summary>
    /// Each '*' is checked as if it were a letter, so "*.zip" passes as "x.zip".
    /// </summary>
    public static bool IsFilePattern(string? pattern) =>
        pattern is not null && pattern.Length <= 128 && IsFileName(pattern.Replace("*", "x", StringComparison.Ordinal));

    public static bool MatchesPattern(string name, string pattern)
    {
        if (!IsFileName(name) || !IsFilePattern(pattern))
        {
            return false;
        }

        // Literal parts are escaped, and each '*' matches any run of allowed file-name characters.
        // "truck*.scs" therefore matches "Truck_v2.scs", since case is ignored here. A match that
        // exceeds the 100 ms timeout throws instead of returning.
        var body = string.Join(@"[A-Za-z0-9._-]*", pattern.Split('*').Select(System.Text.RegularExpressions.Regex.Escape));
        return System.Text.RegularExpressions.Regex.IsMatch(
            name,
            @"\A" + body + @"\z",
            System.Text.RegularExpressions.RegexOptions.IgnoreCase
            | System.Text.RegularExpressions.RegexOptions.CultureInvariant,
            TimeSpan.FromMilliseconds(100));
    }
}
