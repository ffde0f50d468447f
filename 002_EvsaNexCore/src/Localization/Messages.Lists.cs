/*
 * Holds the launcher's French player-facing text: step-by-step guides for the upscaling tools and
 * driver features, the access terms, calendar names and cultures, a placeholder pattern, the road
 * gag lines and a shortcut table. The private builders take an UpscalingPath and choose their
 * wording through switch expressions. Each detected graphics path therefore gets its own
 * OptiScaler, Snowy Moon, verification and frame-generation text, with the default arm carrying
 * the Radeon wording. FrameGeneration reuses the public driver step lists further down, so editing
 * one of those lists changes every place that shows it. Fields are set once when the type
 * initializes, while the builders create fresh lists and steps on each call.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using EvsaNex.Core.Art;
using EvsaNex.Core.Graphics;

namespace EvsaNex.Core.Localization;

/// <summary>
/// Les messages du lanceur, en français.
/// </summary>
public static partial class Messages
{
    /// <summary>Les étapes à suivre dans le menu d'OptiScaler, selon le chemin détecté.</summary>
    private static IReadOnlyList<string> OptiScalerSteps(UpscalingPath path)
    {
        // Picks the wording of the second step. GTX cards are sent to FSR 3.X and Intel cards to
        // XeSS. Every other value, Amd included, falls to the default text, which covers both the
        // RX 9000 driver swap to FSR 4 and the lighter choice for RX 5000 to 7000. A new
        // UpscalingPath value therefore gets the Radeon advice unless it is given an arm here.
        var choice = path switch
        {
            UpscalingPath.NvidiaGtx => "Dans la liste des upscalers, choisis « FSR 3.X »,"
                + " puis clique « Change Upscaler ».",
            UpscalingPath.Intel => "Dans la liste des upscalers, choisis « XeSS »,"
                + " puis clique « Change Upscaler ».",
            _ => "Dans la liste des upscalers, choisis « FSR 3.X/4 w/Dx12 », puis clique"
                + " « Change Upscaler ». Sur une RX 9000, c'est ce qui donne FSR 4 (le pilote AMD"
                + " remplace FSR 3.1 par FSR 4). Sur une RX 5000 à 7000, choisis plutôt"
                + " « FSR 3.X » : plus léger, même résultat sur ces cartes.",
        };
        // Five steps in play order: open the menu, pick the upscaler, turn off OptiScaler frame
        // generation, save, then restart. The save step must stay before the restart step, because
        // the text warns that choices are lost if the game closes without saving.
        return
        [
            "En jeu, appuie sur Inser : le menu d'OptiScaler s'ouvre.",
            choice,
            "Dans « FG Input », choisis « No Frame Generation ». Les autres choix sont grisés"
                + " avec « Unsupported API » : la génération d'images d'OptiScaler ne marche"
                + " qu'en DirectX 12, et ATS reste en DirectX 11 avec Snowy Moon. Pour plus"
                + " d'images, prends celle de ton pilote (étape « Génération d'images »).",
            "OptiScaler affiche alors en rouge « Save Settings and restart to apply the"
                + " changes » : clique « Save Settings » tout en bas du menu, sinon tes"
                + " choix sont perdus à la fermeture du jeu.",
            "Referme le menu avec Inser, quitte le jeu et relance-le pour que tout s'applique.",
        ];
    }

    /// <summary>Les étapes à suivre dans le menu de Snowy Moon, selon le chemin détecté.</summary>
    private static IReadOnlyList<string> SnowyMoonSteps(UpscalingPath path) =>
        [
            "Lance le jeu par Jouer. Au premier démarrage, une petite fenêtre de Snowy Moon"
                + (path == UpscalingPath.NvidiaRtx ? string.Empty : " et une d'OptiScaler")
                + " apparaissent un instant : c'est normal.",
            "Ouvre le menu de Snowy Moon avec Fin (ou Ctrl+P).",
            "Choisis l'anticrénelage DLSS, puis le mode : « Quality » (Qualité) pour"
                + " commencer, « Balanced » (Équilibré) ou « Performance » s'il te manque"
                + " des images.",
            path == UpscalingPath.NvidiaRtx
                ? "Si le menu affiche « DLSS … is not supported », ta carte ou ton pilote ne"
                  + " fait pas ce mode : mets ton pilote NVIDIA à jour."
                : "Sur ta carte, le menu de Snowy Moon dit DLSS, mais c'est "
                  + UpscalerName(path) + " qui travaille : OptiScaler prend l'appel tout seul.",
            "Ferme le menu, puis règle l'Échelle d'ATS (étape suivante) : c'est le réglage"
                + " qui compte le plus.",
        ];

    /// <summary>Comment vérifier que la mise à l'échelle travaille, selon le chemin détecté.</summary>
    private static IReadOnlyList<string> VerifySteps(UpscalingPath path) => path switch
    {
        UpscalingPath.NvidiaRtx =>
        [
            "Snowy Moon n'affiche pas de compteur, et son journal n'est pas lisible :"
                + " vérifie dans son menu (Fin) que le mode DLSS choisi est coché, sans"
                + " message « is not supported ».",
            "Le compteur de l'app NVIDIA (Alt+R) montre tes images par seconde en jeu.",
            "Mesure dans l'onglet Mesurer : une fois sans Snowy Moon (ou avec le TAA du jeu),"
                + " une fois en DLSS, même trajet. DLSS bien réglé doit monter le"
                + " « 1 % bas ».",
            "Ouvre l'onglet Diagnostic et choisis ton mode : il te dit si l'image fabriquée"
                + " correspond à ton écran.",
        ],
        UpscalingPath.NvidiaGtx or UpscalingPath.Intel =>
        [
            "Ouvre OptiScaler (Inser). En haut, tu dois lire l'upscaler choisi"
                + " (« " + (path == UpscalingPath.Intel ? "XeSS" : "FSR 3.X") + " »).",
            "Si tu lis « FSR 2.2.1 », OptiScaler est retombé : l'image fabriquée est trop"
                + " grande. Baisse l'Échelle, ou ouvre l'onglet Diagnostic qui te dit quoi mettre.",
            "Mesure avant et après dans l'onglet Mesurer, même trajet.",
        ],
        _ =>
        [
            "Ouvre OptiScaler (Inser). Sur une RX 9000, la ligne du haut doit dire"
                + " « FSR3 w/Dx12 4.x », et « FFX Upscaler » doit montrer « FSR 4.1.1 »."
                + " Sur une RX 5000 à 7000, tu lis « FSR 3.X » : c'est normal.",
            "Si tu lis « FSR 2.2.1 », OptiScaler est retombé sans rien dire : l'image"
                + " fabriquée est trop grande pour FSR 4. Baisse l'Échelle, ou ouvre l'onglet"
                + " Diagnostic : il lit le journal d'OptiScaler et te dit quoi mettre.",
            "Mesure avant et après dans l'onglet Mesurer, même trajet.",
        ],
    };

    /// <summary>L'étape de génération d'images propre au chemin détecté.</summary>
    private static UpscalingStep FrameGeneration(UpscalingPath path) => path switch
    {
        UpscalingPath.NvidiaRtx => new UpscalingStep(
            UpscalingStepKind.FrameGeneration,
            "Génération d'images : Smooth Motion",
            "La route défile plus doucement : le pilote ajoute une image entre deux images du jeu."
                + " Ça ne réduit pas le délai de tes commandes ; il faut environ 60 images par"
                + " seconde au départ.",
            "La génération d'images DLSS est impossible dans ATS (le jeu ne l'intègre pas)."
                + " Smooth Motion, dans le pilote, la remplace sur les RTX 40 et 50.",
            GraphicsSmoothMotionSteps,
            "Sur une RTX 20 ou 30, Smooth Motion n'existe pas : garde DLSS seul."),
        UpscalingPath.NvidiaGtx => new UpscalingStep(
            UpscalingStepKind.FrameGeneration,
            "Sans outil tiers : NVIDIA Image Scaling",
            "Si tu préfères ne rien installer dans le jeu, NIS agrandit l'image depuis le"
                + " pilote : moins fin que FSR 3.1, mais sans aucun fichier ajouté.",
            "Ta GTX n'a pas de génération d'images dans le pilote. NVIDIA Image Scaling est"
                + " l'autre voie gratuite :",
            GraphicsNisSteps),
        UpscalingPath.Intel => new UpscalingStep(
            UpscalingStepKind.FrameGeneration, "Génération d'images",
            "Tu sais à quoi t'attendre : pas d'images ajoutées sur ta carte dans ATS.",
            "Le pilote Intel n'offre pas de génération d'images pour un jeu comme ATS :"
                + " celle de XeSS ne marche que dans les jeux qui l'intègrent.", []),
        _ => new UpscalingStep(
            UpscalingStepKind.FrameGeneration,
            "Génération d'images : AFMF",
            "La route défile plus doucement : le pilote AMD ajoute une image entre deux"
                + " images du jeu. Ça ne réduit pas le délai de tes commandes ; il faut"
                + " environ 60 images par seconde au départ.",
            "La génération d'images d'OptiScaler ne marche pas en DirectX 11 : celle de"
                + " ton pilote, AFMF, la remplace (Radeon RX 6000 et plus récentes).",
            GraphicsAfmfSteps),
    };

    /// <summary>La génération d'images du pilote à proposer quand le processeur limite.</summary>
    private static string CpuHelp(UpscalingPath path) => path switch
    {
        UpscalingPath.Amd => "AFMF du pilote AMD",
        UpscalingPath.NvidiaRtx => "Smooth Motion du pilote NVIDIA (RTX 40 et 50)",
        _ => "la génération d'images du pilote quand ta carte en a une (AFMF chez AMD,"
            + " Smooth Motion sur RTX 40 et 50)",
    };

    /// <summary>
    /// The access conditions shown to the player. Clauses are split with \n and start with a
    /// bullet, so whatever displays this must keep newlines. Branding.Name is spliced into the
    /// server clause when the type initializes, so the text stays fixed while the process runs. The
    /// periods written here (12 months, 90 days, 48 hours) are only words in this string, so
    /// editing them changes the text and nothing else.
    /// </summary>
    public static readonly string AccessTermsText =
        "Le mod Overdrive est gratuit et réservé à la communauté du Relais Nord. En acceptant,"
        + " tu confirmes que :\n• tu as 16 ans ou plus;\n• les mises à jour du mod vont aux"
        + " membres du Discord Le Relais Nord qui ont le rôle American Truck, avec leur Discord"
        + " lié au lanceur;\n• tu ne repartages pas les fichiers d'Overdrive, nulle part;\n"
        + "• tu n'utilises pas les mods sur un autre serveur que ceux d'" + Branding.Name
        + ", ni si tu n'es pas membre (en solo, c'est permis tant que tu es membre);\n"
        + "• tu respectes le règlement du Relais Nord et les règles du dorlavan.\n"
        + "Ce qu'on garde pour ça : ton compte Steam (son numéro et ton nom public); le numéro"
        + " de ton compte Discord, la date où tu l'as lié et la date de ton arrivée sur le"
        + " Relais Nord (pour la règle des 48 heures des récompenses); la date et le résultat"
        + " de la dernière vérification de ton rôle; la version de ces conditions que tu as"
        + " acceptée, avec sa date. Quand le lanceur télécharge un fichier du mod pour toi, on"
        + " note ton numéro Steam, le nom et l'empreinte du fichier (donc sa version) et la"
        + " date, pour savoir qui a reçu quelle version si une copie se retrouve ailleurs;"
        + " c'est gardé 12 mois. Un historique de tes choix (conditions acceptées ou retirées,"
        + " Discord lié ou délié, avec leur date, sans ton numéro Discord) est gardé 12 mois."
        + " Ton Discord est délié tout seul après 12 mois sans connexion du lanceur. Quand ton"
        + " Discord est délié, on garde 90 jours la paire numéro Steam et numéro Discord, pour"
        + " qu'un même Discord ne passe pas d'un compte à l'autre (si tu effaces tes données,"
        + " ton numéro Steam en est retiré tout de suite). Quand tu roules sur notre serveur,"
        + " ton nom Steam est dans la liste des joueurs du serveur (lanceur et site), comme"
        + " dans le jeu.\nRien d'autre n'est publié sans ton accord : le partage de tes"
        + " statistiques (classements) reste un choix séparé, coupé au départ.\nTu peux tout"
        + " retirer quand tu veux (délier ton Discord, retirer ton accord, effacer tes"
        + " données : ça efface aussi ces historiques) : tu ne reçois alors plus les mises à"
        + " jour. Les fichiers déjà installés restent sur ton PC. Sans accès membre, on ne"
        + " garantit rien pour une version qui n'est pas à jour.";

    /// <summary>
    /// Sunday-first, matching the .NET DayOfWeek numbering where Sunday is 0. For example,
    /// (int)DayOfWeek.Wednesday is 3 and reads « mercredi ».
    /// </summary>
    private static readonly string[] Days =
        ["dimanche", "lundi", "mardi", "mercredi", "jeudi", "vendredi", "samedi"];

    /// <summary>
    /// Zero-based, so month 1 (January) sits at index 0. A DateTime.Month value needs 1 subtracted
    /// before indexing: month 12 reads index 11, « décembre ».
    /// </summary>
    private static readonly string[] Months =
    [
        "janvier", "février", "mars", "avril", "mai", "juin",
        "juillet", "août", "septembre", "octobre", "novembre", "décembre",
    ];

    /// <summary>
    /// GetCultureInfo returns a cached, read-only culture, so this single instance can be shared by
    /// every caller; it formats in Canadian English.
    /// </summary>
    internal static readonly CultureInfo English = CultureInfo.GetCultureInfo("en-CA");

    /// <summary>
    /// Canadian French culture, cached and read-only like English. It writes decimals with a comma,
    /// so 12.5 formats as « 12,5 ».
    /// </summary>
    internal static readonly CultureInfo French = CultureInfo.GetCultureInfo("fr-CA");

    /// <summary>
    /// Monday-first: index 0 is « lundi » and index 6 is « dimanche ». A DayOfWeek value must be
    /// shifted before indexing; for example, ((int)day + 6) % 7 maps Sunday (0) to 6 and Monday (1)
    /// to 0.
    /// </summary>
    private static readonly string[] WeekDays =
        ["lundi", "mardi", "mercredi", "jeudi", "vendredi", "samedi", "dimanche"];

    /// <summary>
    /// Sunday-first like DayOfWeek, so (int)DayOfWeek.Saturday, which is 6, reads « samedi ».
    /// </summary>
    private static readonly string[] FrenchWeekdays =
        ["dimanche", "lundi", "mardi", "mercredi", "jeudi", "vendredi", "samedi"];

    /// <summary>
    /// Zero-based month names: index 7 is « août », the name for month 8.
    /// </summary>
    private static readonly string[] FrenchMonths =
    [
        "janvier", "février", "mars", "avril", "mai", "juin",
        "juillet", "août", "septembre", "octobre", "novembre", "décembre",
    ];

    /// <summary>
    /// Matches a name in braces that starts with a letter and continues with letters or digits
    /// only. « {Name} » and « {km2} » match, while « {0} », « {2km} », « {first_name} » and « {
    /// Name } » do not. The Compiled option makes first use slower in exchange for faster repeated
    /// matching.
    /// </summary>
    private static readonly Regex Placeholder =
        new(@"\{[A-Za-z][A-Za-z0-9]*\}", RegexOptions.Compiled);

    /// <summary>
    /// AFMF steps in the Adrenalin software. FrameGeneration hands this list to the default
    /// (Radeon) frame-generation step, so any edit here shows up in that step too.
    /// </summary>
    public static readonly IReadOnlyList<string> GraphicsAfmfSteps =
    [
        "Ouvre AMD Software: Adrenalin Edition (clic droit sur le bureau, ou Alt+R).",
        "Va dans Jeux, puis choisis American Truck Simulator dans la liste (ou Graphiques pour"
            + " tous tes jeux).",
        "Active « AMD Fluid Motion Frames 2 ».",
        "Dans ATS, coupe la synchronisation verticale et joue en plein écran.",
    ];

    /// <summary>
    /// Radeon Super Resolution steps. The driver only upscales when the game runs full screen below
    /// native resolution, so the last step depends on the first two having been done.
    /// </summary>
    public static readonly IReadOnlyList<string> GraphicsRsrSteps =
    [
        "Ouvre AMD Software: Adrenalin Edition (Alt+R), puis Jeux, puis Graphiques.",
        "Active « Radeon Super Resolution ».",
        "Si ton pilote propose un mode de qualité pour FSR ou la mise à l'échelle, choisis"
            + " « Qualité ».",
        "Dans ATS, choisis le plein écran et une résolution un peu plus basse que celle de ton"
            + " écran : le pilote fait le reste.",
    ];

    /// <summary>
    /// Smooth Motion steps in the NVIDIA App. FrameGeneration passes this list for the NvidiaRtx
    /// path. The driver update comes first because the text makes the feature depend on an
    /// up-to-date driver.
    /// </summary>
    public static readonly IReadOnlyList<string> GraphicsSmoothMotionSteps =
    [
        "Mets ton pilote NVIDIA à jour, puis ouvre l'application NVIDIA (NVIDIA App).",
        "Va dans Graphiques, puis Paramètres du programme.",
        "Choisis American Truck Simulator dans la liste (ajoute amtrucks.exe s'il n'y est pas).",
        "Dans les réglages du pilote, active « Smooth Motion », puis lance le jeu.",
    ];

    /// <summary>
    /// NVIDIA Image Scaling steps, which FrameGeneration passes for the NvidiaGtx path. The last
    /// step relies on the second: the added resolution only appears in the ATS list once a render
    /// scale is chosen in the driver.
    /// </summary>
    public static readonly IReadOnlyList<string> GraphicsNisSteps =
    [
        "Ouvre l'application NVIDIA, puis Graphiques et Paramètres globaux.",
        "Active « Mise à l'échelle de l'image » (Image Scaling) et choisis une résolution de"
            + " rendu, par exemple 85 %.",
        "Dans ATS, choisis le plein écran et la résolution que NVIDIA vient d'ajouter à la liste.",
    ];

    /// <summary>
    /// Intel guidance that needs no driver feature: lower the in-game Scale to 80 or 90 %, with a
    /// pointer to the upscaling tab for XeSS on Arc cards.
    /// </summary>
    public static readonly IReadOnlyList<string> GraphicsIntelSteps =
    [
        "Garde ton pilote Intel à jour avec l'assistant d'Intel.",
        "Dans ATS, baisse l'option « Échelle » des réglages graphiques à 80 ou 90 % : c'est le"
            + " moyen le plus simple de gagner des images.",
        "Une carte Intel Arc peut utiliser XeSS avec un outil tiers : vois l'onglet"
            + " « Mise à l'échelle ».",
    ];

    /// <summary>
    /// Fallback advice for a card that was not identified. It points to Device Manager and to
    /// coming back after a driver update.
    /// </summary>
    public static readonly IReadOnlyList<string> GraphicsUnknownSteps =
    [
        "Ouvre le Gestionnaire de périphériques de Windows, puis Cartes graphiques, pour voir"
            + " ta carte.",
        "Reviens ici après une mise à jour du pilote : le lanceur relit ta carte à chaque"
            + " ouverture.",
    ];

    /// <summary>
    /// Order matters to the player: the game must already be on the road before « Mesurer 60
    /// secondes » is clicked. The 10-second delay and the one-minute run are only text here.
    /// </summary>
    public static readonly IReadOnlyList<string> GraphicsMeasureSteps =
    [
        "Lance le jeu, charge ton profil et prends la route (même trajet, même heure, même"
            + " météo à chaque essai).",
        "Reviens ici et clique « Mesurer 60 secondes », puis retourne dans le jeu : la mesure"
            + " commence 10 secondes plus tard.",
        "Roule normalement pendant une minute. Le résultat s'affiche ici, rangé selon le rendu"
            + " (DirectX 11 ou 12).",
    ];

    /// <summary>
    /// Speech lines grouped by GagCue. Angry has seven; Sorry, Moose and LampPost have four each;
    /// TowAway, Phew, Officer, Speeder, TrailerFound, TrailerOwner and Honk have three each, for 40
    /// lines in all. The property has only an initializer, so the list is built once and every read
    /// returns the same instance.
    /// </summary>
    public static IReadOnlyList<GagLine> RoadGagLines { get; } =
    [
        new GagLine(GagCue.Angry, "Hey! T'as eu ton permis dans une boîte de Cracker Jack?"),
        new GagLine(GagCue.Angry, "Mets tes flasheurs, mon ami!"),
        new GagLine(GagCue.Angry, "Ça s'appelle un rétroviseur!"),
        new GagLine(GagCue.Angry, "Les freins, c'est la pédale du milieu!"),
        new GagLine(GagCue.Angry, "Coudonc, on est pas aux autos tamponneuses!"),
        new GagLine(GagCue.Angry, "Garde tes distances, le grand!"),
        new GagLine(GagCue.Angry, "Mon pare-chocs avait rien demandé, lui!"),
        new GagLine(GagCue.Sorry, "Oups… désolé!"),
        new GagLine(GagCue.Sorry, "Je regardais le coucher de soleil…"),
        new GagLine(GagCue.Sorry, "Je te paye un café, promis!"),
        new GagLine(GagCue.Sorry, "Mon GPS disait « fonce »…"),
        new GagLine(GagCue.TowAway, "Embarque, mon grand, on s'en va au garage!"),
        new GagLine(GagCue.TowAway, "Pas de panique, il va revenir comme neuf!"),
        new GagLine(GagCue.TowAway, "Service de remorquage, bonsoir!"),
        new GagLine(GagCue.Moose, "Prends ton temps, mon grand…"),
        new GagLine(GagCue.Moose, "Bonsoir, monsieur l'orignal!"),
        new GagLine(GagCue.Moose, "C'est toi qui as la priorité, je suppose?"),
        new GagLine(GagCue.Moose, "Belle ramure! Mais là, faudrait que je passe…"),
        new GagLine(GagCue.Phew, "Ouf! Mon café est encore dans la tasse."),
        new GagLine(GagCue.Phew, "Wô les moteurs! Tout est correct."),
        new GagLine(GagCue.Phew, "Ma remorque voulait danser, on dirait."),
        new GagLine(GagCue.Officer, "Bonsoir! On était pressé, ce soir?"),
        new GagLine(GagCue.Officer, "Permis pis enregistrement, s'il vous plaît."),
        new GagLine(GagCue.Officer, "C'est pas une piste de course, ici!"),
        new GagLine(GagCue.Speeder, "J'avais peur de manquer la fin de la game!"),
        new GagLine(GagCue.Speeder, "Ma poutine refroidissait…"),
        new GagLine(GagCue.Speeder, "Promis, je roule comme une tortue."),
        new GagLine(GagCue.LampPost, "Bon. Qui a planté un poteau là?"),
        new GagLine(GagCue.LampPost, "Je voulais juste voir le champ de plus près…"),
        new GagLine(GagCue.LampPost, "Ça compte-tu comme un stationnement?"),
        new GagLine(GagCue.LampPost, "Le GPS disait « tout droit »…"),
        new GagLine(GagCue.TrailerFound, "Voyons donc! Qui a laissé ça là?"),
        new GagLine(GagCue.TrailerFound, "Y a-tu un chauffeur qui va avec ça?"),
        new GagLine(GagCue.TrailerFound, "Quelqu'un a oublié quelque chose!"),
        new GagLine(GagCue.TrailerOwner, "Ah ben! Je me trouvais léger, aussi…"),
        new GagLine(GagCue.TrailerOwner, "Oups… je l'avais oubliée, celle-là."),
        new GagLine(GagCue.TrailerOwner, "Merci de me l'avoir gardée!"),
        new GagLine(GagCue.Honk, "Bip bip!"),
        new GagLine(GagCue.Honk, "Pouet pouet!"),
        new GagLine(GagCue.Honk, "Tut tut!"),
    ];

    /// <summary>
    /// Shortcut table for the upscaling tab: Key is the key text to show, and Value is what that
    /// key opens. The keys repeat the ones named in the OptiScaler and Snowy Moon steps above
    /// (Inser, Fin or Ctrl+P), so a changed shortcut must be edited in both places.
    /// </summary>
    public static readonly IReadOnlyList<KeyValuePair<string, string>> UpscalingKeys =
    [
        new KeyValuePair<string, string>("Inser", "Menu d'OptiScaler"),
        new KeyValuePair<string, string>("Fin ou Ctrl+P", "Menu de Snowy Moon"),
        new KeyValuePair<string, string>("Page préc. / Page suiv.",
            "Compteur d'images d'OptiScaler et son affichage"),
    ];

    /// <summary>
    /// A notice headline with its body lines. Record equality compares Lines by reference, so two
    /// notices with the same text but separate list instances are not equal.
    /// </summary>
    public sealed record RankingNoticeText(string Headline, IReadOnlyList<string> Lines);
}

/// <summary>
/// Numbers behind the rankings rules, kept as a value record outside Messages so equality covers
/// all five values. Both minimums are nullable, so a caller can leave either one unset, and
/// equality treats null and 0 as different values.
/// </summary>
public sealed record RankingsFacts(
    int BookHours, int PermitThreshold, double? WeekMinimumKm,
    bool NeedsGreenBook, double? SeasonMinimumKm);
