namespace EvsaNex.Core.Community;

/// <summary>
/// Nom affichable d'un camionneur, partagé par tout ce qui liste des gens. Ordre : nom Steam
/// visible (persona), puis nom de communauté, puis forme neutre «Camionneur 0000» tirée du
/// SteamID64. Pur, testable sans serveur.
/// </summary>
public static class DriverNames
{
    /// <summary>
    /// Sentinelle d'un nom effacé (tiret cadratin U+2014) : un nom stocké égal à ce glyphe
    /// est un remplacement, pas un vrai nom.
    /// </summary>
    public const string ErasedName = "—";

    /// <summary>
    /// Meilleur nom humain disponible, ordre fixe : nom Steam visible (persona), puis nom de
    /// communauté, puis forme neutre minimale.
    /// </summary>
    /// <param name="persona">Nom Steam visible, null si inconnu.</param>
    /// <param name="communityName">Nom vu sur la communauté, null si inconnu.</param>
    /// <param name="steamId">SteamID64 (null → forme neutre sans chiffres).</param>
    /// <returns>Le nom humain prêt à afficher, jamais null ni vide.</returns>
    public static string Pick(string? persona, string? communityName, ulong? steamId)
    {
        // Persona wins even when a community name exists, and it is returned trimmed so padding
        // never reaches the display. A blank name, or one equal to the erasure dash, falls through
        // to the next source.
        if (IsName(persona)) { return persona!.Trim(); }
        if (IsName(communityName)) { return communityName!.Trim(); }
        // Only reached when neither name is usable, so the result is never empty. For example,
        // SteamID64 76561198000004812 gives "Camionneur 4812", and a small id like 7 is
        // zero-padded to "Camionneur 0007".
        return Fallback(steamId);
    }

    /// <summary>
    /// Forme neutre minimale sans aucune info perso : «Camionneur 4812», les 4 derniers
    /// chiffres du SteamID64, déterministe ; sans SteamID, «Camionneur» seul.
    /// </summary>
    /// <param name="steamId">Le SteamID64 courant, null → «Camionneur» seul.</param>
    public static string Fallback(ulong? steamId) =>
        steamId is { } id
            ? FormattableString.Invariant($"Camionneur {id % 10_000:0000}")
            : "Camionneur";

    /// <summary>
    /// Vrai pour un vrai nom affichable : non vide et pas la sentinelle d'effacement.
    /// </summary>
    /// <param name="text">Le nom candidat.</param>
    /// <returns>Vrai pour un vrai nom.</returns>
    private static bool IsName(string? text) =>
        !string.IsNullOrWhiteSpace(text) && text.Trim() != ErasedName;
}
