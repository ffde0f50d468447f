using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using EvsaNex.Core.Community;
using EvsaNex.Core.Game;
using EvsaNex.Core.Graphics;
using EvsaNex.Core.Journal;
using EvsaNex.Core.Manifest;

namespace EvsaNex.Core.Localization;

/// <summary>
/// The wording for the launcher's text in French, gathered in one place
/// because the same fact is said in several screens, and they must not drift
/// one from another.
/// </summary>
public static partial class Messages
{
    /// <summary>The one sentence a catalog's default-on mod carries.</summary>
    public static string DefaultOnModConditionHint(ModEntry mod) =>
        "Il sert seulement si tu as l'Ultimate Graphics Mod (Workshop) : le lanceur l'installe tout seul quand il le trouve, et le met de côté sinon. Dans le jeu, active-le tout en haut de tes mods, au-dessus de l'Hiver. Décoche la case pour garder les ciels de l'Hiver.";

    /// <summary>
    /// A catalog mod's install line, once its rule is decided: the installed
    /// mod says what it did, the other one says what it is still waiting on.
    /// </summary>
    public static string ModConditionOk(ModEntry mod, InstallConditionResult condition) =>
        mod.FileName + " — vérifié (" + FormatSize(mod.SizeBytes) + "). Il va avec " + condition.Partner +
        " : active-le dans le gestionnaire de mods, tout en haut, au-dessus de l'Hiver.";

    /// <summary>
    /// The condition's Partner can be empty; the mod's usual partner is then named instead, so no
    /// sentence ever reads with a blank where the name belongs.
    /// </summary>
    public static string ModConditionNotMet(ModEntry mod, InstallConditionResult condition, bool stillThere)
    {
        // Say which of the cases it is: "downloading" and "not installed" point
        // at different problems for the player.
        var partner = condition.Partner.Length > 0 ? condition.Partner : "l'Ultimate Graphics Mod";
        // Any state not named here, including a partner simply absent from the PC, falls to the
        // last arm; a new state added to the enum lands there too until it gets its own wording.
        var why = condition.State switch
        {
            InstallConditionState.PartnerDownloading =>
                "Steam n'a pas fini de télécharger " + partner +
                ". Le lanceur réessaie à la prochaine vérification.",
            InstallConditionState.PathMissing =>
                "ta version de " + partner +
                " n'a plus une image de ciel dont il a besoin (" + condition.Detail + ") : sans elle, le ciel serait rose. Une prochaine version d'Overdrive le remettra.",
            InstallConditionState.PartnerInactive =>
                partner + " n'était pas actif dans ta dernière partie : sans lui, le ciel serait rose. Active " + partner + ", joue une partie, et le lanceur le remet.",
            _ =>
                "il sert seulement avec " + partner + " (Workshop), qui n'est pas sur ton PC. Ton hiver garde ses ciels.",
        };
        // The "mis de côté" tail only applies while the file is still in the mods folder; with
        // stillThere false the sentence ends at the reason.
        return mod.FileName + " — pas installé : " + why +
            (stillThere ? " Le lanceur le met de côté dès que le jeu est fermé." : string.Empty);
    }

    // One phrase for a catalog mod: its Name's part after the last em dash.
    // A mod with no em dash keeps its whole Name.
    private static string ShortName(ModEntry mod)
    {
        // LastIndexOf, not IndexOf: in "A — B — C" only "C" is kept. A Name ending on the dash
        // itself would leave nothing after it, so the check on dash + 1 falls back to the whole
        // Name.
        var dash = mod.Name.LastIndexOf('—');
        return dash >= 0 && dash + 1 < mod.Name.Length ? mod.Name[(dash + 1)..].Trim() : mod.Name;
    }

