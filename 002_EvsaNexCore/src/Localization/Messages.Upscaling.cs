/*
 * Builds the French text that the launcher shows: staff schedule, audit, duty-offence and note
 * lines, refusal reasons, the dispatch permit and hired-driver lines, teaser banners,
 * troubleshooting messages, and the manual guide for upscaled graphics. Each method turns a view
 * record, a code string or an enum value into text. Switch expressions map known codes to phrases,
 * and a default arm covers everything else: the raw code, an empty string, a generic refusal, or
 * the last enum wording. Timestamps on staff lines go through ToLocalTime and then a fixed
 * pattern, so they show the viewer's local clock. UpscalingStepFor assembles each guide step from
 * a title, a benefit line, a lead, bullets and an optional note. It takes the GPU-specific wording
 * from the small static helpers at the end of the file.
 */
using System.Net;

using EvsaNex.Core.Community;
using EvsaNex.Core.Game;
using EvsaNex.Core.Graphics;
using EvsaNex.Core.Saves;

namespace EvsaNex.Core.Localization;

public static partial class Messages
{
    /// <summary>Ligne du planning public : une rupture ou un retour.</summary>
    public static string StaffFinesOffLine(StaffFinesOff entry)
    {
        // Name is used exactly as given, and both branches start with it. If Name is null, C#
        // concatenation treats it as an empty string, so the line starts directly with " : ".
        var name = entry.Name;
        // Only the exact State "back_on" takes the restored wording. Any other state, including
        // null, is described as cut off. Each branch adds its date clause only when its own
        // timestamp is present. CountsAgainAt is shown with date and time, because the moment
        // fines count again matters. Since shows the date only. Example: State "back_on" with
        // CountsAgainAt null gives "name : remises récemment" with no trailing clause.
        return entry.State == "back_on"
            ? name + " : remises récemment" + (entry.CountsAgainAt is { } at
                ? ", comptent de nouveau le " + at.ToLocalTime().ToString("yyyy-MM-dd HH:mm")
                : string.Empty)
            : name + " : coupées" + (entry.Since is { } since
                ? " depuis le " + since.ToLocalTime().ToString("yyyy-MM-dd")
                : string.Empty);
    }

    /// <summary>Ce que fait la mesure, en clair.</summary>
    public static string StaffAuditAction(string action) => action switch
    {
        "convoy_created" => "a créé un dorlavan",
        "convoy_updated" => "a modifié un dorlavan",
        "convoy_restored" => "a remis un dorlavan annulé",
        "convoy_cancelled" => "a annulé un dorlavan",
        "duty_offence_voided" => "a annulé une infraction de service",
        "duty_offence_restored" => "a remis une infraction de service",
        "offence_voided" => "a annulé une infraction",
        "offence_restored" => "a remis une infraction",
        "delivery_voided" => "a annulé une livraison",
        "delivery_restored" => "a remis une livraison",
        "verification_restored" => "a validé comme nouvelle sauvegarde",
        "verification_removed" => "a retiré la validation",
        "discord_unblocked" => "a débloqué le lien Discord d'un joueur",
        "staff_note_added" => "a écrit une note",
        "staff_note_deleted" => "a effacé une note",
        "player_hidden" => "a caché un joueur des classements",
        "player_shown" => "a remis un joueur aux classements",
        "player_banned" => "a suspendu un joueur",
        "player_unbanned" => "a levé une suspension",
        "sessions_revoked" => "a coupé les sessions d'un joueur",
        "company_disbanded" => "a dissous une compagnie",
        "player_erased_own_data" => "a effacé ses données",
        _ when action.StartsWith("role_", StringComparison.Ordinal) => "a changé un rôle (" + action["role_".Length..] + ")",
        _ => action,
    };

    /// <summary>Une ligne du journal public : la date et l'heure, le modérateur, la mesure, puis la cible entre
    /// parenthèses quand il y en a une.</summary>
    public static string StaffAuditLine(StaffAuditEntry entry) =>
        entry.At.ToLocalTime().ToString("yyyy-MM-dd HH:mm")
            + "  ·  " + (entry.ModeratorName ?? "Console du serveur")
            + " " + StaffAuditAction(entry.Action)
            + (entry.TargetName is { } who ? " (" + who + ")" : string.Empty);

