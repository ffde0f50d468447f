/*
 * Holds the fixed bounds and format checks for event configuration: defaults paired with caps,
 * text length limits, and predicates for slugs, cargo tokens, HTTPS addresses and video links. The
 * video check reuses the HTTPS check, then requires a default port and a listed host.
 */
using System.Linq;
using System.Text.RegularExpressions;

namespace EvsaNex.Core.Community;

/// <summary>
/// API event config limits (v0.9.23).
/// </summary>
public static class EventLimits
{
    public const int DefaultTopShown = 3;
    public const int MaxTopShown = 10;

    public const int DefaultGraceHours = 6;
    public const int MaxGraceHours = 72;

    public const int DefaultResultsShownDays = 7;
    public const int MaxResultsShownDays = 60;

    public const int MaxPrizes = 10;

    public const int NameLength = 80;
    public const int LeadLength = 200;
    public const int BoardSubtitleLength = 200;

    public const double DistanceCapFactor = 1.1;

    public static bool IsSlug(string? text) => text != null && Slug.IsMatch(text);
    public static bool IsCargoToken(string? text) => text != null && CargoToken.IsMatch(text);
    /// <summary>
    /// Rejects user info, more than 500 characters or any whitespace; a null text fails TryCreate
    /// before the length check dereferences it.
    /// </summary>
    public static bool IsHttpsAddress(string? text) =>
        System.Uri.TryCreate(text, System.UriKind.Absolute, out var uri)
        && uri.Scheme == System.Uri.UriSchemeHttps
        && string.IsNullOrEmpty(uri.UserInfo)
        && text!.Length <= 500
        && !text.Any(char.IsWhiteSpace);

    public static bool IsOwnVideoAddress(string? text) =>
        IsHttpsAddress(text)
        && System.Uri.TryCreate(text, System.UriKind.Absolute, out var uri)
        && uri.IsDefaultPort
        && VideoHosts.Contains(uri.Host, System.StringComparer.OrdinalIgnoreCase);

    public const int RulesLength = 2000;
    public const int PrizeLength = 160;
    public const int MinPrefixLength = 4;
    public const int MaxCargoEntries = 50;

    /// <summary>
    /// Length runs from 3 to 40, for example "ab1" passes, while "-abc" fails because the first
    /// character cannot be a hyphen.
    /// </summary>
    private static readonly Regex Slug = new(
        @"^[a-z0-9][a-z0-9-]{2,39}$",
        RegexOptions.Compiled | RegexOptions.CultureInvariant);

    private static readonly Regex CargoToken = new(
        @"^[a-z0-9_]{1,64}$",
        RegexOptions.Compiled | RegexOptions.CultureInvariant);

    public static readonly System.Collections.Generic.IReadOnlyList<string> VideoHosts =
        new[] { "videos.example", "www.videos.example" };
}
