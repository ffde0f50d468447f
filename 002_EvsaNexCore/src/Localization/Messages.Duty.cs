/*
 * Builds the French driver-facing texts for the duty logbook: guidance lines for each phase of the
 * day, clock and gauge details, tablet-mode notes, and readable forms of journal lines, offences,
 * reasons and refusals. Most numeric texts go through string.Create with the French format
 * provider, so numbers are formatted by that provider rather than by the thread's culture. The
 * journal-line and offence methods rely on DutyReasonText, DutyPartName and the rules' offence
 * labels. Enum and key lookups return an empty string or the raw key when no case matches, and
 * callers must handle that.
 */
using System;
using System.Globalization;
using System.Linq;
using EvsaNex.Core.Journal;

namespace EvsaNex.Core.Localization;

/// <summary>
/// Texts shown to the driver by the launcher and the game plugin, in one place.
/// </summary>
public static partial class Messages
{
    /// <summary>The driver-day phase, as the log reads it.</summary>
    public static string DutyPhaseText(DayPhase phase) => phase switch
    {
        DayPhase.Arrived => "Arrivée à l'entreprise",
        DayPhase.Mechanical => "Inspection mécanique",
        DayPhase.Visual => "Inspection visuelle",
        DayPhase.Ready => "Prêt à partir",
        DayPhase.Driving => "Sur la route",
        DayPhase.WeighStation => "À la pesée",
        DayPhase.Pause => "Pause",
        DayPhase.Sleeper => "Couchette",
        DayPhase.Yard => "Dans la cour",
        DayPhase.PersonalUse => "Usage personnel",
        _ => DutyPanelNoDay,
    };

    /// <summary>
    /// The limit is rounded to whole km/h by the "0" format, so 9.6 reads as 10.
    /// </summary>
    public static string DutyStartRolling(double maxKmh) =>
        string.Create(French, $"Arrête ton camion ({maxKmh:0} km/h au plus) : le bouton s'allume à l'arrêt. Rouler sans journée commencée compte une infraction.");

    /// <summary>
    /// Minutes keep at most one decimal ("0.#") while the needed rest is rounded to a whole number,
    /// so 12.34 of 600 reads "12,3 min sur 600".
    /// </summary>
    public static string DutyStartResume(double minutes, double needed) =>
        string.Create(French, $"Ton repos n'est pas fini ({minutes:0.#} min sur {needed:0}) : ce bouton continue la même journée et ses heures.");

    /// <summary>
    /// The hotkey text is inserted as given; only maxKmh goes through the French number format.
    /// </summary>
    public static string DutyStartTabletHint(string hotkey, double maxKmh) =>
        string.Create(French, $"Dans le jeu : arrêté ({maxKmh:0} km/h au plus), appuie sur {hotkey} ou garde Ctrl enfoncé pour cliquer avec la souris.");

    /// <summary>
    /// Short form with only the elapsed and needed seconds; the overload below also reports which
    /// of the two conditions is still missing.
    /// </summary>
    public static string DutyGuideWalkAround(double seconds, double needed) =>
        string.Create(French, $"Tour du camion : frein de stationnement serré et moteur arrêté ({seconds:0} / {needed:0} s).");

    /// <summary>
    /// The two interpolated parts are formatted with French and show oui/non for each condition;
    /// the nested conditional then picks one hint: both missing, brake only, engine only, or no
    /// hint when both are met. With the brake off and the engine off, the line reads "... frein de
    /// stationnement serré : non · moteur coupé : non ..." followed by the combined hint.
    /// </summary>
    public static string DutyGuideWalkAround(
        double seconds,
        double needed,
        bool isParkingBrakeOn,
        bool isEngineOff) =>
        string.Create(French, $"Tour du camion — frein de stationnement serré : " +
        $"{YesNo(isParkingBrakeOn)} · moteur coupé : {YesNo(isEngineOff)} · {seconds:0} s sur {needed:0}.") +
        (!isParkingBrakeOn && !isEngineOff
            ? " Serre le frein de stationnement et coupe le moteur : le décompte avance seulement avec les deux."
            : !isParkingBrakeOn
                ? " Serre le frein de stationnement : le décompte avance seulement avec le frein serré."
                : !isEngineOff
                    ? " Coupe le moteur : le décompte avance seulement moteur coupé."
                    : string.Empty);

    /// <summary>
    /// Shared by the walk-around text to show each condition as oui or non.
    /// </summary>
    private static string YesNo(bool value) => value ? "oui" : "non";