    /// <summary>Une ligne d'infraction de service dans la réponse d'un staff : la date, le type, et l'état.</summary>
    public static string StaffDutyLine(StaffDutyOffenceView offence) =>
        offence.At.ToLocalTime().ToString("yyyy-MM-dd HH:mm") + "  ·  " + offence.Type
        + (offence.IsVoided ? "  ·  ANNULÉE" : string.Empty);

    /// <summary>L'effet, dit où le staff clique.</summary>
    public static string StaffDutyEffect(bool voiding, string name) =>
        voiding
            ? "Cette infraction de service de " + name + " ne comptera plus : son Logbook la retire à sa prochaine connexion."
            : "Cette infraction de service de " + name + " comptera de nouveau.";

    /// <summary>
    /// This takes the same voiding flag as StaffDutyEffect and StaffDutyDone. Passing one value to
    /// all three keeps the effect text, the confirmation question and the result message about the
    /// same action. True asks to confirm the voiding; false asks to confirm putting the offence
    /// back.
    /// </summary>
    public static string StaffDutyQuestion(bool voiding) =>
        voiding ? "Confirmer l'annulation de cette infraction?" : "Confirmer : remettre cette infraction?";

    /// <summary>
    /// This is the message shown after the change. True says the duty offence is voided; false says
    /// it counts again. If the caller passes a flag that differs from the one used for the
    /// question, the two texts will describe opposite actions.
    /// </summary>
    public static string StaffDutyDone(bool voiding) =>
        voiding ? "L'infraction de service est annulée." : "L'infraction de service compte de nouveau.";

    /// <summary>Une note : la date, l'auteur et le texte.</summary>
    public static string StaffNoteLine(StaffNoteView note) =>
        note.At.ToLocalTime().ToString("yyyy-MM-dd") + "  ·  " + (note.Author ?? "?") + " : " + note.Text;

    /// <summary>Raison lisible d'un refus <paramref name="code"/> : les codes de la carte de staff d'abord, les autres par <see cref="StaffRefusal"/>.</summary>
    public static string StaffCardRefusal(string code, HttpStatusCode? status) =>
        code switch
        {
            "invalid_city" => "Cette ville n'est pas dans la liste des villes du jeu.",
            "invalid_start" => "Cette date ou cette heure ne marche pas (passée, trop loin, ou une heure qui n'existe pas au changement d'heure).",
            "invalid_slot" or "invalid_slot_day" => "Cette date ne tombe pas le bon jour de la semaine pour cette soirée.",
            "invalid_kind" => "Le type ne correspond pas à cette soirée.",
            "invalid_duration" => "La durée est de 30 à 480 minutes.",
            "invalid_max_players" => "Joueurs max : de 2 à 128.",
            "too_long" => "Un des textes est trop long.",
            "slot_taken" => "Cette soirée a déjà un dorlavan : modifie-le.",
            "convoy_over" => "Ce dorlavan est déjà passé.",
            "convoy_cancelled" => "Ce dorlavan est déjà annulé.",
            "convoy_not_found" => "Ce dorlavan n'existe plus.",
            "convoys_off" => "Le calendrier des convois est fermé sur le serveur.",
            "offence_unchanged" => "Rien à changer : cette infraction est déjà dans cet état.",
            "offence_not_found" => "Cette infraction n'existe plus.",
            "invalid_note" => StaffNoteRules.Problem(string.Empty),
            "invalid_day" => "Cette journée n'est pas disponible (les 90 derniers jours seulement).",
            _ => StaffRefusal(code, status),
        };

    /// <summary>La ligne « permis » de l'onglet Livraison : « 2/5 », ou « suspendu » quand le permis est suspendu.</summary>
    public static string DispatchPermit(MemberPermit permit) =>
        permit.IsSuspended ? "suspendu" : FormattableString.Invariant($"{permit.Points}/{permit.Max}");

