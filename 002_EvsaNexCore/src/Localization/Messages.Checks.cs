using System.Globalization;
using EvsaNex.Core.Game;
using EvsaNex.Core.Manifest;
using EvsaNex.Core.Workshop;

namespace EvsaNex.Core.Localization;

public static partial class Messages
{
    /// <summary>
    /// Bytes in the units a player reads: « 850 o », « 12 Ko », « 3,4 Mo », « 1,25 Go »
    /// (1 Ko = 1 024 o).
    /// </summary>
    public static string FormatSize(long bytes)
    {
        const double Kilo = 1024d;
        var size = Math.Max(0L, bytes);
        return size switch
        {
            < 1024L => size.ToString("N0", French) + " o",
            < 1024L * 1024 => (size / Kilo).ToString("N0", French) + " Ko",
            < 1024L * 1024 * 1024 => (size / (Kilo * Kilo)).ToString("N1", French) + " Mo",
            _ => (size / (Kilo * Kilo * Kilo)).ToString("N2", French) + " Go",
        };
    }

    /// <summary>
    /// The weekday of a game day: day 0 is a Monday, as in the game's own clock.
    /// </summary>
    public static string WeekDayName(long gameDay) => WeekDays[(int)(Math.Max(0L, gameDay) % 7)];

    /// <summary>The progress of a download: « 768 Ko sur 1,2 Mo », or what arrived when the size is unknown.</summary>
    public static string DownloadProgress(long received, long total) => total > 0
        ? "Téléchargement : " + FormatSize(received) + " sur " + FormatSize(total)
        : "Téléchargement : " + FormatSize(received);

    /// <summary>The title of a mod's line in the checkup, also the subject of « … est installé ».</summary>
    public static string ModTitle(ModEntry mod) => mod.Name;

    public static string ModOk(ModEntry mod) =>
        mod.FileName + " — vérifié (" + FormatSize(mod.SizeBytes) + ").";

    public static string ModMissing(ModEntry mod) =>
        mod.FileName + " n'est pas dans ton dossier de mods : clique sur « Télécharger » (" +
        FormatSize(mod.SizeBytes) + ").";

    public static string ModDifferent(ModEntry mod) =>
        mod.FileName + " n'est pas celui du serveur : clique sur « Corriger » pour recevoir " +
        VersionOf(mod.Version is { Length: > 0 } version ? version : null, mod.Name) +
        " (" + FormatSize(mod.SizeBytes) + ").";

    /// <summary>An optional mod whose file, read again after its install, is not the one the manifest names.</summary>
    public static string ModHashFailed(ModEntry mod) =>
        mod.FileName + " n'est pas le fichier attendu (taille ou empreinte différente) : réessaie le téléchargement.";

    /// <summary>A default mod the driver turned off, whose file is still in the mods folder.</summary>
    public static string ModTurnedOffPending(ModEntry mod) =>
        mod.FileName + " — décoché : le lanceur le met de côté dès que le jeu est fermé.";

    /// <summary>A default mod the driver turned off, already out of the mods folder.</summary>
    public static string ModTurnedOff(ModEntry mod) =>
        mod.FileName + " — décoché : pas installé. Coche-le pour le recevoir.";

    public static string CheckVersionTitle(string requiredVersion) => "Version " + requiredVersion + " du jeu";

    /// <summary>
    /// An older game is updated through Steam; a newer one is brought back to the server's
    /// version through the game's betas in Steam.
    /// </summary>
    public static string VersionMismatch(string installed, string required) =>
        GameVersion.IsOlder(installed, required)
            ? "Ton jeu est en version " + installed + " et le serveur demande la " + required +
              " : mets le jeu à jour dans Steam."
            : "Ton jeu est en version " + installed + " et le serveur demande la " + required +
              " : dans Steam, choisis la version " + required +
              " du jeu (Propriétés, puis Bêtas).";

    public static string VersionInstalled(string installed, string buildId, string required) =>
        "Version " + installed + (buildId is { Length: > 0 } ? " (build " + buildId + ")" : string.Empty) +
        " installée, celle que le serveur demande (" + required + ").";

    public static string CheckConvoyTitle(int maxConvoySize) =>
        string.Create(French, $"Convois jusqu'à {maxConvoySize} camionneurs");

    public static string ConvoyDifferent(string current) =>
        "Le réglage g_max_convoy_size vaut " + current + " dans config.cfg : clique sur « Corriger ».";

    public static string ConvoySyncOk(IReadOnlyList<ConvoySetting> wanted) =>
        "Tes réglages du dorlavan sont pareils comme ceux du serveur (" +
        string.Join(", ", wanted.Select(setting => setting.Name + " : " + setting.Value)) + ").";

    public static string ConvoySyncDifferent(IReadOnlyList<ConvoyMismatch> mismatches, string profile, bool alignsAtDeparture) =>
        "Dans le profil « " + profile + " », " +
        string.Join(", ", mismatches.Select(mismatch =>
            mismatch.Setting.Name + " : " + (string.IsNullOrEmpty(mismatch.Current) ? "absent" : mismatch.Current) +
            " chez toi, " + mismatch.Setting.Value + " sur le serveur")) +
        (alignsAtDeparture
            ? ". Le bouton Jouer les alignera au départ."
            : ". Clique sur « " + ConvoySyncFix + " ».");

    public static string ConvoySyncPending(string profile) =>
        "Les réglages du dorlavan du profil « " + profile + " » seront alignés au prochain lancement par le bouton Jouer.";

    /// <summary>
    /// A Workshop file's details: its size and last update when known, led by « Facultatif » for an
    /// optional file.
    /// </summary>
    public static string WorkshopMeta(long sizeBytes, DateTimeOffset? updated, bool optional)
    {
        var parts = new List<string>();
        if (optional)
            parts.Add("Facultatif");
        if (sizeBytes > 0)
            parts.Add(FormatSize(sizeBytes));
        if (updated is { } at)
            parts.Add(string.Create(French, $"mis à jour le {at.ToLocalTime():d MMM yyyy}"));
        return string.Join("  ·  ", parts);
    }

    /// <summary>What Steam reports about a Workshop file, as its tile reads it.</summary>
    public static string WorkshopState(WorkshopItemState state) => state switch
    {
        WorkshopItemState.Installed => "Installé",
        WorkshopItemState.UpdatePending => "Mise à jour en attente dans Steam",
        WorkshopItemState.Downloading => "Steam le télécharge…",
        _ => "Pas abonné",
    };
}