    /// <summary>
    /// Quotes the start button's label between non-breaking spaces so the French guillemets stay
    /// attached to it.
    /// </summary>
    public static string DutyGuideOffDutyRolling(double maxKmh) =>
        string.Create(French, $"Arrête ton camion ({maxKmh:0} km/h au plus), puis appuie sur «\u00A0{DutyStartLabel}\u00A0» : rouler sans journée commencée compte une infraction.");

    /// <summary>
    /// A warning threshold of zero or less is taken as unknown, so only the bare instruction is
    /// shown and the current pressure is left out; with 60 psi at a 90 threshold it names both
    /// numbers.
    /// </summary>
    public static string DutyGuideStartEngine(double airPsi, double warningPsi) =>
        warningPsi > 0
            ? string.Create(French, $"Démarre le moteur : la pression d'air doit passer au-dessus de {warningPsi:0} psi (elle est à {airPsi:0}).")
            : "Démarre le moteur.";

    /// <summary>
    /// The remaining lights arrive as one ready-made string, so no number formatting happens here.
    /// </summary>
    public static string DutyGuideLights(string remaining) =>
        $"Inspection visuelle : il reste {remaining}.";

    /// <summary>
    /// Zero defects gets its own wording; otherwise the count is shown along with the rule that
    /// driving with these defects counts as an offence.
    /// </summary>
    public static string DutyGuideReady(int defects) => defects == 0
        ? "Inspection faite, aucun défaut. Tu peux partir."
        : string.Create(French, $"Inspection faite : {defects} défaut(s) noté(s). Un défaut majeur, ou un mineur pas réparé à temps, est une infraction si tu roules.");

    /// <summary>
    /// The time left is preformatted by the caller and inserted unchanged.
    /// </summary>
    public static string DutyGuideDriving(string left) =>
        $"Sur la route : il te reste {left} de conduite.";

    /// <summary>
    /// The overrun is preformatted by the caller and inserted unchanged.
    /// </summary>
    public static string DutyGuideOver(string over) =>
        $"Limite de conduite dépassée de {over} : arrête-toi, chaque tranche de retard compte une infraction.";

    /// <summary>
    /// The weigh-station speed cap is rounded to whole km/h.
    /// </summary>
    public static string DutyGuideWeigh(double maxKmh) =>
        string.Create(French, $"Passage à la pesée : roule au pas ({maxKmh:0} km/h au plus).");

    /// <summary>
    /// Ends with the shared DutyMenuCountsRule sentence, which the rest and sleeper guides also
    /// append.
    /// </summary>
    public static string DutyGuidePause(double minutes, double needed) =>
        string.Create(French, $"Pause : moteur arrêté depuis {minutes:0.#} min sur {needed:0}. {DutyMenuCountsRule}");

    /// <summary>
    /// Reminds the driver that starting again before this rest ends continues the same day, which
    /// matches the resume case in DutyStartResume.
    /// </summary>
    public static string DutyGuideRest(double minutes, double needed) =>
        string.Create(French, $"Repos : moteur arrêté, camion immobile depuis {minutes:0.#} min sur {needed:0}. Sans ce repos, «\u00A0{DutyStartLabel}\u00A0» continue la même journée et ses heures. {DutyMenuCountsRule}");

    /// <summary>
    /// Unlike the plain rest, finishing the sleeper period ends the day.
    /// </summary>
    public static string DutyGuideSleeper(double minutes, double needed) =>
        string.Create(French, $"Couchette : moteur arrêté, frein serré depuis {minutes:0.#} min sur {needed:0}. À la fin, ta journée se termine. {DutyMenuCountsRule}");

    /// <summary>
    /// The distance cap keeps one optional decimal and the speed cap is rounded to whole km/h.
    /// </summary>
    public static string DutyGuideYard(double maxKm, double maxKmh) =>
        string.Create(French, $"Dans la cour : {maxKm:0.#} km et {maxKmh:0} km/h au plus, c'est du temps en service.");

    /// <summary>
    /// The distance driven keeps one optional decimal and the daily cap is a whole number, for
    /// example "3,7 km sur 25".
    /// </summary>
    public static string DutyGuidePersonalUse(double km, double maxKm) =>
        string.Create(French, $"Usage personnel : {km:0.#} km sur {maxKm:0} aujourd'hui, sans remorque ni contrat.");

    /// <summary>
    /// Short checklist label for the walk-around step, with the needed seconds rounded.
    /// </summary>
    public static string DutyStepWalkAround(double needed) =>
        string.Create(French, $"Frein serré, moteur arrêté {needed:0} s");