    /// <summary>Le libellé du compteur de chauffeurs : « toi seulement, aucun chauffeur engagé »,
    /// « toi et 1 chauffeur engagé », « toi et 3 chauffeurs engagés ».</summary>
    public static string DriversCountDetail(int hired) => hired switch
    {
        0 => "toi seulement, aucun chauffeur engagé",
        1 => "toi et 1 chauffeur engagé",
        _ => FormattableString.Invariant($"toi et {hired} chauffeurs engagés"),
    };

    /// <summary>La sous-ligne propriétaire d'un chauffeur dans l'onglet Chauffeurs : son titre plus le camion qu'il
    /// conduit et la ville où il va, quand on les connaît.</summary>
    public static string DriverMineLine(string truck, string destination)
    {
        // The list starts with the owner title, so the result is never empty. With no truck and no
        // destination, it is just "Propriétaire".
        var parts = new List<string> { "Propriétaire" };

        // A null, empty or whitespace truck name is skipped. Without this check the line would end
        // in a dangling "au volant du ".
        if (!string.IsNullOrWhiteSpace(truck)) parts.Add("au volant du " + truck);
        // The destination follows the same rule as the truck and is added after it, so the order
        // reads title, truck, then city.
        if (!string.IsNullOrWhiteSpace(destination)) parts.Add("en route vers " + destination);

        // The parts are joined with the same two-space dot separator used across these lines.
        // Example: truck "T" with a blank destination gives "Propriétaire  ·  au volant du T".
        return string.Join("  ·  ", parts);
    }

    /// <summary>Où est un engagé : la ville, puis ses journées et ses kilomètres au registre du jeu quand il y en a.</summary>
    public static string HiredDriverWhereLine(SaveDriver driver) =>
        driver.Days == 0
            ? "à " + CityName(driver.CurrentCity) + "  ·  pas encore de journée au registre du jeu"
            : $"à {CityName(driver.CurrentCity)}  ·  {driver.Days} j  ·  {FormatKm(driver.DistanceKm)}";

    /// <summary>La ligne d'un engagé : son titre, puis où il est.</summary>
    public static string HiredDriverLine(SaveDriver driver) =>
        "Chauffeur engagé  ·  " + HiredDriverWhereLine(driver);

    /// <summary>Le registre d'un engagé : ses journées et ses kilomètres.</summary>
    public static string HiredDriverRegister(SaveDriver driver) => driver.Days == 0
        ? "aucune journée au registre"
        : $"{driver.Days} jour{(driver.Days > 1 ? "s" : string.Empty)}  ·  {FormatKm(driver.DistanceKm)}";

    /// <summary>Ce que coûte son camion : l'entretien et le carburant.</summary>
    public static string HiredDriverTruckNote(SaveDriver driver) =>
        "entretien " + FormatMoney(driver.Maintenance) + " + carburant " + FormatMoney(driver.Fuel);

    /// <summary>Sa part, en une phrase : « 70 % de ce que les engagés laissent ». Rien quand la part n'est pas connue.</summary>
    public static string HiredDriverShare(int? percent) =>
        percent is int p ? $"{p} % de ce que les engagés laissent" : string.Empty;

    /// <summary>« à Montréal », ou « — » quand la ville n'est pas connue.</summary>
    public static string HiredDriverAt(SaveDriver driver) =>
        driver.CurrentCity.Length > 0 ? "à " + CityName(driver.CurrentCity) : "—";

    /// <summary>La ligne du bandeau : « 1 demande pour ta compagnie » / « N demandes pour ta compagnie ».</summary>
    public static string TeaserRequests(int count) =>
        count == 1
            ? "1 demande pour ta compagnie"
            : FormattableString.Invariant($"{count} demandes pour ta compagnie");

    /// <summary>« Nouveau : tu es 1er au classement ».</summary>
    public static string TeaserNewRank(int rank) =>
        "Nouveau : tu es " + DriverRank(rank) + " au classement";

    /// <summary>
    /// This combines the ordinal from DriverRank with the board label from DriverRankBoard. Unlike
    /// TeaserNewRank, it names which weekly board the rank belongs to, so board must be a value
    /// DriverRankBoard understands.
    /// </summary>
    public static string TeaserRank(int rank, string board) =>
        DriverRank(rank) + " cette semaine : " + DriverRankBoard(board);