    /// <summary>
    /// The verdict the scale's restore button prints once the copy is spent:
    /// restored, already as before, or the current scale kept.
    /// </summary>
    public static string DiagnosisScaleRestoreOutcome(RestoreResult result, string backupsFolder)
    {
        // With no copy there is nothing to compare against, so neither list is read.
        if (!result.HadCopy)
        {
            return DiagnosisNothingToRestore;
        }

        // No copy kept means every setting either came back or was already as before; Restored
        // tells the two apart.
        if (result.CopiesKept.Count == 0)
        {
            return result.Restored.Count > 0 ? DiagnosisScaleRestored : DiagnosisScaleAlreadyAsBefore;
        }

        // The scale was kept: either the player changed it after the launcher
        // did, or the copy is too old to prove the launcher wrote it.
        var changedByYou = result.ChangedByPlayer.Count > 0;
        // Only two reasons exist for keeping the scale: a change by the player, or else a copy too
        // old to prove authorship. Any kept copy without a player change is read as the second.
        var reason = changedByYou
            ? "tu l'as changée toi-même depuis que le lanceur l'a réglée"
            : "la copie vient d'une version du lanceur d'avant 0.6.2, qui ne notait pas ce qu'elle écrivait, donc rien ne prouve que c'est le lanceur qui l'a mise";
        return "Ton échelle actuelle est gardée : " + reason +
               ". Change-la dans le menu du jeu si tu veux. Ta copie d'avant reste dans " + backupsFolder + ".";
    }

    /// <summary>
    /// What the screen is, and the game's scale.
    /// </summary>
    public static string DiagnosisGame(PixelSize screen, double scale) =>
        "Ton écran : " + screen + ", Échelle d'ATS : " + Percent(scale) + ".";

    /// <summary>
    /// The warning for a scale above the screen's own size without an upscaler.
    /// </summary>
    public static string DiagnosisSupersampling(double scale) =>
        "Ton Échelle est à " + Percent(scale) + " : ta carte dessine plus de pixels que ton écran n'en a. C'est très coûteux ; reviens à 100 % si tu manques d'images.";

    /// <summary>
    /// The sentence that opens the calculation: which mode was checked, and
    /// how far it resizes.
    /// </summary>
    public static string DiagnosisModeChosen(UpscaleMode mode) =>
        "Calcul fait pour le mode " + UpscaleModeName(mode) + " (" + UpscaleRatioText(mode) + ") que tu as choisi.";

    /// <summary>
    /// A scale above 100 percent together with an upscaler.
    /// </summary>
    public static string DiagnosisAboveHundred(double scale) =>
        "Ton Échelle est à " + Percent(scale) + " avec un upscaler : ne dépasse jamais 100 %. Tu paies deux fois pour la même netteté, et l'upscaler peut refuser de démarrer.";

    /// <summary>
    /// The upscaled game ends up larger than the screen.
    /// </summary>
    public static string DiagnosisTooBig(
        PixelSize render,
        PixelSize output,
        PixelSize screen,
        double menuScale,
        string? notStarted) =>
        "Ton jeu dessine en " + render + " et l'agrandit en " + output + " : c'est trop grand pour ton écran (" + screen + ")" +
        (notStarted is null ? ", ta carte travaille pour rien" : ", " + notStarted + " ne démarre pas") +
        ". Mets l'échelle à " + Percent(menuScale) + " (ou la valeur exacte avec le bouton ci-dessous).";

    /// <summary>
    /// The game left below the screen's own size.
    /// </summary>
    public static string DiagnosisTooSmall(PixelSize render, PixelSize output, PixelSize screen, double menuScale) =>
        "Ton jeu dessine en " + render + " et l'agrandit en " + output + " : c'est plus petit que ton écran (" + screen + "), l'image perd en netteté. Mets l'échelle à " + Percent(menuScale) + ", ou à la valeur exacte avec le bouton ci-dessous.";

    /// <summary>The reached case: the upscaled game and the screen are the same size.</summary>
    public static string DiagnosisFits(PixelSize render, PixelSize output) =>
        "Ton jeu dessine en " + render + " et l'upscaler l'agrandit en " + output + " : c'est la taille de ton écran. Bien réglé.";

    /// <summary>
    /// OptiScaler.ini names an upscaler that does not suit the player's card.
    /// </summary>
    public static string DiagnosisWrongUpscaler(string setting, string wanted) =>
        "OptiScaler.ini dit Dx11Upscaler = " + setting + ". Pour ta carte, mets " + wanted + " (notre préréglage le fait), dans le menu d'OptiScaler ou en remplaçant le fichier.";

    /// <summary>
    /// The backend OptiScaler reports in its log.
    /// </summary>
    public static string DiagnosisBackend(string backend) =>
        "OptiScaler travaille avec « " + backend + " » d'après son journal.";