    /// <summary>
    /// When allowed is zero or less, the pause counter is dropped; limit "11 h", pauses 1, allowed
    /// 2 gives "sur 11 h  ·  pauses 1/2".
    /// </summary>
    public static string DutyClockDetail(string limit, int pauses, int allowed) =>
        allowed <= 0 ? "sur " + limit : string.Create(French, $"sur {limit}  ·  pauses {pauses}/{allowed}");

    /// <summary>
    /// The overrun is preformatted by the caller and only prefixed here.
    /// </summary>
    public static string DutyClockOver(string over) => "dépassé de " + over;

    /// <summary>
    /// As in DutyGuideStartEngine, a threshold of zero or less reads as an unknown alert level.
    /// </summary>
    public static string DutyAirDetail(double warningPsi) =>
        warningPsi > 0 ? string.Create(French, $"alerte sous {warningPsi:0} psi") : "alerte inconnue";

    /// <summary>
    /// A limit of zero or less shows the speed alone; 87.4 with limit 90 gives "87 / 90 km/h".
    /// </summary>
    public static string DutySpeedValue(double kmh, double limitKmh) =>
        limitKmh <= 0 ? string.Create(French, $"{kmh:0} km/h") : string.Create(French, $"{kmh:0} / {limitKmh:0} km/h");

    // The ctrl-hold clause is omitted while the plugin offers no hold seconds.
    public static string OverlayTabletNote(string hotkey, double maxKmh, double? holdSeconds) =>
        string.Create(French, $"Arrêté ({maxKmh:0} km/h au plus), appuie sur {hotkey}") +
        (holdSeconds is { } hold ? string.Create(French, $" ou garde Ctrl enfoncé {hold:0.#} seconde") : "") +
        " : le Logbook prend la souris et la flèche apparaît dessus. Ensuite, tout se fait à la souris : glisse un panneau par son titre, clique les pages et les boutons, et «\u00A0" +
        OverlayTabletReturn +
        "\u00A0» te rend le jeu (Échap ou " +
        hotkey +
        " aussi). Rien à régler dans le jeu : son plein écran est déjà une fenêtre sans bordure. Si le jeu se réduit quand le Logbook prend la souris, mets-le en mode fenêtré dans ses options graphiques. Pas encore vu dans le jeu : à confirmer avec tes captures.";

    /// <summary>
    /// Shown when tablet mode is asked for above the speed cap.
    /// </summary>
    public static string OverlayTabletTooFast(double maxKmh) =>
        string.Create(French, $"Mode tablette : arrête-toi d'abord ({maxKmh:0} km/h au plus).");

    /// <summary>
    /// The hotkey name is inserted as given, with no formatting.
    /// </summary>
    public static string OverlayTabletRefused(string hotkey) =>
        "Windows a gardé la souris pour le jeu : appuie encore sur " + hotkey + ".";

    /// <summary>
    /// Asks for another key because the hotkey is already taken by another program.
    /// </summary>
    public static string OverlayTabletHotkeyTaken(string hotkey) =>
        "La touche " + hotkey + " est déjà prise par un autre programme : choisis-en une autre.";

    /// <summary>
    /// Any status other than the three named ones, including values added later, falls through to
    /// "Hors service".
    /// </summary>
    public static string DutyStatusName(DutyStatus status) => status switch
    {
        DutyStatus.Driving => "Conduite",
        DutyStatus.OnDuty => "En service",
        DutyStatus.Sleeper => "Couchette",
        _ => "Hors service",
    };

    /// <summary>
    /// Light keys are matched exactly and are case-sensitive; an unknown key is returned unchanged
    /// and shows raw in the log.
    /// </summary>
    public static string DutyLightName(string light) => light switch
    {
        "LowBeam" => "phares",
        "LeftBlinker" => "clignotant gauche",
        "RightBlinker" => "clignotant droit",
        "Hazard" => "feux de détresse",
        "BrakeLight" => "feux de freinage",
        _ => light,
    };

    /// <summary>
    /// Part keys are matched exactly; an unmatched key, such as a new part name, is returned as is.
    /// </summary>
    public static string DutyPartName(string part) => part switch
    {
        "engine" => "moteur",
        "transmission" => "transmission",
        "cabin" => "cabine",
        "chassis" => "châssis",
        "wheels" => "pneus",
        "trailer_body" => "caisse de la remorque",
        "trailer_chassis" => "châssis de la remorque",
        "trailer_wheels" => "pneus de la remorque",
        _ => part,
    };