    /// <summary>« C'est fait : … Glisse ce zip dans Discord. »</summary>
    public static string TroubleshootSaved(string path) =>
        "C'est fait : " + path + ". Glisse ce zip dans Discord.";

    /// <summary>
    /// The reason is appended as received, with no closing period. Unlike TroubleshootSaved, the
    /// sentence ends with whatever text the reason carries.
    /// </summary>
    public static string TroubleshootSaveFailed(string reason) =>
        "Le zip a pas pu être enregistré : " + reason;

    /// <summary>« nom.zip — 18 Ko » : la ligne d'un fichier, sa taille arrondie au Ko supérieur.</summary>
    public static string TroubleshootFileLine(string name, int bytes) =>
        name + " — " + ((bytes + 1023) / 1024) + " Ko";

    /// <summary>« Ta dernière partie a planté le 10 octobre à 13 h 19. »</summary>
    public static string TroubleshootEndCrash(DateTime crashAt) =>
        "Ta dernière partie a planté le " + TroubleshootMoment(crashAt) + ".";

    /// <summary>« Le dernier plantage enregistré date du 10 octobre à 13 h 19, d'une partie plus ancienne. »</summary>
    public static string TroubleshootOlderCrash(DateTime crashAt) =>
        "Le dernier plantage enregistré date du " + TroubleshootMoment(crashAt) + ", d'une partie plus ancienne.";

    /// <summary>« 10 octobre à 13 h 19 » : le jour et l'heure d'un plantage, en français.</summary>
    public static string TroubleshootMoment(DateTime moment) =>
        moment.ToString("d MMMM 'à' H 'h' mm", French);

    /// <summary>« Ton jeu a planté le 10 octobre à 13 h 19. Clique pour voir pourquoi. » : l'avis de la cloche.</summary>
    public static string TroubleshootNoticeCrash(DateTime crashAt) =>
        "Ton jeu a planté le " + TroubleshootMoment(crashAt) + ". Clique pour voir pourquoi.";

    /// <summary>Le bouton d'une ligne du guide, d'après l'identifiant que l'analyse y inscrit.</summary>
    public static string TroubleshootActionLabel(string action) => action switch
    {
        "openSteamGame" => TroubleshootFixOpenSteam,
        "recheck" => TroubleshootFixRecheck,
        "modOrderHelp" => "Comment corriger",
        _ => string.Empty,
    };

    // ---- Graphismes améliorés (guide d'installation à la main) ------------------

    /// <summary>« ÉTAPE 2 SUR 7 ».</summary>
    public static string UpscalingStepCounter(int step, int count) =>
        "ÉTAPE " + step + " SUR " + count;

    /// <summary>Ce que fait chaque pièce, d'après son identifiant.</summary>
    public static string UpscalingToolRole(string toolId) => toolId switch
    {
        "snowymoon" =>
            "Remplace le TAA du jeu par le sien, va chercher dans ATS les données qu'il faut et appelle DLSS. " +
            "C'est la seule pièce qui sait parler à ATS. DirectX 11 seulement.",
        "optiscaler" =>
            "Intercepte l'appel DLSS de Snowy Moon et le remplace par FSR 3.1, FSR 4 (Radeon RX 9000) " +
            "ou XeSS (Intel Arc) : c'est ce qui donne la mise à l'échelle aux cartes sans DLSS.",
        "fakenvapi" =>
            "Livré avec OptiScaler : fait croire aux outils NVIDIA que les fonctions NVIDIA existent sur une carte AMD ou Intel.",
        "dlss" =>
            "Le fichier DLSS de NVIDIA. Sur une GeForce RTX, c'est lui qui fait le vrai DLSS ; Snowy Moon le demande dans le dossier du jeu.",
        _ => string.Empty,
    };

    /// <summary>« DISPONIBLE », « PARTIEL », « NON DISPONIBLE ».</summary>
    public static string UpscalingAvailabilityName(UpscalingAvailability availability) => availability switch
    {
        UpscalingAvailability.Available => "DISPONIBLE",
        UpscalingAvailability.Partial => "PARTIEL",
        _ => "NON DISPONIBLE",
    };

