using System.Globalization;
using System.Text.RegularExpressions;
namespace EvsaNex.Core.Mods;

/// <summary>The last <c>Active mods</c> block of a log: the profile that
/// selected it, and its entries. The count in the header is the real size of
/// the block, so a block cut before its end is recognisable.</summary>
public sealed record ActiveModsBlock(string? Profile, int ExpectedCount, IReadOnlyList<ActiveMod> Mods)
{
    /// <summary>Whether every entry counted by the header is there.</summary>
    public bool IsComplete => Mods.Count == ExpectedCount;

    /// <summary>The last block of the text, or <c>null</c> when the
    /// game never logged one.</summary>
    public static ActiveModsBlock? ReadLast(string logText)
    {
        // Splitting on '\n' alone leaves a trailing '\r' on lines from CRLF logs, so the patterns
        // must tolerate it.
        string[] lines = logText.Split('\n');
        // Only the last header counts: a log can hold several blocks, and the latest one reflects
        // the mods last active.
        int header = Array.FindLastIndex(
            lines, line => ModLogPatterns.BlockHeader().IsMatch(line));
        // NumberStyles.None rejects signs, spaces and separators; a header whose count does not
        // parse is treated as no block at all.
        if (header < 0
            || !int.TryParse(
                ModLogPatterns.BlockHeader().Match(lines[header]).Groups["count"].ValueSpan,
                NumberStyles.None, CultureInfo.InvariantCulture, out int count))
        {
            return null;
        }

        var mods = new List<ActiveMod>();
        // Stops once the header's count is reached, so lines after the block are not read as its
        // entries; a log cut short simply yields fewer mods and IsComplete is false.
        for (int i = header + 1; i < lines.Length && mods.Count < count; i++)
        {
            // Lines that match neither pattern are skipped without ending the block.
            if (ReadMod(lines[i]) is { } mod)
            {
                mods.Add(mod);
            }
        }
        return new ActiveModsBlock(ProfileBefore(lines, header), count, mods);
    }

    private static ActiveMod? ReadMod(string line)
    {
        // Workshop is tried before local, so a line matching both is recorded as a Workshop mod.
        Match workshop = ModLogPatterns.WorkshopMod().Match(line);
        if (workshop.Success)
        {
            return From(ActiveModSource.Workshop, workshop);
        }
        Match local = ModLogPatterns.LocalMod().Match(line);
        return local.Success ? From(ActiveModSource.Local, local) : null;
    }

    private static ActiveMod From(ActiveModSource source, Match match) =>
        new(source, match.Groups["id"].Value,
            match.Groups["name"].Value.Trim(), match.Groups["version"].Value.Trim());

    /// <summary>The profile that applied the block, searching backwards from
    /// its header.</summary>
    private static string? ProfileBefore(string[] lines, int header)
    {
        // The nearest profile selection above the header wins; none at all gives a null profile.
        for (int i = header - 1; i >= 0; i--)
        {
            Match selected = ModLogPatterns.ProfileSelected().Match(lines[i]);
            if (selected.Success)
            {
                return selected.Groups["profile"].Value;
            }
        }
        return null;
    }
}
