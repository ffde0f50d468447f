using System.Text.RegularExpressions;
using EvsaNex.Core.IO;
using EvsaNex.Core.Mods;

namespace EvsaNex.Core.Game;

/// <summary>
/// One reading of the game's log: the text itself and the file's own last write time.
/// </summary>
/// <remarks>
/// The stat and the read are separate calls, so the time matches the text only while no
/// log write lands between them; the next poll reads the text with the new time otherwise.
/// </remarks>
public sealed record GameLogSnapshot(DateTimeOffset WrittenAt, string Text);

/// <summary>
/// The game's log at its fixed place in the given documents folder.
/// </summary>
public static class GameLogFile
{
    public const string FileName = "game.log.txt";

    public static string PathIn(string documentsFolder) => Path.Combine(documentsFolder, FileName);

    /// <summary>The moment the file was last written, or null when there is no folder or no file.</summary>
    public static DateTimeOffset? WrittenAt(string? documentsFolder)
    {
        // The file time is read as UTC and given a zero offset, so it compares directly with other
        // UTC instants.
        return documentsFolder is not null && File.Exists(PathIn(documentsFolder))
            ? new DateTimeOffset(File.GetLastWriteTimeUtc(PathIn(documentsFolder)), TimeSpan.Zero)
            : null;
    }

    /// <summary>The log and its clock, or null when there is nothing readable yet.</summary>
    public static GameLogSnapshot? Read(string? documentsFolder)
    {
        // Checking first turns a missing folder or file into null without raising.
        if (WrittenAt(documentsFolder) is not { } writtenAt)
        {
            return null;
        }
        // The file can vanish or be locked between the check and the read; those failures become
        // null like a missing file.
        try
        {
            return new GameLogSnapshot(writtenAt, SharedRead.Text(PathIn(documentsFolder!)));
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            return null;
        }
    }
}

/// <summary>One profile selection read out of the log: the instant it happened and the
/// panel's own profile folder spelling.</summary>
public sealed record ProfileSelection(DateTimeOffset At, string Profile, string Name);

/// <summary>
/// The profile selections of a game log, timed against the log's own header.
/// </summary>
/// <remarks>
/// A selection line without an elapsed-time prefix cannot be timed and is skipped.
/// </remarks>
public sealed partial record GameLogProfiles(DateTimeOffset Started, IReadOnlyList<ProfileSelection> Selections)
{
    /// <summary>
    /// The header line is expected first in the log; without it no selection can be timed and the
    /// whole read gives null.
    /// </summary>
    [GeneratedRegex(@"^\*+ : log created on : (?<when>.+?)\s*$", RegexOptions.CultureInvariant)]
    private static partial Regex Created();

    /// <summary>
    /// Hours take up to five digits, minutes and seconds 00 to 59, milliseconds exactly three
    /// digits.
    /// </summary>
    [GeneratedRegex(@"^(?<h>\d{1,5}):(?<m>[0-5]\d):(?<s>[0-5]\d)\.(?<ms>\d{3}) : ", RegexOptions.CultureInvariant)]
    private static partial Regex Elapsed();

    public static GameLogProfiles? Read(string logText, TimeZoneInfo zone)
    {
        // Splitting on newline alone leaves a trailing carriage return, which the header pattern's
        // trailing whitespace and Trim absorb.
        var lines = logText.Split('\n');
        if (lines.Length == 0 || ReadStart(lines[0], zone) is not { } started)
        {
            return null;
        }

        var selections = new List<ProfileSelection>();
        foreach (var line in lines)
        {
            var selection = ModLogPatterns.ProfileSelected().Match(line);
            if (!selection.Success)
            {
                continue;
            }
            // No game time: the line cannot be placed and is left out.
            if (Elapsed().Match(line) is not { Success: true } elapsed ||
                ToSpan(elapsed) is not { } span)
            {
                continue;
            }
            var name = selection.Groups["profile"].Value;
            // The folder spelling is encoded from the logged name, and the raw name is kept beside
            // it.
            selections.Add(new ProfileSelection(started + span, ProfileLocator.EncodeFolderName(name), name));
        }
        return new GameLogProfiles(started, selections);
    }

    private static DateTimeOffset? ReadStart(string line, TimeZoneInfo zone)
    {
        // Both one- and two-digit day and hour spellings are accepted.
        if (!Created().Match(line).Success || !DateTime.TryParseExact(
                Created().Match(line).Groups["when"].Value.Trim(),
                ["dddd MMMM d yyyy '@' H:mm:ss", "dddd MMMM dd yyyy '@' HH:mm:ss"],
                System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.DateTimeStyles.AllowWhiteSpaces, out var local))
        {
            return null;
        }
        // The header time is local to the given zone, so the kind is cleared and that zone's
        // offset at that moment applied before converting to UTC.
        var asLocal = DateTime.SpecifyKind(local, DateTimeKind.Unspecified);
        return new DateTimeOffset(asLocal, zone.GetUtcOffset(asLocal)).ToUniversalTime();
    }

    private static TimeSpan? ToSpan(Match elapsed)
    {
        static int Part(Match match, string name) =>
            int.Parse(match.Groups[name].ValueSpan, System.Globalization.NumberStyles.None,
                System.Globalization.CultureInfo.InvariantCulture);

        var hours = Part(elapsed, "h");
        // Hours above 10,000 are refused; five digits allow up to 99,999.
        return hours > 10_000
            ? null
            : new TimeSpan(0, hours, Part(elapsed, "m"), Part(elapsed, "s"), Part(elapsed, "ms"));
    }
}