    /// <summary>« Préréglage enregistré : (chemin). Copie-le dans bin\win_x64 sous le nom OptiScaler.ini. »</summary>
    public static string UpscalingPresetSaved(string path) =>
        "Préréglage enregistré : " + path + ". Copie-le dans bin\\win_x64 sous le nom OptiScaler.ini.";

    /// <summary>Ce que le préréglage choisit pour la carte : la réponse attendue à l'étape « OptiScaler ».</summary>
    public static string UpscalingPresetFamily(GpuFamily family) => family switch
    {
        GpuFamily.Rx9000 => "Radeon RX 9000 : FSR 4 (Dx11Upscaler = fsr31_12)",
        GpuFamily.Rx5000 or GpuFamily.Rx6000To7000 => "Radeon RX 5000 à 7000 : FSR 3.1 (Dx11Upscaler = fsr31)",
        GpuFamily.Gtx10To16 => "GeForce GTX 10 et 16 : FSR 3.1 (Dx11Upscaler = fsr31)",
        GpuFamily.Arc => "Intel Arc : XeSS (Dx11Upscaler = xess)",
        _ => string.Empty,
    };

    /// <summary>
    /// This picks the wording from the two flags: both tools present, Snowy Moon only, or otherwise
    /// OptiScaler alone. The last arm is reached whenever HasSnowyMoon is false, whatever
    /// HasOptiScaler holds. Each message adds that the launcher leaves these third-party files
    /// unchanged, in singular or plural to match the tools named.
    /// </summary>
    public static string UpscalingCheckFound(UpscalingInstall install) =>
        install.HasSnowyMoon && install.HasOptiScaler ? "Snowy Moon et OptiScaler sont dans le dossier du jeu. Outils tiers : le lanceur les laisse tels quels."
        : install.HasSnowyMoon ? "Snowy Moon est dans le dossier du jeu. Outil tiers : le lanceur le laisse tel quel."
        : "OptiScaler est dans le dossier du jeu. Outil tiers : le lanceur le laisse tel quel.";

    /// <summary>
    /// Maps the chosen GPU path to its display name. Only NvidiaRtx, NvidiaGtx and Intel are
    /// matched explicitly. Every other value, AMD included, falls through to "AMD Radeon".
    /// </summary>
    public static string UpscalingPathName(UpscalingPath path) => path switch
    {
        UpscalingPath.NvidiaRtx => "NVIDIA GeForce RTX",
        UpscalingPath.NvidiaGtx => "NVIDIA GeForce GTX 10 / 16",
        UpscalingPath.Intel => "Intel Arc",
        _ => "AMD Radeon",
    };

    /// <summary>
    /// Returns the French name of each upscale mode. Quality, Balanced, Performance and
    /// UltraPerformance have their own arms. Any other mode value is labelled "DLAA" by the default
    /// arm.
    /// </summary>
    public static string UpscaleModeName(UpscaleMode mode) => mode switch
    {
        UpscaleMode.Quality => "Qualité",
        UpscaleMode.Balanced => "Équilibré",
        UpscaleMode.Performance => "Performance",
        UpscaleMode.UltraPerformance => "Ultra performance",
        _ => "DLAA",
    };

    /// <summary>
    /// The ratio comes from UpscaleModes.Ratio and is rounded to one decimal with the French format
    /// provider, which supplies the decimal separator. Example: a ratio of 1.5 keeps a single digit
    /// after the separator, shown after the "×" sign.
    /// </summary>
    public static string UpscaleRatioText(UpscaleMode mode) =>
        "×" + UpscaleModes.Ratio(mode).ToString("0.0", French);

    /// <summary>« 67 % » : une échelle en pour cent, pour une phrase d'aide.</summary>
    public static string Percent(double scale) => (scale * 100).ToString("0", French) + " %";

    /// <summary>L'échelle du menu pour ce mode, avec « (ou 75 %) » en Équilibré.</summary>
    public static string UpscaleMenuText(UpscaleMode mode) =>
        mode == UpscaleMode.Balanced
            ? Percent(UpscaleModes.MenuScale(mode)) + " (ou 75 %)"
            : Percent(UpscaleModes.MenuScale(mode));

