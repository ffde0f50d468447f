using EvsaNex.Core.Localization;
using EvsaNex.Core.Telemetry;

namespace EvsaNex.Core.Community;

// La vie d'UN événement, en pures décisions — sans I/O, sans horloge.
public static class EventPage
{
    // Un événement ne se montre que s'il est actif, avec un identifiant et un nom.
    public static bool Shows(EventView? view) =>
        view is not null && view.Active && view.Id is not null && view.Name is not null;

    /// <summary>
    /// Requires a non-null Id through Shows before StartsWith; with seasonOn false no event counts
    /// as horror, and any id beginning "halloween" in any case does.
    /// </summary>
    public static bool IsHorror(EventView? view, bool seasonOn = true) =>
        seasonOn && Shows(view) && view!.Id.StartsWith("halloween", StringComparison.OrdinalIgnoreCase);

    // Annonce : page chargée, le Voyage n'a pas démarré — le compte à rebours, rien d'autre.
    public static bool IsAnnounce(EventView? view) =>
        Shows(view) && view!.Phase == "announce";

    // Le tableau n'existe qu'une fois le Voyage parti : annonce, page blanche.
    public static bool ShowsBoard(EventView? view) =>
        Shows(view) && !IsAnnounce(view);

    // La page d'annonce rappelle quand ça démarre.
    public static string StartLine(EventView? view) =>
        IsAnnounce(view) && view!.StartsAt is { } at
            ? Messages.EventStartsOn(at)
            : string.Empty;

    // Le repère temporel de la phase — announce : le départ · live : la
    // fin du Voyage · closing : la fin de la grâce. Null : rien à afficher.
    public static DateTimeOffset? Deadline(EventView view) => view.Phase switch
    {
        "announce" => view.StartsAt,
        "live" => view.EndsAt,
        "closing" => view.FinalAt,
        _ => null,
    };

    // La ligne de phase déjà traduite.
    public static string PhaseLine(EventView view, DateTimeOffset now) =>
        Messages.EventPhaseLine(view.Phase, Deadline(view) is { } at ? at - now : TimeSpan.Zero);

    // Les lignes du tableau dans l'ordre du serveur, chacune avec son lot.
    // En annonce : rien.
    public static IReadOnlyList<EventBoardRow> Rows(EventView view, string? myPublicId)
    {
        // Announce yields an empty board even if the server already sent lines, matching
        // ShowsBoard; unknown phases still list rows.
        if (view.Phase == "announce")
        {
            // Returns a shared empty array, so callers must not rely on a fresh list.
            return Array.Empty<EventBoardRow>();
        }

        // ToDictionary throws on a duplicate Rank, so prize ranks must be unique; only the French
        // text is kept, so rows show French prize text regardless of language.
        var prizes = (view.Prizes ?? Array.Empty<EventPrize>()).ToDictionary(prize => prize.Rank, prize => prize.Text.Fr);
        // Board order is the server's; rows are not re-sorted by rank, and a line matches the
        // visitor only by exact PublicId when an id is given.
        return [..
            (view.Board ?? Array.Empty<EventBoardLine>()).Select(line => new EventBoardRow(
                line.Rank,
                Messages.EventPlace(line.Rank),
                line.Name,
                Messages.EventDetail(line.Km, line.Deliveries),
                line.Verified ? "vérifié" : string.Empty,
                prizes.GetValueOrDefault(line.Rank, string.Empty),
                myPublicId is not null && line.PublicId == myPublicId))];
    }

    // Le rappel des lots — rien quand aucun. Le rang en chiffres,
    // le texte tel que fourni : en français, partout.
    public static IReadOnlyList<string> PrizeLines(EventView view) =>
        [..
            (view.Prizes ?? Array.Empty<EventPrize>())
                .OrderBy(prize => prize.Rank)
                .Select(prize => Messages.EventPrizeLine(prize.Rank, prize.Text.Fr))];

    // La place du visiteur : hors connexion, l'invitation à se connecter ;
    // sans place active, rien.
    public static string YourLine(MyEventStanding? mine, bool signedIn)
    {
        // The sign-in invitation takes precedence over any standing, even an active one.
        if (!signedIn)
        {
            return "Connecte-toi avec Steam pour voir ta place.";
        }

        // A standing that exists but is not active shows nothing, the same as a null standing.
        return mine is { Active: true } ? Messages.EventYourPlace(mine) : string.Empty;
    }