    /// <summary>The reason on its own, for a line that already names the act.</summary>
    public static string DutyReasonText(DutyReason reason) => reason switch
    {
        DutyReason.DrivingLimit => "limite de conduite de la journée dépassée",
        DutyReason.OnDutyLimit => "limite de temps en service dépassée",
        DutyReason.WindowLimit => "trop longtemps depuis le début de la journée",
        DutyReason.CycleLimit => "limite de la semaine dépassée",
        DutyReason.NoDayStarted => "aucune journée commencée",
        DutyReason.PersonalUseOverKm => "usage personnel : trop de km aujourd'hui",
        DutyReason.PersonalUseLaden => "usage personnel avec une remorque ou un contrat",
        DutyReason.InspectionNotDone => "parti avant la fin de l'inspection",
        DutyReason.MajorDefect => "défaut majeur",
        DutyReason.MinorDefectOverdue => "défaut mineur pas réparé à temps",
        DutyReason.Speed => "trop vite",
        DutyReason.Distance => "trop loin",
        DutyReason.EngineStarted => "moteur démarré",
        DutyReason.Moved => "le camion a bougé",
        DutyReason.ParkingBrakeOff => "frein de stationnement desserré",
        DutyReason.GameClosed => "jeu fermé",
        DutyReason.AirNotRead => "pression d'air non lue (plugin à mettre à jour)",
        DutyReason.SleeperReset => "repos en couchette complet",
        DutyReason.Driver => "par toi",
        DutyReason.ModeOff => "mode Logbook désactivé",
        DutyReason.NoPauseLeft => "toutes tes pauses de la journée sont déjà comptées",
        DutyReason.NotRolledYet => "le camion n'a pas encore roulé aujourd'hui",
        DutyReason.RestTooShort => "pas de repos depuis la fin de journée",
        DutyReason.Stopped => "camion arrêté",
        DutyReason.FinesOff => "amendes du jeu désactivées",
        DutyReason.FinesUnknown => "amendes du jeu pas encore lues par le lanceur",
        _ => string.Empty,
    };

    /// <summary>
    /// Combines an offence's label from the rules with its reason, for example "label (trop vite)".
    /// </summary>
    public static string DutyOffenceText(string type, DutyReason reason, JournalRules rules)
    {
        // The label comes from the rules' offence entry for the type string, so its wording
        // depends on those rules.
        var label = rules.OffenceFor(type).Label;
        var why = DutyReasonText(reason);
        // A reason with no text gives the label alone, without empty parentheses.
        return why.Length == 0 ? label : label + " (" + why + ")";
    }

    /// <summary>
    /// Builds a detail line from up to four optional pieces and keeps only the ones that are
    /// present.
    /// </summary>
    public static string DutyOffenceDetail(DutyOffence offence)
    {
        // fr-CA is used here rather than French, so decimals use its comma separator.
        var culture = CultureInfo.GetCultureInfo("fr-CA");
        // The minutes piece appears only for "hours_exceeded" and the km piece only for
        // "off_duty_driving", each only when Value is positive.
        var words = new[]
        {
            DutyReasonText(offence.Reason),
            offence.Detail.Length > 0 ? DutyPartName(offence.Detail) : string.Empty,
            offence.Type == "hours_exceeded" && offence.Value > 0
                ? offence.Value.ToString("0", culture) + " min au-delà de la limite"
                : string.Empty,
            offence.Type == "off_duty_driving" && offence.Value > 0
                ? offence.Value.ToString("0.#", culture) + " km"
                : string.Empty,
        };
        // Empty pieces are filtered out before joining, so no stray separators appear; reason
        // DrivingLimit with type "hours_exceeded" and Value 42.4 gives "limite de conduite de la
        // journée dépassée  ·  42 min au-delà de la limite".
        return string.Join("  ·  ", words.Where(word => word.Length > 0));
    }