    /// <summary>Le texte d'une étape pour le chemin d'ordi choisi : on n'énumère que les vrais cas.</summary>
    public static UpscalingStep UpscalingStepFor(UpscalingStepKind kind, UpscalingPath path) => kind switch
    {
        UpscalingStepKind.Pieces => new(kind, "Ce que fait chaque pièce",
            "Tu sais quoi installer et pourquoi : rien de plus que ce dont ta carte a besoin.",
            UpscalingWhyLead, [], PiecesNote(path)),
        UpscalingStepKind.Table => new(kind, "Ta carte",
            "Tu vois d'un coup d'œil ce que ta carte peut avoir dans ATS, et ce qu'elle ne peut pas.",
            UpscalingTableLead, []),
        UpscalingStepKind.Sources => new(kind, "Où prendre chaque pièce",
            "Tu prends les fichiers chez leurs auteurs : pas de copie modifiée, toujours la vraie version.",
            UpscalingSourcesLead, [], SourcesNote(path)),
        UpscalingStepKind.Install => new(kind, "Installer à la main",
            "Le jeu charge ces fichiers à son démarrage. Ta copie de sécurité te permet de tout défaire en une minute.",
            UpscalingInstallLead, InstallSteps(path)),
        UpscalingStepKind.Preset => new(kind, "Le préréglage OptiScaler",
            "OptiScaler part avec les bons réglages pour ta carte : le bon upscaler, pas de génération d'images inutile, pas de conflit de touches.",
            UpscalingPresetLead, []),
        UpscalingStepKind.SnowyMoon => new(kind, "Régler Snowy Moon dans le jeu",
            "Le mode que tu choisis décide combien de pixels le jeu dessine avant que " + UpscalerName(path) +
            " les agrandisse : plus le mode est « rapide », plus tu gagnes d'images, un peu moins net.",
            UpscalingDx11Rule, SnowyMoonSteps(path), path == UpscalingPath.NvidiaRtx ? null : UpscalingEndConflict),
        UpscalingStepKind.Scale => new(kind, "L'échelle du jeu et le mode : le piège",
            "Bien réglé, " + UpscalerName(path) + " fabrique exactement la taille de ton écran : image nette et plus d'images par seconde." +
            " Mal réglé, ta carte travaille pour rien" + (path == default ? " et FSR 4 peut refuser de démarrer." : "."),
            "L'« Échelle » des réglages graphiques d'ATS et le mode de Snowy Moon se multiplient. Le jeu dessine d'abord ton écran × l'Échelle, puis " +
            UpscalerName(path) + " agrandit ce dessin selon le mode. Exemple vécu : écran 4K, Échelle 125 à 150 % : l'image fabriquée montait à 7200x4056, " +
            "et même 8163x4598. FSR 4 refusait de démarrer et OptiScaler retombait sans rien dire sur FSR 2.2.1, à 52-56 images par seconde.",
            [
                "Dans ATS : Options, Graphiques, Échelle. Mets la valeur du tableau pour le mode choisi dans Snowy Moon.",
                "Le menu d'ATS n'offre que 25, 50, 75, 100, 125, 150, 200 et 300 %. Pour la valeur exacte (67 % en Qualité, 59 % en Équilibré), " +
                "utilise « Régler l'échelle exacte » dans l'onglet Diagnostic, jeu fermé : le lanceur l'écrit dans config.cfg (r_scale_x et r_scale_y), avec une copie de sécurité et un bouton pour revenir.",
                "Avec 75 % en Qualité, l'image fabriquée dépasse un peu ton écran (112 %) : ça marche, c'est juste un peu plus coûteux. " +
                "Avec 50 % en Équilibré, elle est un peu plus petite (85 %) : un peu moins nette.",
            ],
            "Ne mets jamais l'Échelle au-dessus de 100 % avec un upscaler : tu paies deux fois pour la même netteté, et " +
            "l'upscaler peut refuser de démarrer.", true),
        UpscalingStepKind.OptiScaler => new(kind, "Régler OptiScaler",
            "Tu choisis le bon upscaler pour ta carte et tu l'enregistres : OptiScaler le reprend à chaque partie.",
            "Notre préréglage fait déjà ces choix : ces étapes servent à vérifier, ou si tu gardes l'OptiScaler.ini d'origine.",
            OptiScalerSteps(path),
            null),
        UpscalingStepKind.DlssModel => new(kind, "Un DLSS plus récent ?", "Un modèle DLSS plus récent peut donner une image plus nette en mouvement, à réglages égaux. Le reste ne change pas.",
            "Snowy Moon fournit DLSS 3.7 (le fichier nvngx_dlss.dll).",
            [
                "L'app NVIDIA a des « remplacements DLSS » (Graphiques, puis Paramètres globaux) qui mettent le modèle le plus récent dans les jeux qu'elle reconnaît comme compatibles DLSS.",
                "Franchement : ATS n'intègre pas DLSS (c'est Snowy Moon qui l'apporte), donc l'app ne le reconnaît normalement pas, et ce remplacement ne s'y applique probablement pas. Nous n'avons pas pu le vérifier sur une RTX : si l'app te le propose pour ATS, essaie-le.",
                "L'autre voie officielle : les versions de DLSS publiées par NVIDIA. Garde une copie de ton nvngx_dlss.dll actuel, puis remplace-le par celui de la version la plus récente (dossier lib\\Windows_x86_64\\rel de l'archive).",
                "Relance le jeu et compare dans l'onglet Mesurer. Si le jeu plante ou que l'image se dégrade, remets ta copie.",
            ], "Le lanceur n'héberge et ne copie jamais ce fichier : la licence de NVIDIA ne le permet pas. Tu le prends chez NVIDIA.", false),
        UpscalingStepKind.Verify => new(kind, "Vérifier que ça marche",
            "Tu es sûr que " + UpscalerName(path) + " travaille vraiment, et tu vois ce que tu as gagné.", null, VerifySteps(path), null),
        UpscalingStepKind.FrameGeneration => FrameGeneration(path),
        UpscalingStepKind.CpuOrGpu => new(kind, "Processeur ou carte graphique ?",
            "Tu sais quoi changer : si c'est ton processeur qui bloque, réduire l'image ne donnera rien ; il faut alléger le monde du jeu.",
            "ATS est souvent limité par un seul cœur du processeur, surtout en ville et dans les cours des compagnies. " +
            "L'upscaler lui-même coûte quelques millisecondes par image (environ 3 ms pour FSR 4) : sur un PC limité par le processeur, il peut même faire perdre quelques images.",
            [
                "Le test : sur l'autoroute, mesure tes images par seconde (onglet Mesurer). Mets l'Échelle à 50 %, puis refais la même mesure au même endroit.",
                "Si tes images montent beaucoup, c'est ta carte graphique qui limitait : l'upscaler t'aide, garde-le.",
                "Si elles bougent à peine, c'est ton processeur : l'upscaler n'y peut rien. Ce qui aide alors : " + CpuHelp(path) + ", " +
                "baisser la densité du trafic, et la distance d'affichage des objets et du décor dans les réglages d'ATS.",
                "Remets ton Échelle d'avant après le test, puis mesure de nouveau pour comparer.",
            ]),
        _ => new(kind, "En cas de problème", "Tu peux toujours revenir au jeu d'origine, en quelques minutes.", UpscalingTroubleLead, [],
            path == UpscalingPath.NvidiaRtx ? null : UpscalingRenamedNote),
    };

