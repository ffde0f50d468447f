using System.Text;
using System.Text.RegularExpressions;

namespace EvsaNex.Core.Manifest;

/// <summary>
/// How a line of the notes is laid out when displayed. Decided from the line itself, its
/// indentation and whether it is framed by rule lines.
/// </summary>
public enum NotesLineKind
{
    /// The title of the file: the first line, in capital letters.
    Title,

    /// A section: a line framed by two rule lines.
    Section,

    /// A sub-title: a line starting with `■`, or a line in capital letters without indentation.
    Heading,

    /// An indented line in capital letters: shown like a heading, without starting a section.
    Note,

    /// An element: a line starting with `-` or `•`. `Level` is 1 when indented by two or more.
    Bullet,

    /// A plain line without indentation.
    Paragraph,

    /// Any other indented line: `Level` 1, or 2 from six spaces. Its `Label` is the field name
    /// when the line is written `Field : value`.
    Detail,

    /// A quoted line, set in from the margin. The reading above does not mark any line so.
    Quote,
}

/// A part of a displayed line, marked as label and/or search match.
public sealed record NotesSegment(string Text, bool IsLabel, bool IsMatch);

/// A line of the notes, made ready for display.
public sealed record NotesLine(NotesLineKind Kind, string Text, int Level = 0, string? Label = null);

/// Reading of the notes announced by the community: lines, rule lines framing sections,
/// elements and indented details.
///
/// This class has no knowledge of the interface: each public function returns lines and
/// segments that a display can show as they are.
public static partial class NotesText
{
    public static IReadOnlyList<NotesLine> Parse(string text)
    {
        // Line endings are normalized again here, so text that did not come through Decode is
        // split the same way.
        var rawLines = text.ReplaceLineEndings("\n").Split('\n');
        var lines = new List<NotesLine>();
        for (var index = 0; index < rawLines.Length; index++)
        {
            var line = rawLines[index].TrimEnd();
            // Blank lines and rule lines are never shown, but rules are still checked around each
            // line to detect sections.
            if (line.Trim().Length == 0 || IsRule(line))
            {
                continue;
            }

            // The check reads the raw neighbours, so a blank line between a rule and the text
            // stops it being a section.
            var framed = index > 0 && IsRule(rawLines[index - 1])
                         && index + 1 < rawLines.Length && IsRule(rawLines[index + 1]);
            // The first kept line, after skipped blanks and rules, is the candidate for the title.
            lines.Add(Read(line, first: lines.Count == 0, framed));
        }

        return lines;
    }

    static NotesLine Read(string line, bool first, bool framed)
    {
        var indent = line.Length - line.TrimStart().Length;
        var content = line.Trim();
        // The order of checks sets priority: a framed line is a section even when it is in
        // capitals or starts with a bullet.
        if (framed)
        {
            return new NotesLine(NotesLineKind.Section, content);
        }

        if (first && IsCapitals(content))
        {
            return new NotesLine(NotesLineKind.Title, content);
        }

        if (content.StartsWith('■'))
        {
            return new NotesLine(NotesLineKind.Heading, content.TrimStart('■', ' '));
        }

        // The bullet pattern needs whitespace after the dash, so "-5 %" is not taken as a bullet.
        var bullet = BulletPattern().Match(line);
        if (bullet.Success)
        {
            return new NotesLine(NotesLineKind.Bullet, bullet.Groups["text"].Value.Trim(), Level: indent >= 2 ? 1 : 0);
        }

        if (IsCapitals(content))
        {
            return new NotesLine(indent > 0 ? NotesLineKind.Note : NotesLineKind.Heading, content);
        }

        if (indent == 0)
        {
            return new NotesLine(NotesLineKind.Paragraph, content);
        }

        // A field is written `Field : value`: the space on each side of the `:` is how it is
        // recognized. Other indented lines stay without label.
        var field = LabelPattern().Match(content);
        return new NotesLine(NotesLineKind.Detail, content, Level: indent >= 6 ? 2 : 1,
            Label: field.Success ? field.Groups["label"].Value : null);
    }

    static bool IsRule(string line)
    {
        var content = line.Trim();
        // Five characters at least, so a short "---" or "**" stays a normal line.
        return content.Length >= 5 && content.All(character => character is '*' or '-' or '='
            or '_' or '─' or '━' or '═');
    }

    /// At least three letters and none in lower case, once the parts in parentheses are removed.
    static bool IsCapitals(string content)
    {
        var letters = Remark().Replace(content, string.Empty);
        // Needs at least three letters: "OK" or "A1" are not capitals; a digit-only line never is.
        return letters.Count(char.IsLetter) >= 3 && letters.All(character => !char.IsLower(character));
    }

    /// A part in parentheses, from the opening parenthesis to the next closing one.
    [GeneratedRegex(@"\([^)]*\)")]
    private static partial Regex Remark();

    /// Folding of the text, one character for one: for searching without distinguishing
    /// capital letters and accents. A display uses this same function to highlight results.
    public static string Fold(string text)
    {
        var folded = new StringBuilder(text.Length);
        foreach (var character in text)
        {
            folded.Append(FoldCharacter(character));
        }

        return folded.ToString();
    }

    /// Non-ASCII characters are folded once each, then remembered.
    static readonly System.Collections.Concurrent.ConcurrentDictionary<char, char> FoldedCharacters = new();

    static char FoldCharacter(char character)
    {
        // ASCII characters go straight through, without a dictionary lookup.
        return character < 128
            ? char.ToLowerInvariant(character)
            : FoldedCharacters.GetOrAdd(character, accented => char.IsSurrogate(accented)
                ? accented
                : char.ToLowerInvariant(accented.ToString().Normalize(NormalizationForm.FormD)[0]));
    }

    /// Parts of the line, split where a search match (<paramref name="foldedQuery"/>, already
    /// folded) begins or ends, and where the label with its ` : ` ends.
    public static IReadOnlyList<NotesSegment> Segments(NotesLine line, string? foldedQuery = null)
    {
        // The 3 counts the " : " after the label, so the label segment ends just before the value.
        var labelLength = line.Label == null ? 0 : line.Label.Length + 3;
        var match = new bool[line.Text.Length];
        if (!string.IsNullOrEmpty(foldedQuery))
        {
            var folded = Fold(line.Text);
            var index = folded.IndexOf(foldedQuery, StringComparison.Ordinal);
            while (index >= 0)
            {
                Array.Fill(match, true, index, foldedQuery.Length);
                // The search restarts after each match, so overlapping matches are not marked:
                // "aa" in "aaa" marks only the first two.
                index = folded.IndexOf(foldedQuery, index + foldedQuery.Length, StringComparison.Ordinal);
            }
        }

        var segments = new List<NotesSegment>();
        var start = 0;
        // An empty text gives no segments.
        for (var index = 1; index <= line.Text.Length; index++)
        {
            if (index == line.Text.Length || match[index] != match[start]
                || index == labelLength)
            {
                segments.Add(new NotesSegment(line.Text[start..index], IsLabel: start < labelLength,
                    match[start]));
                start = index;
            }
        }

        return segments;
    }

    [GeneratedRegex(@"^\s*[-•]\s+(?<text>.+)$")]
    private static partial Regex BulletPattern();

    /// <summary>
    /// The label is a letter and up to 23 more letters or spaces, 24 at most, so long sentences
    /// containing " : " stay unlabeled.
    /// </summary>
    [GeneratedRegex(@"^(?<label>\p{L}[\p{L} ]{0,23}?) : (?<rest>.+)$")]
    private static partial Regex LabelPattern();
}
