using System.Text.RegularExpressions;

namespace EvsaNex.Core.Troubleshoot;

/// <summary>
/// Masks what identifies someone in the game's logs before those logs are packed:
/// the Windows user folder, 64-bit Steam IDs, the profile folder and the profile
/// name the game quotes, the Windows account name itself, and multiplayer names.
/// </summary>
public static partial class LogRedaction
{
    public const string UserMask = "<utilisateur>";
    public const string SteamIdMask = "<steamid>";
    public const string ProfileMask = "<profil>";

    /// <summary>
    /// What stands in for a multiplayer player's name.
    /// </summary>
    public const string PlayerMask = "<joueur>";

    /// <summary>
    /// Windows user folders: C:\Users\&lt;name&gt;\ (either separator, any drive).
    /// </summary>
    [GeneratedRegex(@"(?<=[A-Za-z]:[\\/]+Users[\\/]+)[^\\/\r\n""']+(?=[\\/])", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase)]
    private static partial Regex UserFolder();

    /// <summary>
    /// A 64-bit Steam ID: 17 digits starting 7656119.
    /// </summary>
    [GeneratedRegex(@"(?<!\d)7656119\d{10}(?!\d)", RegexOptions.CultureInvariant)]
    private static partial Regex SteamId();

    /// <summary>
    /// The game's profile folder, <c>profiles/&lt;folder&gt;/…</c>, whose name is
    /// a run of hexadecimal digits.
    /// </summary>
    [GeneratedRegex(@"(?<=profiles[\\/])[0-9A-Fa-f]{2,}(?=[\\/])", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase)]
    private static partial Regex ProfileFolder();

    /// <summary>
    /// The game's own quote of a profile name: "New profile selected: 'X'" and
    /// "Set profile finished: 'X'".
    /// </summary>
    [GeneratedRegex(@"(?<=(?:New profile selected|Set profile finished): ')[^']*(?=')", RegexOptions.CultureInvariant)]
    private static partial Regex ProfileName();

    /// <summary>
    /// A multiplayer player's name: everything after the [MP] marker up to
    /// " connected, client_id" or " disconnected, client_id".
    /// </summary>
    [GeneratedRegex(@"(?<=\[MP\][ \t]+)[^\r\n]*?(?=[ \t]+(?:dis)?connected,[ \t]*client_id)", RegexOptions.CultureInvariant)]
    private static partial Regex MultiplayerName();

    /// <summary>
    /// Applies every mask in turn. The Windows account name is masked as a
    /// whole word only when it is at least four characters long.
    /// </summary>
    public static string Clean(string text, string userName)
    {
        // The user folder goes first, so a path keeps its Users segment and only the name after it
        // becomes the mask; the whole-word pass below would also catch it, but without that path
        // context.
        text = UserFolder().Replace(text, UserMask);
        // The lookarounds reject longer digit runs, so a 17-digit ID inside a bigger number stays
        // as it is.
        text = SteamId().Replace(text, SteamIdMask);
        text = ProfileFolder().Replace(text, ProfileMask);
        // Runs after the profile folder pass; the two patterns touch different text, so either
        // order gives the same result.
        text = ProfileName().Replace(text, ProfileMask);
        // Names of one to three letters are skipped: as whole words they would mask too much
        // ordinary log text. Null is skipped as well.
        if (userName is { Length: >= 4 })
        {
            // Letter and digit lookarounds keep "Anna" from matching inside "Annalise", but "anna"
            // alone is masked whatever its case.
            text = Regex.Replace(
                text,
                @"(?<![\p{L}\p{N}])" + Regex.Escape(userName) + @"(?![\p{L}\p{N}])",
                UserMask,
                RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        }

        // Runs last, so a multiplayer name that holds the Windows name may already carry the user
        // mask inside it; the whole span is still replaced.
        return MultiplayerName().Replace(text, PlayerMask);
    }
}