    /// <summary>
    /// Gives the name that the step texts use for the upscaler. RTX cards run DLSS itself, and
    /// Intel cards get XeSS through OptiScaler. Every other path, the GTX and AMD cards included,
    /// is called FSR, which matches the FSR route described in PiecesNote.
    /// </summary>
    static string UpscalerName(UpscalingPath path) => path switch
    {
        UpscalingPath.NvidiaRtx => "DLSS",
        UpscalingPath.Intel => "XeSS",
        _ => "FSR",
    };

    /// <summary>
    /// This is the note under the "what each piece does" step. The RTX, GTX and fallback texts end
    /// with the same sentence: frame generation comes from the graphics driver, not from this
    /// chain. The Intel text leaves that sentence out. The fallback arm speaks to Radeon owners and
    /// covers any path value not listed.
    /// </summary>
    static string PiecesNote(UpscalingPath path) => path switch
    {
        UpscalingPath.NvidiaRtx =>
            "Sur une GeForce RTX, Snowy Moon et le fichier DLSS de NVIDIA suffisent : pas d'OptiScaler. Ta carte fait le vrai DLSS. " +
            "La génération d'images, elle, ne vient pas de cette chaîne : AMD AFMF et NVIDIA Smooth Motion sont dans ton pilote (onglet « Ma carte »), sans rien ajouter au jeu.",
        UpscalingPath.NvidiaGtx =>
            "Ta GTX n'a pas DLSS : OptiScaler remplace l'appel DLSS de Snowy Moon par FSR 3.1 (ou XeSS). " +
            "La génération d'images, elle, ne vient pas de cette chaîne : AMD AFMF et NVIDIA Smooth Motion sont dans ton pilote (onglet « Ma carte »), sans rien ajouter au jeu.",
        UpscalingPath.Intel =>
            "Ta carte Intel n'a pas DLSS : OptiScaler remplace l'appel DLSS de Snowy Moon par XeSS, fait pour les cartes Arc.",
        _ => "Ta Radeon n'a pas DLSS : OptiScaler remplace l'appel DLSS de Snowy Moon par FSR 3.1, ou FSR 4 sur une RX 9000. " +
            "La génération d'images, elle, ne vient pas de cette chaîne : AMD AFMF et NVIDIA Smooth Motion sont dans ton pilote (onglet « Ma carte »), sans rien ajouter au jeu.",
    };