    /// <summary>
    /// The action that sets an exact scale the game's list does not offer.
    /// </summary>
    public static string DiagnosisSetExact(double scale) =>
        "Régler l'échelle exacte : " + (scale * 100).ToString("0.#", French) + " %";

    /// <summary>
    /// Since when the driver is a member, shown on the player's clock.
    /// </summary>
    public static string DriverMemberSince(DateTimeOffset since) =>
        "Membre depuis " + MonthAndYear(since);

    /// <summary>
    /// When the member joined their company, on the same clock as the rest. Null
    /// when the date is not known.
    /// </summary>
    public static string? DriverCompanySince(DriverCompany company) =>
        company.MemberSince is { } since ? "Dans la compagnie depuis " + MonthAndYear(since) : null;

    // "juillet 2026" from an instant, on the player's own day.
    private static string MonthAndYear(DateTimeOffset at)
    {
        // ToLocalTime puts the month on the player's own day: an instant late on the last night of
        // a month in UTC can already be the next month locally, or still the previous one, and the
        // shown month follows the player's clock.
        var month = at.ToLocalTime();
        // Invariant culture is enough here because the month word comes from Months and the year
        // is a plain integer; only the month index, 1 to 12, is shifted by one to read the table.
        return string.Create(
            CultureInfo.InvariantCulture,
            $"{Months[month.Month - 1]} {month.Year}");
    }

    /// <summary>
    /// The driver's trucks, as read-outs in this order: the most driven this
    /// week, then the last, footnoted when the most driven is that same one.
    /// Empty when there is nothing to tell.
    /// </summary>
    public static IReadOnlyList<(string Value, string Label)> DriverTruckLines(DriverTruck truck)
    {
        var lines = new List<(string, string)>();
        // Computed before either line is added, because it decides both the footnote on the first
        // line and whether the second line is dropped. A truck with no most-driven entry is never
        // "longest is last", so the last truck then gets its own line.
        var longestIsLast =
            truck.MostDrivenThisWeek is { } longest && longest.Name == truck.Last;
        if (truck.MostDrivenThisWeek is { } mostDriven)
        {
            var extra = longestIsLast ? ", et son dernier" : string.Empty;
            lines.Add((mostDriven.Name, "le plus conduit cette semaine (" + DriverDeliveries(mostDriven.Count) + ")" + extra));
        }

        // The last truck is skipped when it is the most driven one, so the same name is never
        // listed twice; a null or empty Last adds nothing, which is how the list can come back
        // empty.
        if (!longestIsLast && truck.Last is { Length: > 0 } last)
        {
            lines.Add((last, "son dernier camion"));
        }

        return lines;
    }

    /// <summary>
    /// The permit's points, out of its ceiling, with the count clamped so a
    /// negative count or one above the ceiling is not printed.
    /// </summary>
    public static string DriverPermitPoints(DriverPermit permit) =>
        string.Create(CultureInfo.InvariantCulture, $"{Math.Clamp(permit.Points, 0, Math.Max(0, permit.MaxPoints))} / {permit.MaxPoints} points");

    /// <summary>
    /// The permit's state, named.
    /// </summary>
    public static string DriverPermitState(DriverPermit permit) =>
        permit.Suspended ? "PERMIS SUSPENDU" : DriverPermitValid;

    /// <summary>
    /// Whether the permit is shown: not when it is explicitly hidden, nor when
    /// the member is inactive.
    /// </summary>
    public static bool DriverPermitShown(DriverPermit permit) => permit.Shown != false && permit.Inactive != true;

    /// <summary>
    /// The company line under a member's name: its name, its tag, and the
    /// driver's role in it.
    /// </summary>
    public static string DriverCompanyLine(DriverCompany company) =>
        company.Name + " [" + company.Tag + "]" + (company.IsManager ? "  ·  patron" : "  ·  camionneur");

    /// <summary>
    /// The company's kicker above its name: whose company it is.
    /// </summary>
    public static string CompanyFocusKicker(CompanyFocus focus) =>
        "LA COMPAGNIE DE " + focus.DriverName.ToUpperInvariant();

    /// <summary>
    /// The company's name in capitals with its tag between brackets, as the
    /// banner's title.
    /// </summary>
    public static string CompanyFocusTitle(CompanyFocus focus) =>
        focus.Name.ToUpperInvariant() + "  [" + focus.Tag + "]";

