using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace EvsaNex.Core.Update;

/// <summary>Reads the versions a feed and a launcher file give, and what a release means to the running one.</summary>
public static class UpdateFeedParser
{
    /// <summary>
    /// Reads "1.2.3", also with a leading "v" or as two or four parts. A fourth part of zero is
    /// dropped and a missing third part reads as zero, so the same release always gives the same
    /// <see cref="Version"/>.
    /// </summary>
    public static bool TryParseVersion(string? raw, [NotNullWhen(true)] out Version? version)
    {
        version = null;
        var text = raw?.Trim().TrimStart('v', 'V');
        if (string.IsNullOrEmpty(text) || text.Split('.').Length is < 2 or > 4 ||
            !text.All(character => char.IsAsciiDigit(character) || character == '.') ||
            !Version.TryParse(text, out var parsed))
            return false;

        version = Normalize(parsed);
        return true;
    }

    /// <summary>
    /// None when the release is not newer than the running version; Required when the running
    /// version is below the feed's minimum; Optional otherwise.
    /// </summary>
    public static UpdateKind Evaluate(UpdateFeed feed, Version current)
    {
        var running = Normalize(current);
        if (Normalize(feed.Version) <= running)
            return UpdateKind.None;

        return feed.MinimumVersion is { } minimum && running < Normalize(minimum)
            ? UpdateKind.Required
            : UpdateKind.Optional;
    }

    // Three parts, or four when the fourth says something: an assembly's 1.2.3.0 is release 1.2.3.
    private static Version Normalize(Version version) => version.Revision > 0
        ? version
        : new Version(version.Major, version.Minor, Math.Max(0, version.Build));
}