    /// <summary>
    /// Only NvidiaRtx gets the list without OptiScaler. Every other path is told to fetch both
    /// Snowy Moon and OptiScaler, and that fakenvapi already comes inside OptiScaler's archive, so
    /// it needs no separate download.
    /// </summary>
    static string SourcesNote(UpscalingPath path) => path == UpscalingPath.NvidiaRtx
        ? "Pour ta GeForce RTX : Snowy Moon et le fichier DLSS de NVIDIA. Pas besoin d'OptiScaler."
        : "Pour ta carte : Snowy Moon et OptiScaler (fakenvapi est déjà dans l'archive d'OptiScaler).";

    /// <summary>
    /// Both lists begin with the same two steps: back up bin\win_x64, then copy Snowy Moon's
    /// dxgi.dll and dinput8.dll. The RTX list adds nvngx_dlss.dll and stops at four entries. The
    /// other list unpacks OptiScaler and renames OptiScaler.dll to winmm.dll, because dxgi.dll is
    /// already Snowy Moon's. Its fifth entry points to the preset as the "next step", which relies
    /// on Preset following Install in the guide.
    /// </summary>
    static IReadOnlyList<string> InstallSteps(UpscalingPath path) => path == UpscalingPath.NvidiaRtx ?
    [
        "Fais une copie de sécurité du dossier bin\\win_x64 (copie-colle-le ailleurs).",
        "Snowy Moon : ouvre son archive et copie dxgi.dll et dinput8.dll (dans le dossier ETS2ATS) dans bin\\win_x64.",
        "Copie aussi nvngx_dlss.dll (le fichier DLSS que fournit Snowy Moon) dans bin\\win_x64.",
        "C'est tout : pas d'OptiScaler sur une GeForce RTX.",
    ] : [
        "Fais une copie de sécurité du dossier bin\\win_x64 (copie-colle-le ailleurs).",
        "Snowy Moon : ouvre son archive et copie dxgi.dll et dinput8.dll (dans le dossier ETS2ATS) dans bin\\win_x64.",
        "Décompresse toute l'archive d'OptiScaler dans bin\\win_x64, sauf setup_windows.bat et setup_linux.sh que tu peux ignorer.",
        "Renomme OptiScaler.dll en winmm.dll : le nom dxgi.dll est déjà pris par Snowy Moon. Ne remplace jamais le dxgi.dll de Snowy Moon.",
        "Remplace OptiScaler.ini par notre préréglage pour ta carte (étape suivante). Garde l'original sous un autre nom.",
    ];
}