    /// <summary>
    /// This week's places of the company on the company boards, or a sentence
    /// saying it is not placed yet.
    /// </summary>
    public static string CompanyFocusWeek(CompanyFocus focus)
    {
        // Only rank 1 takes the feminine ordinal "1re"; every other rank, 0 and negatives
        // included, gets "e". Invariant culture keeps the number free of grouping separators.
        static string Place(int rank) => rank == 1 ? "1re place" : string.Create(CultureInfo.InvariantCulture, $"{rank}e place");

        var parts = new List<string>();
        if (focus.HabitsRank is { } habits)
        {
            parts.Add(Place(habits) + " aux meilleures habitudes");
        }

        if (focus.EarnersRank is { } earners)
        {
            parts.Add(Place(earners) + " aux plus gros revenus");
        }

        // Both boards are optional; with neither rank known the fallback sentence stands alone,
        // and with one the list holds just that place with no separator.
        return parts.Count == 0 ? "Pas encore au classement des compagnies cette semaine." : "Cette semaine : " + string.Join("  ·  ", parts);
    }

    /// <summary>
    /// A member's delivery count: "1 livraison", "12 livraisons", with French
    /// grouping.
    /// </summary>
    public static string DriverDeliveries(int count) =>
        count == 1 ? "1 livraison" : (count.ToString("N0", French) + " livraisons");

    /// <summary>
    /// The permit's week: offences and points lost, then the clean weeks when
    /// there are any. Null when the week is not known.
    /// </summary>
    public static string? DriverPermitWeek(DriverPermit permit)
    {
        // A missing offence count means the week is unknown and the whole line is withheld, even
        // if points lost or clean weeks are known.
        if (permit.WeekOffences is not { } offences)
        {
            return null;
        }

        // Points lost default to 0 when absent, so a week with offences but no recorded loss
        // prints "0 point perdu" rather than failing.
        var lost = permit.WeekPointsLost ?? 0;
        var line = offences != 0
            ? "Cette semaine : " + offences + " infraction" + Plural(offences) + ", " + lost + " point" + Plural(lost) + " perdu" + Plural(lost)
            : "Cette semaine : aucune infraction";
        // Zero or absent clean weeks add nothing; only a positive count is shown.
        return permit.CleanWeeks is { } weeks && weeks > 0
            ? line + "  ·  " + weeks + " semaine" + Plural(weeks) + " sans infraction"
            : line;
    }

    /// <summary>
    /// A week's label: "cette semaine" for the current one, the start date in
    /// French ("5 juil.") for another. A date that cannot be read is shown as
    /// it came.
    /// </summary>
    public static string DriverWeekLabel(string week, bool isCurrent)
    {
        if (!isCurrent)
        {
            // Only the exact "yyyy-MM-dd" form is read; anything else, an empty string included,
            // is printed as it came rather than guessed at. For example "2026-07-05" gives "5
            // juil." under the French culture.
            return DateOnly.TryParseExact(week, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var start)
                ? string.Create(French, $"{start:d MMM}")
                : week;
        }

        // The current week never shows a date, whatever the string holds.
        return "cette semaine";
    }

    /// <summary>
    /// The longest haul named out: from, to, and the cargo when there is one.
    /// </summary>
    public static string DriverLongestHaul(DriverHaul haul) =>
        "plus long trajet : " + haul.From + " → " + haul.To +
        (haul.Cargo.Length > 0 ? ", " + haul.Cargo : string.Empty);

    /// <summary>
    /// The favourite cargo's label with its count, and how many kinds were
    /// hauled when more than one.
    /// </summary>
    public static string DriverFavouriteCargo(DriverCount cargo, int types) =>
        "son chargement favori (" + Times(cargo.Count) + ")" +
        (types > 1 ? "  ·  " + types + " sortes en tout" : string.Empty);

    /// <summary>
    /// The favourite route's label with its count.
    /// </summary>
    public static string DriverFavouriteRoute(DriverCount route) =>
        "son trajet favori (" + Times(route.Count) + ")";

    /// <summary>
    /// The favourite destination's label with its count.
    /// </summary>
    public static string DriverFavouriteDestination(DriverCount city) =>
        "sa destination favorite (" + Times(city.Count) + ")";

