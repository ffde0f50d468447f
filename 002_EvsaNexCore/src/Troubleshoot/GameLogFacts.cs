/*
 * Pulls summary facts out of a game log's full text: creation time, game version, physical memory,
 * run time, clean close, multiplayer activity, the last active-mods block and loaded plugin names.
 * Each fact comes from its own pass over the whole text, with run time and clean close taken from
 * GameLogReading and mods from ActiveModsBlock. A fact the text lacks stays null, false or empty.
 */
using System.Text.RegularExpressions;
using EvsaNex.Core.Graphics;
using EvsaNex.Core.Mods;

namespace EvsaNex.Core.Troubleshoot;

public sealed partial record GameLogFacts(
    DateTime? CreatedLocal,
    string? GameVersion,
    long? PhysicalTotalMb,
    long? PhysicalAvailMb,
    TimeSpan? RunTime,
    bool ClosedCleanly,
    bool MultiplayerSeen,
    ActiveModsBlock? Mods,
    IReadOnlyList<string> Plugins
)
{
    [GeneratedRegex(
        @"log created on\s*:\s*(?<date>[A-Za-z]+ [A-Za-z]+ \d{1,2} \d{4}) @ (?<time>\d{1,2}:\d{2}:\d{2})",
        RegexOptions.CultureInvariant
    )]
    private static partial Regex CreatedLine();

    [GeneratedRegex(
        @"American Truck Simulator init ver\.(?<version>\S+)",
        RegexOptions.CultureInvariant
    )]
    private static partial Regex VersionLine();

    [GeneratedRegex(
        @"\[mem\] physical (?<kind>total|avail): (?<mb>\d+)M",
        RegexOptions.CultureInvariant
    )]
    private static partial Regex MemoryLine();

    /// <summary>
    /// Captures the first quoted name of a loading line; Read keeps each name once, ignoring case.
    /// </summary>
    [GeneratedRegex(@"\bloading '(?<name>[^']+)' '[^']+'", RegexOptions.CultureInvariant)]
    private static partial Regex PluginLine();

    /// <summary>
    /// Any one of these closing messages is enough for MultiplayerSeen to be true.
    /// </summary>
    [GeneratedRegex(
        @"\[MP\] (?:Session closure requested|Session closing|Connection closed|Session closed)",
        RegexOptions.CultureInvariant
    )]
    private static partial Regex MultiplayerLine();

    public static GameLogFacts Read(string text)
    {
        long? total = null,
            avail = null;
        // The first total and the first available figure win; later memory lines are ignored.
        foreach (Match match in MemoryLine().Matches(text))
        {
            // NumberStyles.None accepts bare digits only, which is all the group's pattern can
            // capture.
            var mb = long.Parse(
                match.Groups["mb"].ValueSpan,
                System.Globalization.NumberStyles.None,
                System.Globalization.CultureInfo.InvariantCulture
            );
            if (match.Groups["kind"].Value == "total")
                total ??= mb;
            else
                avail ??= mb;
        }
        var session = GameLogReading.Read(text);
        var version = VersionLine().Match(text);
        return new GameLogFacts(
            CreatedAt(text),
            version.Success ? version.Groups["version"].Value : null,
            total,
            avail,
            session.RunTime,
            session.ClosedCleanly,
            MultiplayerLine().IsMatch(text),
            ActiveModsBlock.ReadLast(text),
            [
                .. PluginLine().Matches(text).Select(match => match.Groups["name"].Value).Distinct(StringComparer.OrdinalIgnoreCase),
            ]
        );
    }

    private static DateTime? CreatedAt(string text)
    {
        var match = CreatedLine().Match(text);
        // The format needs full day and month names and allows a one-digit hour, so abbreviated
        // names leave the time null.
        return match.Success
            && DateTime.TryParseExact(
                match.Groups["date"].Value + " " + match.Groups["time"].Value,
                "dddd MMMM d yyyy H:mm:ss",
                System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.DateTimeStyles.None,
                out var created
            )
            ? created
            : null;
    }
}