    /// <summary>
    /// Turns one journal line into its log sentence, using Kind for the wording and Reason, Detail
    /// and Value to fill it in.
    /// </summary>
    public static string DutyLineText(DutyLine line, JournalRules rules)
    {
        // Many kinds end with the reason; computing the suffix once gives " : reason" or nothing
        // when the reason has no text.
        var why = DutyReasonText(line.Reason);
        var suffix = why.Length == 0 ? string.Empty : " : " + why;
        // Despite its name, this formatted Value also serves as the day number, psi, km or defect
        // count, depending on the kind.
        var minutes = line.Value.ToString("0.#", CultureInfo.GetCultureInfo("fr-CA"));
        // Kinds with no case return an empty string; Unknown gets its own sentence for lines
        // written by a newer launcher.
        return line.Kind switch
        {
            DutyLineKind.DayStarted => "Arrivée à l'entreprise : journée " + minutes + " commencée",
            DutyLineKind.JobTaken => line.Detail.Length == 0 ? "Voyage pris" : "Voyage pris : " + line.Detail,
            DutyLineKind.MechanicalStarted => "Inspection mécanique commencée",
            DutyLineKind.EngineOffDone => "Frein serré, moteur arrêté : tour du camion fait",
            DutyLineKind.EngineOffTooShort => "Moteur arrêté trop peu longtemps" + suffix,
            DutyLineKind.AirPressureOk => line.Reason == DutyReason.AirNotRead
                ? "Moteur en marche" + suffix
                : "Moteur en marche : pression d'air bonne (" + minutes + " psi)",
            DutyLineKind.MechanicalDone => "Inspection mécanique terminée",
            DutyLineKind.LightSeen => "Vu : " + DutyLightName(line.Detail),
            DutyLineKind.TrailerPending => "Remorque pas encore attelée : elle sera vérifiée à l'attelage",
            DutyLineKind.TrailerChecked => "Remorque attelée et vérifiée",
            DutyLineKind.TrailerUncoupled => "Remorque dételée",
            DutyLineKind.DefectFound =>
                "Défaut " + (line.Reason == DutyReason.MajorDefect ? "majeur" : "mineur") + " : "
                + DutyPartName(line.Detail) + " (usure " + Math.Round(line.Value * 100) + " %)",
            DutyLineKind.DefectRepaired => "Réparé : " + DutyPartName(line.Detail),
            DutyLineKind.InspectionDone =>
                line.Value == 0 ? "Inspection terminée : aucun défaut" : "Inspection terminée : " + minutes + " défaut(s)",
            DutyLineKind.Departure => line.Reason == default
                ? "Départ de l'entreprise"
                : "Départ de l'entreprise" + suffix,
            DutyLineKind.WeighStation => "Passage à la pesée",
            DutyLineKind.WeighFineLinked => "Amende « balance évitée » liée au passage à la pesée",
            DutyLineKind.PauseStarted => "Pause commencée",
            DutyLineKind.PauseCounted =>
                line.Value > 0
                    ? "Pause comptée : " + minutes + " min de conduite en plus" +
                      (line.Reason == DutyReason.GameClosed ? " (jeu fermé)" : string.Empty)
                    : "Pause comptée, sans temps en plus" + suffix,
            DutyLineKind.PauseTooShort => "Pause trop courte (" + minutes + " min)" + suffix,
            DutyLineKind.SleeperStarted => "Couchette",
            DutyLineKind.SleeperTooShort => "Couchette trop courte (" + minutes + " min)" + suffix,
            DutyLineKind.YardStarted => "Déplacement dans la cour",
            DutyLineKind.YardEnded => "Fin du déplacement dans la cour (" + minutes + " km)" + suffix,
            DutyLineKind.PersonalUseStarted => "Usage personnel",
            DutyLineKind.PersonalUseEnded => "Fin de l'usage personnel (" + minutes + " km aujourd'hui)" + suffix,
            DutyLineKind.DayEnded => "Fin de la journée" + suffix,
            DutyLineKind.GameFine => "Amende du jeu : " + rules.OffenceFor(line.Detail).Label,
            DutyLineKind.Offence => "Infraction : " + DutyOffenceText(line.Detail, line.Reason, rules),
            DutyLineKind.DayResumed =>
                "Arrivée à l'entreprise sans repos (" + minutes + " min) : la même journée continue, ses heures aussi",
            DutyLineKind.RestDone => "Repos de " + minutes + " min fait : la prochaine journée repart à zéro",
            DutyLineKind.IdleOnDuty => "Arrêté depuis " + minutes + " min : passé de « Conduite » à « En service »",
            DutyLineKind.FinesOff => line.Reason == DutyReason.FinesUnknown
                ? "Amendes du jeu pas encore lues par le lanceur : le Logbook ne compte rien pour l'instant et la journée ne peut pas être verte"
                : "Amendes du jeu désactivées : le Logbook ne compte rien et la journée ne peut pas être verte",
            DutyLineKind.Unknown => "Ligne écrite par une version plus récente du lanceur",
            _ => string.Empty,
        };
    }

    /// <summary>
    /// Any refusal with no case, including values added later, gives an empty string, so callers
    /// should not show a blank message.
    /// </summary>
    public static string DutyRefusalText(DutyRefusal refusal) => refusal switch
    {
        DutyRefusal.TooFast => "Arrête-toi d'abord (ou roule au pas).",
        DutyRefusal.NoDay => "Commence ta journée d'abord (« Commencer ma journée »).",
        DutyRefusal.DayUnderWay => "Ta journée est déjà commencée.",
        DutyRefusal.Laden => "L'usage personnel, c'est sans remorque et sans contrat.",
        DutyRefusal.NotNow => "Pas maintenant.",
        _ => string.Empty,
    };
}