    /// <summary>
    /// The tonnes' label, with the heaviest load beside it.
    /// </summary>
    public static string DriverTonnes(double heaviest) =>
        "transportées  ·  la plus lourde : " + FormatTonnes(heaviest);

    /// <summary>
    /// A count with its word: "1 fois", "5 fois", with French grouping.
    /// </summary>
    private static string Times(int count) =>
        count == 1 ? "1 fois" : (count.ToString("N0", French) + " fois");

    /// <summary>
    /// One badge's title.
    /// </summary>
    public static string DriverBadgeTitle(DriverBadge badge) => badge.Kind switch
    {
        "top3" => "TOP 3 DE LA SEMAINE",
        "manager" => "PATRON",
        "clean_streak" => "SÉRIE PROPRE",
        "deliveries" => badge.Value.ToString("N0", French) + " LIVRAISONS",
        "distance" => FormatKm(badge.Value).ToUpper(French),
        _ => badge.Kind.ToUpperInvariant(),
    };

    /// <summary>
    /// The line under a badge's title: what the badge is for.
    /// </summary>
    public static string DriverBadgeDetail(DriverBadge badge, DriverCompany? company) => badge.Kind switch
    {
        "top3" => DriverRank(badge.Value) + " : " + DriverRankBoard(badge.Board),
        "manager" => company is not null ? $"dirige {company.Name} [{company.Tag}]" : "dirige sa compagnie",
        "clean_streak" => badge.Value.ToString(French) + " livraisons de suite sans infraction",
        "deliveries" => "livrées avec la communauté",
        "distance" => "roulés avec la communauté",
        _ => string.Empty,
    };

    /// <summary>
    /// The place number for a badge: "1er" or "2e".
    /// </summary>
    public static string DriverRank(long rank) => rank == 1 ? "1er" : string.Create(CultureInfo.InvariantCulture, $"{rank}e");

    /// <summary>
    /// The board a badge placed on, named by its meaning, not its key.
    /// </summary>
    public static string DriverRankBoard(string board) => board switch
    {
        "best_habits" => "meilleures habitudes",
        "top_earners" => "plus gros revenus",
        "top_distance" => "plus de kilomètres",
        "longest_hauls" => "plus long trajet",
        _ => "classement",
    };

    /// <summary>
    /// The option's name: the steering wheel in the cabin, or the
    /// unsynchronised gearbox.
    /// </summary>
    public static string DrivingOptionName(DrivingOption option) =>
        option == DrivingOption.SteeringWheel ? "Afficher le volant dans la cabine" : "Boîte non synchronisée (double débrayage, comme un vrai camion)";

    /// <summary>
    /// What the option is for, in one line.
    /// </summary>
    public static string DrivingOptionExplanation(DrivingOption option) =>
        option == DrivingOption.SteeringWheel
            ? "Décoche si ton propre volant cache déjà celui du jeu à l'écran."
            : "Pour qui joue avec un levier en H et une pédale d'embrayage : pour passer une vitesse, il faut accorder le régime du moteur.";

    /// <summary>
    /// The "c'est fait" sentence once an option has changed.
    /// </summary>
    public static string DrivingOptionApplied(DrivingOption option, bool isOn) => "C'est fait : " + (option switch
    {
        DrivingOption.SteeringWheel => isOn ? "le volant est affiché dans la cabine." : "le volant est caché dans la cabine.",
        _ => isOn ? "boîte non synchronisée, accorde le régime pour passer tes vitesses." : "boîte synchronisée, comme le jeu de base.",
    });

    /// <summary>
    /// Any preset value not named, including one cast from an unknown number, is called "Réaliste".
    /// </summary>
    public static string DrivingPresetName(DrivingPreset preset) => preset switch
    {
        DrivingPreset.Arcade => "Arcade",
        DrivingPreset.Normal => "Normal",
        DrivingPreset.SemiRealistic => "Semi-réaliste",
        _ => "Réaliste",
    };

    /// <summary>
    /// What an experience means for the player: the point of it, not a
    /// list of cvars.
    /// </summary>
    public static string DrivingPresetDescription(DrivingPreset preset) => preset switch
    {
        DrivingPreset.Arcade => "Aides au maximum, camion très stable : on roule sans se casser la tête.",
        DrivingPreset.Normal => "Les aides utiles, un camion stable et la consommation réelle : le juste milieu.",
        DrivingPreset.SemiRealistic => "Freins à air, moins d'aides, suspensions plus fermes : il faut penser à son camion.",
        _ => "Aucune aide, freins à air, transmission et suspensions réalistes : comme un vrai.",
    };

