using System.Text.RegularExpressions;

namespace EvsaNex.Core.Audio;

/// <summary>
/// live_streams.sii — the game's own list of live-stream radios: numbered
/// <c>stream_data[N]</c> slots plus a <c>stream_data: N</c> count line.
/// </summary>
public static partial class LiveStreams
{
    /// <summary>The game's own live-stream list, inside the profile folder.</summary>
    public const string FileName = "live_streams.sii";

    /// <summary>A read of the file: its lines and where the parts we need are in them.</summary>
    private sealed record Parsed(
        IReadOnlyList<string> Lines,
        string NewLine,
        int? CountIndex,
        IReadOnlyList<Entry> Entries);

    /// <summary>One filled slot: its line in the file, and the line's value (quotes aside).</summary>
    private sealed record Entry(int Index, string Value);

    /// <summary>
    /// Group 1 keeps the count line's indentation so a rewrite leaves the layout as it was.
    /// </summary>
    [GeneratedRegex(@"^(\s*)stream_data\s*:\s*(\d+)\s*$")]
    private static partial Regex CountLine();

    /// <summary>
    /// Groups 1 and 3 keep everything around the slot number, and group 4 is the value between the
    /// first and last quotes on the line.
    /// </summary>
    [GeneratedRegex("""^(\s*stream_data\[)(\d+)(\]\s*:\s*)"(.*)"\s*$""")]
    private static partial Regex EntryLine();

    /// <summary>True when the text is a live_streams.sii the game wrote and we know how to change.</summary>
    public static bool IsExpected(string text) => Read(text) is not null;

    /// <summary>True when one of the slots holds an address the predicate calls a station.</summary>
    public static bool Contains(string text, Func<string, bool> isStation)
    {
        Parsed? parsed = Read(text);
        return parsed is not null && parsed.Entries.Any(entry => isStation(Address(entry.Value)));
    }

    /// <summary>
    /// The file with every slot whose address is a station taken out, the rest renumbered
    /// 0..N-1 and the count line set to match. Null for a file <see cref="IsExpected"/> has
    /// not seen. Every slot the predicate passes is removed, whatever it holds: one address
    /// can sit in two entries, and a survivor would keep the station alive.
    /// </summary>
    public static string? WithoutStations(string text, Func<string, bool> isStation)
    {
        Parsed? parsed = Read(text);
        if (parsed is null)
        {
            return null;
        }
        // A copy, so the parsed lines stay as they were read while slots are renumbered.
        List<string> lines = [.. parsed.Lines];
        HashSet<int> removed = parsed.Entries
            .Where(entry => isStation(Address(entry.Value)))
            .Select(entry => entry.Index)
            .ToHashSet();
        // Survivors are renumbered in file order; with slots 0..3 and slot 1 removed, old 2
        // becomes 1, old 3 becomes 2, and number ends at 3, the new count.
        int number = 0;
        foreach (Entry entry in parsed.Entries.Where(entry => !removed.Contains(entry.Index)))
        {
            string line = EntryLine().Replace(lines[entry.Index], match =>
                match.Groups[1].Value + number.ToString(System.Globalization.CultureInfo.InvariantCulture)
                + match.Groups[3].Value + "\"" + match.Groups[4].Value + "\"" + Trailing(lines[entry.Index]), 1);
            lines[entry.Index] = line;
            number++;
        }
        if (parsed.CountIndex is { } count)
        {
            // With nothing removed the count line is left byte for byte as it was.
            if (removed.Count > 0)
            {
                lines[count] = CountLine().Replace(lines[count], match =>
                    match.Groups[1].Value + "stream_data: " + number.ToString(System.Globalization.CultureInfo.InvariantCulture), 1);
            }
        }
        // Removal goes from the highest index down so the indexes still to be removed do not
        // shift.
        foreach (int index in removed.OrderDescending())
        {
            lines.RemoveAt(index);
        }
        // Lines are joined with the file's own line ending, so a CRLF file stays CRLF.
        return string.Join(parsed.NewLine, lines);
    }

    /// <summary>A slot's address: the first "|"-field of its value, trimmed.</summary>
    private static string Address(string value)
    {
        // With no "|" the whole value is the address.
        return value.Split('|')[0].Trim();
    }

    /// <summary>What follows a line's closing quote, kept as it is.</summary>
    private static string Trailing(string line)
    {
        return line[(line.LastIndexOf('"') + 1)..];
    }

    /// <summary>
    /// Reads the file the way the game writes it: <c>SiiNunit</c> as the first non-blank
    /// line, exactly one <c>live_stream_def</c> line opening a block, the count line and the
    /// <c>stream_data</c> slots numbered from 0, and the closing brace. Anything else is
    /// someone else's file, and null — nothing is written over bytes we did not read.
    /// </summary>
    private static Parsed? Read(string text)
    {
        // Any CRLF makes the whole file CRLF; a file mixing endings keeps lone LF lines inside the
        // split lines.
        string newLine = text.Contains("\r\n", StringComparison.Ordinal) ? "\r\n" : "\n";
        string[] lines = text.Split(newLine);
        string? first = lines.FirstOrDefault(line => line.Trim().Length > 0)?.Trim();
        if (first != "SiiNunit")
        {
            return null;
        }
        List<(string Trimmed, int Index)> definitions = lines
            .Select((line, index) => (Trimmed: line.Trim(), Index: index))
            .Where(pair => pair.Trimmed.StartsWith("live_stream_def", StringComparison.Ordinal)).ToList();
        // Two definitions, or one that does not open its block on the same line, are refused
        // rather than guessed at.
        if (definitions.Count != 1 || !definitions[0].Trimmed.EndsWith('{'))
        {
            return null;
        }
        int start = definitions[0].Index;
        // The first lone brace after the definition closes the block; only lines between them are
        // read.
        int close = Array.FindIndex(lines, start + 1, line => line.Trim() == "}");
        if (close < 0)
        {
            return null;
        }
        int? countIndex = null;
        int count = 0;
        List<Entry> entries = [];
        for (int index = start + 1; index < close; index++)
        {
            string line = lines[index];
            if (CountLine().Match(line) is { Success: true } countMatch)
            {
                if (countIndex is not null)
                {
                    // A second count line makes the count ambiguous, so the file is refused.
                    return null;
                }
                countIndex = index;
                count = int.Parse(countMatch.Groups[2].Value, System.Globalization.CultureInfo.InvariantCulture);
            }
            else if (EntryLine().Match(line) is { Success: true } entry)
            {
                int number = int.Parse(entry.Groups[2].Value, System.Globalization.CultureInfo.InvariantCulture);
                // Slots must run 0, 1, 2 with no gap or repeat, or renumbering would misplace
                // them.
                if (number != entries.Count)
                {
                    return null;
                }
                entries.Add(new Entry(index, entry.Groups[4].Value));
            }
            else if (line.Contains("stream_data", StringComparison.Ordinal))
            {
                // A stream_data line in any shape the two patterns do not know means a format we
                // cannot rewrite safely.
                return null;
            }
        }
        // A file with neither a count line nor slots is accepted as it is.
        if (!(countIndex is null && entries.Count == 0) && (countIndex is null || count != entries.Count))
        {
            return null;
        }
        return new Parsed(lines, newLine, countIndex, entries);
    }
}
