/*
 * Finds the newest crash report in the game's crash text file and parses it into a CrashBlock.
 * ReadLastIn opens the file in the given documents folder, reads at most its final 1 MiB and
 * passes that text to ReadLast. ReadLast finds the last creation line, scans from there for the
 * build, exception and fault lines, and collects module paths from the call stack section. A
 * missing file, an unparsable date, or an IO or access error yields null rather than an exception.
 */
using System.Text.RegularExpressions;

namespace EvsaNex.Core.Troubleshoot;

public static partial class GameCrashFile
{
    public const string FileName = "game.crash.txt";

    /// <summary>
    /// That is 1,048,576 bytes; only this much of the file's end is read.
    /// </summary>
    public const int TailBytes = 1 << 20;

    public static string PathIn(string documentsFolder) =>
        Path.Combine(documentsFolder, FileName);

    [GeneratedRegex(@"^Crash log created on:\s*(?<date>.+?)\s*$", RegexOptions.CultureInvariant)]
    private static partial Regex CreatedLine();

    [GeneratedRegex(@"^Build:\s*(?<build>.+?)\s*$", RegexOptions.CultureInvariant)]
    private static partial Regex BuildLine();

    [GeneratedRegex(
        @"^Exception code:\s*(?<code>[0-9A-Fa-f]{8})\s*(?<name>\S*)",
        RegexOptions.CultureInvariant
    )]
    private static partial Regex ExceptionLine();

    /// <summary>
    /// Matches a hex address and a colon-joined hex pair, optionally followed by a module path; the
    /// path group fails when the line has no path.
    /// </summary>
    [GeneratedRegex(
        @"^Fault address:\s*[0-9A-Fa-f]+\s+[0-9A-Fa-f]+:[0-9A-Fa-f]+(?:\s+(?<path>\S.*?))?\s*$",
        RegexOptions.CultureInvariant
    )]
    private static partial Regex FaultLine();

    /// <summary>
    /// A stack frame line has 8 to 16 hex digits, then a colon-joined hex pair, then a path ending
    /// in .dll or .exe in any letter case.
    /// </summary>
    [GeneratedRegex(
        @"^[0-9A-Fa-f]{8,16}\s+[0-9A-Fa-f]+:[0-9A-Fa-f]+\s+(?<path>\S.*\.(?:dll|exe))\s*$",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant
    )]
    private static partial Regex StackLine();

    public static CrashBlock? ReadLastIn(string documentsFolder)
    {
        if (documentsFolder is null || !File.Exists(PathIn(documentsFolder)))
            return null;
        try
        {
            using var stream = new FileStream(
                PathIn(documentsFolder),
                FileMode.Open,
                FileAccess.Read,
                FileShare.Read | FileShare.Write | FileShare.Delete
            );
            // Starting mid-file can cut the first line, but ReadLast only looks from the last
            // creation line onward.
            if (stream.Length > TailBytes)
                stream.Seek(-TailBytes, SeekOrigin.End);
            using var reader = new StreamReader(stream);
            return ReadLast(reader.ReadToEnd());
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return null;
        }
    }

    public static CrashBlock? ReadLast(string text)
    {
        var lines = text.Replace("\r\n", "\n", StringComparison.Ordinal)
            .Split('\n');
        // Several reports can sit in one file, so the last creation line marks the newest.
        var created = Array.FindLastIndex(lines, line => CreatedLine().IsMatch(line));
        if (created < 0)
            return null;
        var createdLocal = ParseDate(CreatedLine().Match(lines[created]).Groups["date"].Value);
        if (createdLocal is null)
            return null;
        // A dashed separator just above the creation line goes into Text, but field scanning
        // starts at the creation line itself.
        var start = created > 0 && lines[created - 1].StartsWith("---", StringComparison.Ordinal)
            ? created - 1
            : created;
        var block = lines[created..];
        string? build = null;
        string? exceptionCode = null,
            exceptionName = null,
            faultPath = null;
        // Each field keeps its first match within the block, while later lines are still checked
        // for the fields not yet found.
        foreach (var line in block)
        {
            if (build is null)
            {
                var found = BuildLine().Match(line);
                build = found.Success ? found.Groups["build"].Value : null;
            }
            if (exceptionCode is null)
            {
                var found = ExceptionLine().Match(line);
                if (found.Success)
                {
                    exceptionCode = found.Groups["code"].Value.ToUpperInvariant();
                    exceptionName = found.Groups["name"].Value;
                }
            }
            if (faultPath is null)
            {
                var found = FaultLine().Match(line);
                faultPath = found.Success && found.Groups["path"].Success
                    ? found.Groups["path"].Value
                    : null;
            }
        }
        return new CrashBlock(
            createdLocal.Value,
            string.Join('\n', lines[start..]),
            build,
            exceptionCode,
            exceptionName,
            faultPath,
            StackModulePaths(block)
        );
    }

    private static List<string> StackModulePaths(string[] block)
    {
        // Frames are read only after the first line starting with Call stack (RTL), stop at the
        // first blank or whitespace-only line, and drop repeated paths ignoring case.
        var rtl = Array.FindIndex(
            block,
            line => line.StartsWith("Call stack (RTL)", StringComparison.Ordinal)
        );
        var paths = new List<string>();
        if (rtl < 0)
            return paths;
        for (var i = rtl + 1; i < block.Length && block[i].Trim().Length > 0; i++)
        {
            var match = StackLine().Match(block[i]);
            if (match.Success && !paths.Contains(match.Groups["path"].Value, StringComparer.OrdinalIgnoreCase))
                paths.Add(match.Groups["path"].Value);
        }
        return paths;
    }

    /// <summary>
    /// Runs of whitespace collapse to one space, so a day padded to two columns still fits the
    /// single-space format with three-letter day and month names.
    /// </summary>
    private static DateTime? ParseDate(string text) =>
        DateTime.TryParseExact(
            Regex.Replace(text, @"\s+", " "),
            "ddd MMM d HH:mm:ss yyyy",
            System.Globalization.CultureInfo.InvariantCulture,
            System.Globalization.DateTimeStyles.None,
            out var date
        )
            ? date
            : null;
}