    /// <summary>
    /// Shares the preset names with the other lines so the departure message and the readout never
    /// disagree.
    /// </summary>
    public static string DrivingDepartureApplied(DrivingPreset preset) =>
        "Expérience de conduite " + DrivingPresetName(preset) + " appliquée avant le départ.";

    /// <summary>
    /// The preset waiting to be applied at the next departure.
    /// </summary>
    public static string DrivingPending(DrivingPreset preset) => string.Create(CultureInfo.InvariantCulture, $"En attente : {DrivingPresetName(preset)}, appliqué au prochain départ");

    /// <summary>
    /// What the readout names: one of the four, or Personnalisé once a profile's
    /// own values match none of them.
    /// </summary>
    public static string DrivingCurrent(DrivingPreset? preset) => "Ce profil : " + (preset is { } named ? DrivingPresetName(named) : DrivingCustom);

    /// <summary>
    /// A setting's name in words; a cvar with no name of its own is shown as it is.
    /// </summary>
    public static string DrivingSettingName(string cvar) => cvar switch
    {
        "g_truck_stability" => "stabilité du camion",
        "g_trailer_stability" => "stabilité de la remorque",
        "g_suspension_stiffness" => "fermeté de la suspension",
        "g_cabin_suspension_stiffness" => "fermeté de la suspension de la cabine",
        "g_driveshaft_torque" => "couple de l'arbre de transmission",
        "g_hardcore_simulation" => "freins à air",
        "g_fuel_simulation" => "consommation réelle de carburant",
        "g_lane_assistant" => "aide au maintien de voie",
        "g_blind_spot" => "détecteur d'angle mort",
        "g_engine_start_auto" => "démarrage automatique du moteur",
        "g_automatic_headlights" => "phares automatiques",
        "g_automatic_high_beams" => "feux de route automatiques",
        "g_blinker_auto_off" => "clignotants qui s'arrêtent seuls",
        "g_park_brake_init" => "frein de stationnement automatique",
        "g_motor_brake_auto" => "frein moteur automatique",
        "g_retarder_auto" => "ralentisseur automatique",
        "g_hill_brake_assist" => "aide au démarrage en côte",
        "g_emergency_brake" => "freinage d'urgence automatique",
        "g_auto_diff_lock" => "blocage de différentiel automatique",
        "g_axle_drop_auto" => "essieux relevables automatiques",
        "g_adviser_auto_parking" => "stationnement automatique",
        "g_bumps" => "secousses de la route",
        "g_rain_sensor" => "essuie-glaces automatiques",
        "g_abs" => "ABS",
        "g_anti_slip" => "antipatinage",
        "r_steering_wheel" => "volant affiché dans la cabine",
        "g_hshifter_synchronized" => "boîte synchronisée",
        _ => cvar,
    };

    /// <summary>
    /// Recomputed on each read from the service's shared list, so the note and the reminder always
    /// name the same settings in the same order.
    /// </summary>
    private static string DrivingSharedNames => List([.. DrivingPresetService.SharedByEveryProfile.Select(setting => DrivingSettingName(setting.Cvar))]);

    /// <summary>
    /// The note under a profile's name: these settings change for every
    /// profile at once, and the player deserves to know before pressing either
    /// button.
    /// </summary>
    public static string DrivingSharedNote =>
        "À savoir : " + Capitalized(DrivingSharedNames) +
        " sont réglés dans un fichier commun à tous les profils de ce PC. " +
        "« Appliquer » et « Restaurer mes réglages » les changent pour tous tes profils, pas seulement pour celui-ci.";

    /// <summary>
    /// The reminder added to a restore's outcome when it touched settings shared
    /// by every profile.
    /// </summary>
    public static string DrivingSharedReminder =>
        " Rappel : " + DrivingSharedNames + " changent pour tous les profils de ce PC.";

