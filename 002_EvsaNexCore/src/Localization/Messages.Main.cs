using System.Net;
using EvsaNex.Core.Game;
using EvsaNex.Core.Manifest;
using EvsaNex.Core.Steam;
using EvsaNex.Core.Tutorial;

namespace EvsaNex.Core.Localization;

// The main window's wording: the home screen, the departure, sign-in and the manifest.
public static partial class Messages
{
    // The home screen's head count, over the servers that answered.
    public static string OnlineCount(int count) =>
        count == 0 ? "Personne en ligne" : Count(count, "camionneur en ligne", "camionneurs en ligne");

    // The Workshop tiles' summary line.
    public static string WorkshopSummary(int installed, int total) =>
        string.Create(French, $"Mods Workshop : {installed} sur {total} {(total > 1 ? "installés" : "installé")}");

    // Why Play is held back by the checks.
    public static string PlayBlocked(int count) =>
        Count(count, "vérification bloque", "vérifications bloquent") + " le départ : corrige-les avant de rouler.";

    // The departure screen's title, with the community's name once a manifest named it.
    public static string DepartureTitle(string? communityName) =>
        string.IsNullOrWhiteSpace(communityName) ? "En route" : "En route avec " + communityName;

    // The departure screen's welcome for a signed-in driver.
    public static string DepartureWelcome(string name) => "Bonne route, " + name + "!";

    // The settings' switch for the optional mod installed by default.
    public static string DefaultOnModLabel(ModEntry mod) => "Installer aussi « " + mod.Name + " »";

    // What that switch does.
    public static string DefaultOnModHint(ModEntry mod) =>
        "Facultatif : le lanceur l'installe de lui-même. Décoche la case et il le retire de ton dossier mod "
        + "(jeu fermé) ; recoche-la pour le retrouver.";

    // The status after the launcher replaced itself with a newer version.
    public static string UpdateDone(string fromVersion) =>
        "Lanceur mis à jour (tu avais la version " + fromVersion + ").";

    // The banner of a run pointed at another Documents folder than the game's.
    public static string DryRun(string documentsFolder) =>
        "Essai : le lanceur lit et écrit dans " + documentsFolder + ", pas dans le dossier du jeu.";

    // The mod set's heading: its label, and its version when every mod in it shares one.
    public static string ModSetTitle(ModSet set)
    {
        string name = string.IsNullOrWhiteSpace(set.Label) ? "Mods de la communauté" : set.Label;
        var versions = set.Mods.Select(mod => mod.Version).Distinct().ToList();
        return versions.Count == 1 ? name + " : " + versions[0] : name;
    }

    // The game's version as Steam reports it, with the build.
    public static string VersionWithBuild(string? version, string buildId) =>
        (version ?? "inconnue") + " (build " + buildId + ")";

    // One profile in the detection panel, with where it is kept.
    public static string ProfileLine(string name, bool inSteamCloud) =>
        inSteamCloud ? name + " (Steam Cloud)" : name;

    // When the servers were last asked.
    public static string LastRefresh(DateTimeOffset at) =>
        string.Create(French, $"Actualisé à {at.ToLocalTime():HH:mm}");

    // config.cfg rewritten for the convoy size, with where the copy went.
    public static string ConvoyFixed(string backupPath) =>
        "config.cfg corrigé pour les gros convois. L'ancien fichier est gardé : " + backupPath;

    // The dorlavan settings aligned just before the game starts.
    public static string ConvoySyncDepartureApplied(int count) =>
        Count(count, "réglage du dorlavan aligné", "réglages du dorlavan alignés") + " sur le serveur avant le départ.";

    // The dorlavan settings put back as they were before the launcher aligned them.
    public static string ConvoySyncRestored(RestoreResult result)
    {
        if (!result.HadCopy)
        {
            return "Rien à remettre : le lanceur n'a pas changé les réglages du dorlavan de ce profil.";
        }

        if (result.CopiesKept.Count == 0)
        {
            return result.Restored.Count > 0
                ? "Tes réglages du dorlavan d'avant sont revenus."
                : "Tes réglages du dorlavan étaient déjà ceux d'avant : rien à changer.";
        }

        var lines = new List<string>();
        if (result.Restored.Count > 0)
        {
            lines.Add(Count(result.Restored.Count, "réglage est revenu", "réglages sont revenus") + " comme avant.");
        }

        int kept = result.ChangedByPlayer.Count + result.Unproven.Count;
        if (kept > 0)
        {
            lines.Add(Count(kept, "réglage est gardé", "réglages sont gardés")
                + " : tu l'as changé toi-même, ou rien ne prouve que c'est le lanceur qui l'a écrit.");
        }

        return string.Join(" ", lines);
    }

    // Why a Steam sign-in ended without an account.
    public static string SignInFailed(SteamSignInFailure failure) => failure switch
    {
        SteamSignInFailure.Cancelled => "Connexion Steam annulée.",
        SteamSignInFailure.TimedOut => SteamSignInTimedOut,
        SteamSignInFailure.RejectedBySteam => "Steam n'a pas confirmé la connexion. Réessaie.",
        SteamSignInFailure.InvalidResponse => "La réponse de Steam est illisible. Réessaie.",
        SteamSignInFailure.Network => "Steam ne répond pas : vérifie ta connexion Internet, puis réessaie.",
        SteamSignInFailure.BrowserNotOpened =>
            "Ton navigateur ne s'est pas ouvert : copie le lien et colle-le dans ton navigateur.",
        _ => "Le lanceur n'a pas pu attendre la réponse de Steam sur ce PC. Redémarre le lanceur, puis réessaie.",
    };

    // The page the browser shows once Steam has sent it back to the launcher.
    public static string SignInResultPage(bool success, string? communityName)
    {
        string title = success ? "Connecté avec Steam" : "Connexion refusée";
        string line = success
            ? "Tu peux fermer cette page et revenir au lanceur"
              + (string.IsNullOrWhiteSpace(communityName) ? "." : " de " + communityName + ".")
            : "Steam n'a pas confirmé la connexion. Reviens au lanceur et réessaie.";
        return "<!DOCTYPE html><html lang=\"fr\"><head><meta charset=\"utf-8\"><title>"
            + WebUtility.HtmlEncode(title) + "</title></head><body style=\"font-family:sans-serif;"
            + "background:#111;color:#eee;text-align:center;padding-top:15%\"><h1>"
            + WebUtility.HtmlEncode(title) + "</h1><p>" + WebUtility.HtmlEncode(line) + "</p></body></html>";
    }

    // The rankings' note after a game that closed with its fines switched off, in the tutorial's
    // language.
    public static string FinesTurnedOffByGame(TutorialLanguage language) => language == TutorialLanguage.English
        ? "The game's fines were switched off during your session"
        : "Les amendes du jeu ont été coupées pendant ta partie";

    // A sign-in that failed for a reason nobody planned for.
    public static string SignInUnexpected(string detail) => "La connexion Steam a échoué : " + detail;

    // The notice of a manifest read from a file on this PC.
    public static string ManifestLocalFile(string path, bool isSigned) =>
        "Manifeste local : " + path + (isSigned ? " (signé)." : " (non signé).");

    // The manifest could not be had, with why.
    public static string ManifestFailed(string reason) =>
        "Le manifeste de la communauté n'a pas pu être chargé : " + reason;
}
