namespace EvsaNex.Core.A2S;

/// <summary>
/// Normalises search ids to the form the player roster is filed under.
/// </summary>
public static class SearchIds
{
    /// <summary>The search id a roster entry is filed under.</summary>
    public static string? ForPlayers(string? searchId)
    {
        // Null, empty and whitespace-only ids give null, not an empty string.
        if (string.IsNullOrWhiteSpace(searchId))
            return null;

        var trimmed = searchId.Trim();

        // Whatever follows a slash is not part of the id.
        var route = trimmed.IndexOf('/');
        // "abc/x" gives "abc". A leading slash gives an empty string.
        return route < 0 ? trimmed : trimmed[..route];
    }
}