    /// <summary>
    /// The restore button's outcome once the copy is spent, plus the reminder
    /// when the restored settings are among the profile-shared ones.
    /// </summary>
    public static string DrivingRestoreOutcome(RestoreResult result, string backupsFolder)
    {
        // Without a copy the reminder about shared settings is not added, since nothing was
        // touched.
        if (!result.HadCopy)
        {
            return DrivingNothingToRestore;
        }

        // The reminder is decided by what was actually restored, not by what was kept: a restore
        // that only kept shared settings adds no reminder.
        var touchesSharedSettings = result.Restored.Any(cvar => DrivingPresetService.SharedByEveryProfile.Any(setting => setting.Cvar == cvar));
        var reminder = touchesSharedSettings ? DrivingSharedReminder : string.Empty;
        // Same two-way split as the scale restore: nothing kept means everything came back or
        // already matched.
        if (result.CopiesKept.Count == 0)
        {
            return (result.Restored.Count > 0 ? DrivingRestored : DrivingAlreadyAsBefore) + reminder;
        }

        // Restored, touched by hand, never signed: each names its settings,
        // and the outcome names the backups folder itself.
        var lines = new List<string>();
        // Each group is worded on its own count, so a single setting takes the singular verb and
        // participle.
        if (result.Restored.Count > 0)
        {
            lines.Add(result.Restored.Count == 1 ? "1 réglage est revenu comme avant." : $"{result.Restored.Count} réglages sont revenus comme avant.");
        }

        if (result.ChangedByPlayer.Count > 0)
        {
            lines.Add((result.ChangedByPlayer.Count == 1 ? "Gardé, tu l'as changé toi-même : " : "Gardés, tu les as changés toi-même : ") + Names(result.ChangedByPlayer) + ".");
        }

        if (result.Unproven.Count > 0)
        {
            lines.Add((result.Unproven.Count == 1 ? "Gardé, rien ne prouve que c'est le lanceur qui l'a écrit" : "Gardés, rien ne prouve que c'est le lanceur qui les a écrits") +
                      " (la copie vient d'une version d'avant 0.6.2, qui ne notait pas ce qu'elle écrivait) : " + Names(result.Unproven) + ".");
        }

        // The backups folder is named only once something was kept, since only then are old values
        // worth reading there.
        lines.Add("Ta copie d'avant reste dans " + backupsFolder + " : tu peux y relire tes anciennes valeurs.");
        // Sentences are joined by one space; the reminder carries its own leading space.
        return string.Join(" ", lines) + reminder;
    }

    // "a, b et c": the settings' names, cut at the eighth with the rest counted.
    private static string Names(IReadOnlyList<string> cvars)
    {
        // At most eight names are spelled out. With eleven cvars the list reads the first eight,
        // then "3 autres", joined as "a, b, … h et 3 autres".
        var names = cvars.Take(8).Select(DrivingSettingName).ToList();
        if (cvars.Count > 8)
        {
            names.Add($"{cvars.Count - 8} autres");
        }

        // List handles the "et" before the last item, so a count tail always comes last.
        return List(names);
    }

    /// <summary>
    /// The French listing, with "et" before the last item ("a, b et c").
    /// </summary>
    private static string List(IReadOnlyList<string> items) =>
        items.Count > 1 ? string.Join(", ", items.Take(items.Count - 1)) + " et " + items[^1] : string.Concat(items);

    // First letter up, the rest of the text as it was.
    private static string Capitalized(string text) =>
        text.Length == 0 ? text : char.ToUpper(text[0], French) + text[1..];

    /// <summary>
    /// What the profile chip says under a profile's name: the display name,
    /// then where its saves are kept.
    /// </summary>
    public static string DrivingProfileChip(AtsProfile profile) =>
        profile.Name + "  ·  " + (profile.Storage == ProfileStorage.SteamCloud ? "Steam Cloud" : "local");

    /// <summary>
    /// The duty journal's button labels; some change while their state is
    /// active.
    /// </summary>
    public static string DutyButtonLabel(DutyAction action, bool isActive) => action switch
    {
        DutyAction.StartDay => DutyStartLabel,
        DutyAction.StartInspection => isActive ? "Recommencer l'inspection" : "Inspection mécanique",
        DutyAction.WeighStation => "Passage à la pesée",
        DutyAction.Pause => "Pause",
        DutyAction.Sleeper => "Couchette",
        DutyAction.Yard => isActive ? "Fin de la cour" : "Cour",
        DutyAction.PersonalUse => isActive ? "Fin de l'usage personnel" : "Usage personnel",
        _ => "Fin de journée",
    };
}