    // L'intro : événement visible (l'horreur seulement en saison), en annonce
    // ou en direct, et pas encore vue.
    public static bool ShowsIntro(EventView? view, IReadOnlyList<string> seen, bool seasonOn = true) =>
        Shows(view) && (seasonOn || !IsHorror(view)) && view!.Phase is "live" or "announce" && !seen.Contains(view.Id, StringComparer.Ordinal);

    // La mémoire bornée : l'intro vue s'y ajoute, seules les 19 précédentes restent.
    public static IReadOnlyList<string> MarkSeen(string id, IReadOnlyList<string> seen) =>
        seen.Contains(id, StringComparer.Ordinal)
            ? seen
            : [.. seen.TakeLast(19), id];

    // L'intro ne s'ouvre jamais derrière la fenêtre ni face au jeu
    // (doctrine 27.4).
    public static bool MayOpenIntro(bool windowInFront, bool gameRunning, bool automatedRun) =>
        windowInFront && !gameRunning && !automatedRun;

    // L'intro ne passe jamais par-dessus un gel ni une boîte de
    // discussion en attente (doctrine 31.3 — aucune liste d'exceptions).
    public static bool IntroDueNow(EventView? view, IReadOnlyList<string> seen, bool windowInFront, bool gameRunning, bool automatedRun, bool otherOverlayOpen = false, bool seasonOn = true) =>
        !otherOverlayOpen && ShowsIntro(view, seen, seasonOn) && MayOpenIntro(windowInFront, gameRunning, automatedRun);

    // La vidéo face au jeu : arrêtée net pour elle (doctrine 27.4).
    public static bool VideoMayPlay(bool gameRunning) => !gameRunning;

    // La vidéo orne l'intro — uniquement ses adresses à lui, et l'événement actif.
    public static bool HasVideo(EventView? view)
        => Shows(view) && EventLimits.IsOwnVideoAddress(view!.Video?.Url);

    // L'image posée avant que la lecture ne parte — son
    // adresse à lui seulement : un poster étranger
    // est refusé net (aucune requête vers un hôte inattendu).
    public static string? PosterOf(EventView? view)
    {
        // Shows is checked first so that the null-forgiving dereference of view is only reached
        // for a visible event, and a missing video or poster is rejected by the address check.
        if (!Shows(view) || !EventLimits.IsOwnVideoAddress(view!.Video?.Poster))
        {
            return null;
        }
        // Reached only when the address check accepted the poster, which implies Video and Poster
        // are present.
        return view!.Video!.Poster;
    }

    // Connecté sans partager ses données de conduite : il faut les demander.
    public static bool NeedsDrivingData(bool signedIn, bool sharesDrivingData) => signedIn && !sharesDrivingData;
}

// Un texte, deux langues — l'anglais est facultatif.
public sealed record EventText(string Fr, string? En = null);

/// <summary>
/// Rank is the key used to attach a prize to a board line with the same Rank.
/// </summary>
public sealed record EventPrize(int Rank, EventText Text);

// Le visuel de l'intro — une adresse, un poster facultatif.
public sealed record EventVideo(string Url, string? Poster = null);

// Les marchandises exigées — un jeton exact, ou un préfixe
// qui ouvre TOUTES les catégories du préfixe.
public sealed record EventCargo(IReadOnlyList<string> Units, IReadOnlyList<string> Prefixes)
{
    /// <summary>
    /// An empty cargo rule has neither tokens nor prefixes; Matches then never succeeds.
    /// </summary>
    public bool IsEmpty => Units.Count == 0 && Prefixes.Count == 0;

    /// <summary>
    /// Null or empty cargo ids never match; an exact token is compared ordinally, case included,
    /// and a prefix matches any id starting with it, so prefix "food" also matches "foodstuff".
    /// </summary>
    public bool Matches(string cargoId) => !string.IsNullOrEmpty(cargoId)
        && (Units.Contains(cargoId, StringComparer.Ordinal) || Prefixes.Any(prefix =>
            cargoId.StartsWith(prefix, StringComparison.Ordinal)));
}

/// <summary>
/// StartsAt and EndsAt are kept as strings here; TopShown, GraceHours and ResultsShownDays default
/// to 3, 6 and 7.
/// </summary>
public sealed record EventConfig(
    EventText Name,
    EventText Rules,
    string StartsAt,
    string EndsAt,
    EventCargo Cargo,
    IReadOnlyList<EventPrize> Prizes,
    EventText? Lead = null,
    EventVideo? Video = null,
    int TopShown = 3,
    int GraceHours = 6,
    int ResultsShownDays = 7,
    // L'entête du tableau et le départ du compte à rebours d'annonce.
    EventText? BoardSubtitle = null,
    string? AnnounceFrom = null);
