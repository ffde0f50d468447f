namespace EvsaNex.Core.Mods;

/// <summary>
/// The lines the game's own log prints for its selected profile and its mod
/// blocks, and the shapes those lines take.
/// </summary>
/// <remarks>
/// The strings are the game's own, reproduced verbatim. A line that matches
/// none of them is left alone, so a change of format makes the check say
/// nothing rather than say something wrong.
/// </remarks>
public static partial class ModLogPatterns
{
    /// <summary>The line the game prints when a profile is selected.</summary>
    [System.Text.RegularExpressions.GeneratedRegex("New profile selected: '(?<profile>.*)'\\s*$", System.Text.RegularExpressions.RegexOptions.CultureInvariant)]
    public static partial System.Text.RegularExpressions.Regex ProfileSelected();

    /// <summary>The block header; its count bounds the mod lines that follow it.</summary>
    [System.Text.RegularExpressions.GeneratedRegex("\\[mods\\] Active (?<count>\\d+) mods \\(local: \\d+, workshop: \\d+\\)\\s*$", System.Text.RegularExpressions.RegexOptions.CultureInvariant)]
    public static partial System.Text.RegularExpressions.Regex BlockHeader();

    /// <summary>A workshop mod line: <c>ID (name: .., version: .., author: ..)</c>.</summary>
    [System.Text.RegularExpressions.GeneratedRegex("\\[mods\\] Active workshop mod ID (?<id>\\d+) \\(name: (?<name>.*?), version: (?<version>.*?), author: .*\\)\\s*$", System.Text.RegularExpressions.RegexOptions.CultureInvariant)]
    public static partial System.Text.RegularExpressions.Regex WorkshopMod();

    /// <summary>
    /// A local mod line: the package's path, not its file name, with the same
    /// field set.
    /// </summary>
    [System.Text.RegularExpressions.GeneratedRegex("\\[mods\\] Active local mod (?<id>.+?) \\(name: (?<name>.*?), version: (?<version>.*?), author: .*\\)\\s*$", System.Text.RegularExpressions.RegexOptions.CultureInvariant)]
    public static partial System.Text.RegularExpressions.Regex LocalMod();
}
