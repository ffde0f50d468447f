namespace EvsaNex.Core.Overlay;

/// <summary>
/// L'ordre, les identifiants, les anciens alias et les touches de navigation du <em>logbook</em> virtuel.
///
/// Le tableau de bord est un classeur : chaque page répond à une question du joueur. Les anciens
/// identifiants restent reconnus, pour qu'un réglage enregistré avec eux continue de lire la bonne page.
/// </summary>
public static class OverlayLogbook
{
    /// <summary>Identifiants stables des pages.</summary>
    public const string Home = "accueil";
    /// <summary>
    /// These ids are stored in saved settings, so renaming one makes that setting fall back to the
    /// home page. When an id is replaced, map the old value in Earlier. Normalize only resolves an
    /// alias one step, so an alias's target must be a current id.
    /// </summary>
    public const string Diary = "carnet";
    public const string Dispatch = "repartition";
    public const string Drivers = "chauffeurs";
    public const string Trucks = "camions";
    /// <summary>
    /// StepTargetOf matches Diary, Deliveries and Treasury by these constants, so a page added here
    /// turns nothing until it is added to that switch too.
    /// </summary>
    public const string Deliveries = "livraisons";
    /// <summary>
    /// Step wraps around the order of Pages. For example, Step(Loans, +1) gives (7 + 1 + 8) % 8 =
    /// 0, which is Home. An unknown or null id is treated as Home, so stepping back from it gives
    /// Loans.
    /// </summary>
    public const string Treasury = "tresorerie";
    public const string Loans = "prets";

    /// <summary>
    /// L'ordre du tableau de bord, tel qu'il se tourne. L'accueil ouvre le classeur et les prêts le ferment.
    /// </summary>
    public static readonly IReadOnlyList<OverlayLogbookPage> Pages =
    [
        new(Home, "Accueil", "le tableau de bord de ta compagnie"),
        new(Diary, "Carnet", "la feuille de la journée"),
        new(Dispatch, "Répartition", "ta compagnie du dorlavan"),
        new(Drivers, "Chauffeurs", "ton permis et tes chauffeurs"),
        new(Trucks, "Camions", "le camion au volant et son état"),
        new(Deliveries, "Livraisons", "le registre des voyages"),
        new(Treasury, "Trésorerie", "résultats, bilan et mouvements"),
        new(Loans, "Prêts", "ce qu'il reste à rembourser"),
    ];

    /// <summary>Anciens alias, ramenés à la page qui les a remplacés.</summary>
    public static readonly IReadOnlyDictionary<string, string> Earlier =
        new Dictionary<string, string>(StringComparer.Ordinal)
        {
            ["journee"] = Diary,
            ["voyages"] = Deliveries,
            ["finances"] = Treasury,
            ["bilan"] = Treasury,
            ["permis"] = Drivers,
            ["en-route"] = Trucks,
            ["compagnie"] = Dispatch,
            ["recompenses"] = Home,
        };

    /// <summary>Les touches de navigation du <em>logbook</em>, reconnues avec Ctrl + Alt.</summary>
    public static readonly IReadOnlyList<OverlayNavKey> NavigationKeys =
    [
        new(0x25, "←", OverlayNavAction.PreviousPage, false),
        new(0x27, "→", OverlayNavAction.NextPage, false),
        new(0x26, "↑", OverlayNavAction.ScrollUp, true),
        new(0x28, "↓", OverlayNavAction.ScrollDown, true),
        new(0x21, "Page préc", OverlayNavAction.Previous, false),
        new(0x22, "Page suiv", OverlayNavAction.Next, false),
        new(0x0D, "Entrée", OverlayNavAction.ToggleCompact, false),
    ];

    /// <summary>Vrai si l'identifiant désigne une page du <em>logbook</em> (alias non compris).</summary>
    public static bool IsKnown(string id) => Pages.Any(page => page.Id == id);

    /// <summary>L'identifiant de la page telle qu'elle se montre : les alias s'y ramènent, l'inconnu tombe à l'accueil.</summary>
    public static string Normalize(string id) =>
        IsKnown(id) ? id : id is not null && Earlier.TryGetValue(id, out var target) ? target : Home;

    /// <summary>La page correspondant à un identifiant (alias compris, l'inconnu donne l'accueil).</summary>
    public static OverlayLogbookPage PageOf(string id) =>
        Pages.First(page => page.Id == Normalize(id));

    /// <summary>Position de la page dans l'ordre du tableau de bord.</summary>
    public static int IndexOf(string id) =>
        Pages.Select(page => page.Id).ToList().IndexOf(Normalize(id));

    /// <summary>La page suivante (<c>+1</c>) ou précédente (<c>-1</c>) dans l'ordre du tableau de bord, enroulé.</summary>
    public static string Step(string id, int direction) =>
        Pages[(IndexOf(id) + Math.Sign(direction) + Pages.Count) % Pages.Count].Id;

    /// <summary>
    /// Ce qu'on tourne sur une page : un <em>jour</em> pour le carnet, une <em>période</em> pour
    /// les livraisons et la trésorerie, rien pour les autres pages.
    /// </summary>
    public static OverlayStepTarget StepTargetOf(string id) => Normalize(id) switch
    {
        Diary => OverlayStepTarget.Day,
        Deliveries or Treasury => OverlayStepTarget.Period,
        _ => OverlayStepTarget.None,
    };

    /// <summary>
    /// La période <c>selected</c> une fois avancée (<c>+1</c>) ou reculée (<c>-1</c>) d'une entrée,
    /// bornée entre <c>0</c> et <c>count - 1</c>. Un <paramref name="selected"/> négatif part de
    /// <c>0</c>. Retourne <c>-1</c> s'il n'y a aucune période.
    /// </summary>
    public static int StepPeriod(int selected, int count, int direction) =>
        count > 0
            ? Math.Clamp((selected < 0 ? 0 : selected) + Math.Sign(direction), 0, count - 1)
            : -1;
}
