/*
 * Maps DutyReason values to snake_case words and checks whether a string has that word's shape.
 */
using System.Text.Json;
using EvsaNex.Core.Journal;

namespace EvsaNex.Core.Api;

public static class DutyReasonWords
{
    public static string Word(DutyReason reason)
    {
        // The enum name becomes lower snake case, so a member named FooBar gives "foo_bar".
        return JsonNamingPolicy.SnakeCaseLower.ConvertName(reason.ToString());
    }

    public static bool IsWord(string? word)
    {
        // Null, empty or over-32-character input fails; digits are rejected, and so is a leading
        // underscore.
        return word is { Length: > 0 and <= 32 } && char.IsAsciiLetterLower(word[0]) && word.All(c => char.IsAsciiLetterLower(c) || c == '_');
    }
}
