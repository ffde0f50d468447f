using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace EvsaNex.Core.Game;

/// <summary>What <see cref="ConfigCfgEditor.SetValue"/> did.</summary>
/// <param name="Content">The file's new content.</param>
/// <param name="Kind">What changed, so the caller reports accordingly.</param>
public sealed record CvarEditResult(byte[] Content, CvarEditKind Kind);

/// <summary>
/// Reads and edits the <c>uset</c> lines of <c>config.cfg</c>.
///
/// The file holds the player's whole setup, so it is handled without ever going through code
/// pages or re-splitting the lines: a transparent Latin-1 pass-through keeps every byte the
/// game wrote, and only the value asked for is touched.
/// </summary>
public static class ConfigCfgEditor
{
    /// <summary>
    /// Reads, decodes and writes the file as one byte per character: characters the game wrote
    /// that are not valid in the default text encoding must neither be lost nor converted.
    /// </summary>
    private static readonly Encoding ByteTransparent = Encoding.Latin1;

    /// <summary>
    /// The value of a cvar, unquoted. Quoted values keep their inside (colors, paths), and when
    /// a line appears more than once the last one is the effective one — the game reads them
    /// in order, just like <see cref="SetValue"/> does — so what is read here is what the game
    /// itself uses. Null when the cvar is not in the file.
    /// </summary>
    public static string? ReadValue(ReadOnlySpan<byte> content, string cvar)
    {
        Regex pattern = LinePattern(cvar);

        MatchCollection matches = pattern.Matches(ByteTransparent.GetString(content));
        // The last match wins, mirroring the game reading lines in order.
        return matches.Count == 0 ? null : Unquote(matches[^1].Groups["value"].Value);
    }

    /// <summary>
    /// Two settings values denote the same since one of them came back from the file's decimal
    /// point form: comparisons are numeric, not textual.
    /// </summary>
    public static bool SameValue(string? left, string? right)
    {
        if (left is null || right is null)
        {
            return left is null && right is null;
        }

        // Both must parse for a numeric comparison, so "1.0" equals "1"; if either is not a number
        // the text must match exactly, case included.
        return double.TryParse(left, NumberStyles.Float, CultureInfo.InvariantCulture, out double leftNumber) &&
            double.TryParse(right, NumberStyles.Float, CultureInfo.InvariantCulture, out double rightNumber)
                ? Math.Abs(leftNumber - rightNumber) < 0.000001
                : string.Equals(left, right, StringComparison.Ordinal);
    }

    /// <summary>
    /// Sets the value of a cvar, modifying only the value token: the cvar name and its spacing
    /// stay exactly as they are, and the value is written quoted. The cvar is appended (with
    /// <paramref name="value"/> quoted) when missing.
    /// </summary>
    public static CvarEditResult SetValue(ReadOnlySpan<byte> content, string cvar, string value)
    {
        // A quote or break would end the quoted value early or split the line, writing a second
        // setting into the file.
        if (value.AsSpan().IndexOfAny('"', '\r', '\n') >= 0)
        {
            throw new ArgumentException("A cvar value cannot contain quotes or line breaks.", nameof(value));
        }

        string text = ByteTransparent.GetString(content);
        Regex pattern = LinePattern(cvar);

        MatchCollection matches = pattern.Matches(text);
        if (matches.Count == 0)
        {
            return new CvarEditResult(ByteTransparent.GetBytes(Append(text, cvar, value)), CvarEditKind.Appended);
        }

        // The comparison is textual, so a value equal only numerically still counts as a change
        // and is rewritten quoted.
        if (matches.All(match => Unquote(match.Groups["value"].Value) == value))
        {
            return new CvarEditResult(content.ToArray(), CvarEditKind.AlreadySet);
        }

        // Every occurrence is rewritten, not just the last, so no earlier line can hold a
        // different value.
        string replaced = pattern.Replace(text, match => match.Groups["head"].Value + "\"" + value + "\"");
        return new CvarEditResult(ByteTransparent.GetBytes(replaced), CvarEditKind.Replaced);
    }

    /// <summary>
    /// Applies several value changes in one pass over the settings: the file is handled as
    /// bytes, so every line the game wrote is handed back exactly as it was.
    /// </summary>
    public static byte[] SetValues(
        ReadOnlySpan<byte> content,
        IEnumerable<KeyValuePair<string, string?>> values)
    {
        byte[] result = content.ToArray();
        foreach ((string cvar, string? value) in values)
        {
            // A null value removes the cvar; changes are applied in order, so a later entry for
            // the same cvar wins.
            result = value is null ? RemoveValue(result, cvar) : SetValue(result, cvar, value).Content;
        }

        return result;
    }

    /// <summary>
    /// Removes the cvar's line together with its line break, so a disabled setting leaves the
    /// file exactly as if it had never been written.
    /// </summary>
    public static byte[] RemoveValue(ReadOnlySpan<byte> content, string cvar)
    {
        var pattern = new Regex(
            LineText(cvar) + @"[ \t]*(?:\r?\n|\z)",
            RegexOptions.Multiline | RegexOptions.CultureInvariant);
        return ByteTransparent.GetBytes(pattern.Replace(ByteTransparent.GetString(content), string.Empty));
    }

    private static Regex LinePattern(string cvar)
    {
        // The lookahead ends the match at optional spaces before the line end, so a line with
        // anything after the value is not touched.
        return new Regex(LineText(cvar) + @"(?=[ \t]*\r?$)", RegexOptions.Multiline | RegexOptions.CultureInvariant);
    }

    private static string LineText(string cvar)
    {
        // A quoted value may hold spaces but no quote or break; an unquoted one stops at the first
        // space.
        return @"^(?<head>[ \t]*uset[ \t]+" + Regex.Escape(cvar) + @"[ \t]+)(?<value>""[^""\r\n]*""|[^\s""]+)";
    }

    private static string Unquote(string token)
    {
        return token.Length >= 2 && token[0] == '"' && token[^1] == '"' ? token[1..^1] : token;
    }

    private static string Append(string text, string cvar, string value)
    {
        // Appended lines follow the file's own line endings: CRLF when any is present or the file
        // has no break at all, bare LF otherwise.
        string end = text.Contains("\r\n", StringComparison.Ordinal) || !text.Contains('\n') ? "\r\n" : "\n";
        // A last line without its break gets one first, so the new setting starts on its own line.
        string separator = text.Length == 0 || text.EndsWith('\n') ? string.Empty : end;
        return text + separator + "uset " + cvar + " \"" + value + "\"" + end;
    }
}
