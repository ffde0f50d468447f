/*
 * Turns save, plugin, journal and graphics data into the Quebec French sentences and labels shown
 * to drivers: fuel and trailer notes, loan and hired-driver lines, the fines rule, the graphics
 * tab, plugin notes, day-page remarks, hours of service and the permit. Each member is static and
 * keeps no state. Each takes values or records such as SaveLoan, Trip, DayRemark, HoursStatus or
 * PermitStatus and returns a string (or null, in one case), mapping null, zero or empty inputs to
 * fallback wording. Culture-sensitive numbers and dates go through string.Create or ToString with
 * the French provider. No call order is needed, though several members reuse others, such as
 * CityName inside the driver lines and RankingDuration inside the fines texts.
 */
using EvsaNex.Core.Graphics;
using EvsaNex.Core.Journal;
using EvsaNex.Core.Saves;

namespace EvsaNex.Core.Localization;

/// <summary>
/// Every sentence the drivers read, in French of Quebec.
/// </summary>
public static partial class Messages
{
    /// <summary>
    /// The estimated price gets two decimals in the French number format; the sentence explains the
    /// cost is an estimate because no readable save gave the real price paid.
    /// </summary>
    public static string FuelEstimateLineNote(FuelRules fuel) => string.Create(
        French, $"litres ajoutés × {fuel.EstimatedPricePerLitre:N2} $/L : sans sauvegarde lisible, le vrai prix payé manque");

    /// <summary>The trading trip's type in the drivers' language, for the table.</summary>
    public static string TrailerName(string body) => body.ToLowerInvariant() switch
    {
        "" => "Type inconnu",
        "dryvan" => "Fourgon",
        "reefer" or "refrigerated" => "Fourgon réfrigéré",
        "insulated" => "Fourgon isolé",
        "curtainside" or "curtain" => "Rideaux coulissants",
        "flatbed" or "flat" => "Plateau",
        "lowbed" or "lowboy" or "lowloader" => "Fardier surbaissé",
        "container" or "container_carrier" => "Porte-conteneur",
        "dumper" or "dump" => "Benne",
        "logger" or "log" => "Grumier",
        "livestock" => "Bétaillère",
        "car_transporter" or "autotransporter" => "Porte-autos",
        var lower when lower.Contains("tank", StringComparison.Ordinal) => "Citerne",
        var lower when lower.Contains("silo", StringComparison.Ordinal) || lower.Contains("bulk", StringComparison.Ordinal) => "Vrac (silo)",
        var lower => lower,
    };

    /// <summary>The honest note under the trading table.</summary>
    public static string TrailerTypeNote(int withType, int all) => withType switch
    {
        0 => "Par type de remorque : le type s'inscrit à partir du plugin 3 du Logbook (lanceur 0.6.5). Mets le plugin à jour dans la ronde de sécurité : tes prochains voyages le diront.",
        var count when count >= all => string.Empty,
        var count => $"{all - count} voyage(s) de la période sans type de remorque (faits avec un plugin plus ancien)."
    };

    /// <summary>
    /// Only exactly 1 takes the singular word; every other value, including 0 and negatives, takes
    /// the plural, so Count(0, "voyage", "voyages") gives "0 voyages", and null gives NotAvailable.
    /// </summary>
    public static string Count(int? count, string one, string many) => count switch
    {
        null => NotAvailable,
        1 => $"1 {one}",
        var value => $"{value} {many}"
    };

    /// <summary>
    /// An empty id shows a dash; otherwise the id is split on underscores with empty pieces
    /// dropped, each piece gets a capital first letter, and the pieces are joined by spaces:
    /// "saint_john" becomes "Saint John". An id made only of underscores yields an empty string,
    /// not the dash.
    /// </summary>
    public static string CityName(string id) => id.Length == 0
        ? "—"
        : string.Join(' ', id.Split('_', StringSplitOptions.RemoveEmptyEntries).Select(Capitalised));

    /// <summary>
    /// A null time means no save has been read yet; otherwise the time is moved to local time and
    /// shown as day, short month and 24-hour time.
    /// </summary>
    public static string CashNote(DateTimeOffset? readAt) => readAt is { } at
        ? string.Create(French, $"lu dans ta sauvegarde du {at.ToLocalTime():d MMM, HH:mm}")
        : "aucune sauvegarde lisible pour l'instant";

    /// <summary>
    /// The title names the loan by its original amount, not what is left to repay.
    /// </summary>
    public static string LoanTitle(SaveLoan loan) => $"Prêt de {FormatMoney(loan.Original)}";

    /// <summary>
    /// Builds the full one-line summary: the term, then the payment, then the days left; it carries
    /// the same pieces LoanTermLine, LoanPaymentLine and LoanLeftLine give separately.
    /// </summary>
    public static string LoanDetail(SaveLoan loan, int? daysLeft)
    {
        // A null daily payment reads as unknown rather than zero; a known payment is labelled as
        // computed.
        var payment = loan.DailyPayment is { } amount ? $"{FormatMoney(amount)} par jour (calculé)" : "versement inconnu";
        // The days-left part carries its own leading separator so it disappears entirely when
        // daysLeft is null; the "s" is added only above 1, so 0 and 1 both read "jour".
        var left = daysLeft is { } days ? $"  ·  encore {days} jour{(days > 1 ? "s" : string.Empty)} de jeu" : string.Empty;
        // AnnualRate is a fraction, so it is multiplied by 100, and "0.#" keeps at most one
        // decimal: 0.055 shows as 5.5 %, 0.05 as 5 %.
        return string.Create(French, $"{(loan.AnnualRate * 100):0.#} % par an  ·  {loan.DurationDays} jours  ·  {payment}{left}");
    }

    /// <summary>
    /// Same term text as LoanDetail, without payment or days, for the detailed view.
    /// </summary>
    public static string LoanTermLine(SaveLoan loan) => string.Create(French, $"{loan.AnnualRate * 100:0.#} % par an  ·  {loan.DurationDays} jours");

    /// <summary>Just the payment: the detailed view puts it under the three figures.</summary>
    public static string LoanPaymentLine(SaveLoan loan) => loan.DailyPayment is { } amount ? $"{FormatMoney(amount)} par jour (calculé)" : "versement inconnu";

    /// <summary>
    /// Returns an empty string when daysLeft is null so the caller can show nothing; plural rule as
    /// in LoanDetail, e.g. 12 gives "encore 12 jours de jeu".
    /// </summary>
    public static string LoanLeftLine(int? daysLeft)
        => daysLeft is { } days ? $"encore {days} jour{(days > 1 ? "s" : string.Empty)} de jeu" : string.Empty;

    /// <summary>
    /// The repaid amount is clamped at zero if Remaining exceeds Original; the percent comes from
    /// Accounts.RepaidFraction, times 100, rounded half away from zero, so a fraction of 0.125
    /// shows 13 %.
    /// </summary>
    public static string LoanRepaidLine(SaveLoan loan)
        => $"{FormatMoney(Math.Max(0L, loan.Original - loan.Remaining))} remboursés  ·  {(int)Math.Round(Accounts.RepaidFraction(loan) * 100d, MidpointRounding.AwayFromZero)} %";

    public static string LoanTodayMark(long amount) => $"aujourd'hui  ·  {FormatMoney(amount)}";

    /// <summary>
    /// isLast picks the wording for the final payoff day (nothing left to pay); otherwise the line
    /// names which loan, by its original amount, ends that day.
    /// </summary>
    public static string LoanEndMark(int day, long original, bool isLast)
        => isLast ? $"jour {day}  ·  plus rien à payer" : $"jour {day}  ·  le prêt de {FormatMoney(original)} est fini";

    /// <summary>
    /// Same local-time format as CashNote, worded as the source of the loans shown.
    /// </summary>
    public static string LoansRead(DateTimeOffset at) => string.Create(French, $"d'après ta sauvegarde du {at.ToLocalTime():d MMM, HH:mm}");

    /// <summary>
    /// Integer division by Logbook.MinutesPerDay turns the game minute into a day number, so any
    /// minute inside a day maps to that day; the same day number picks the weekday name.
    /// </summary>
    public static string TruckSince(long gameMinute) => $"depuis le jour {gameMinute / Logbook.MinutesPerDay}  ·  {WeekDayName(gameMinute / Logbook.MinutesPerDay)}";

    /// <summary>
    /// Shown in place of the loan schedule; its text matches DriversUnavailable apart from the
    /// lead-in.
    /// </summary>
    public static string LoansUnavailable =>
        "Ton échéancier : Ton bilan, tes prêts et tes chauffeurs se lisent dans ta propre sauvegarde. Active « Compte en banque réel » dans la ronde de sécurité, puis sauvegarde dans le jeu : le lanceur lit alors, sans rien écrire, ton solde, tes prêts, tes camions, tes remorques, tes garages et tes chauffeurs.";

    /// <summary>
    /// Drivers are named by their index; the hometown is added only when the save gave one.
    /// </summary>
    public static string DriverName(int index, SaveDriver driver) => driver.Hometown.Length > 0
        ? $"Chauffeur {index}  ·  de {CityName(driver.Hometown)}"
        : $"Chauffeur {index}";

    /// <summary>
    /// Days of zero means the game has no recorded day for this driver, so only the current city
    /// shows; otherwise the line lists revenue, wage and a truck cost that adds maintenance and
    /// fuel, as text without computing a net.
    /// </summary>
    public static string DriverDetail(SaveDriver driver) => driver.Days != 0
        ? $"rapporte {FormatMoney(driver.Revenue)} − salaire {FormatMoney(driver.Wage)} − camion {FormatMoney(driver.Maintenance + driver.Fuel)}  ·  {driver.Days} j  ·  {FormatKm(driver.DistanceKm)}  ·  à {CityName(driver.CurrentCity)}"
        : $"à {CityName(driver.CurrentCity)}  ·  pas encore de journée au registre du jeu";

    /// <summary>
    /// Same explanation as LoansUnavailable, with the hired-drivers lead-in.
    /// </summary>
    public static string DriversUnavailable =>
        "Tes chauffeurs engagés : Ton bilan, tes prêts et tes chauffeurs se lisent dans ta propre sauvegarde. Active « Compte en banque réel » dans la ronde de sécurité, puis sauvegarde dans le jeu : le lanceur lit alors, sans rien écrire, ton solde, tes prêts, tes camions, tes remorques, tes garages et tes chauffeurs.";

    /// <summary>
    /// The week key must match "yyyy-MM-dd" exactly under the invariant culture; on success the
    /// Monday is shown as day and full French month name, and the whole title is uppercased with
    /// French casing. Any other string, including an empty one, gives the title without a date.
    /// </summary>
    public static string CompanyWeekTitle(string week) => DateTime.TryParseExact(
        week,
        "yyyy-MM-dd",
        System.Globalization.CultureInfo.InvariantCulture,
        System.Globalization.DateTimeStyles.None,
        out var monday)
        ? string.Create(French, $"LA SEMAINE DE TA COMPAGNIE  ·  SEMAINE DU {monday:d MMMM}").ToUpper(French)
        : "LA SEMAINE DE TA COMPAGNIE";

    /// <summary>
    /// Only a positive amount gets the sentence about the unexplained rise; zero or a drop gives
    /// the "no unexplained rise" sentence.
    /// </summary>
    public static string OtherIncomeInPeriod(long amount) => amount > 0
        ? $"Sur la période, ton solde a monté de {FormatMoney(amount)} sans livraison pour l'expliquer : c'est là que se trouvent, entre autres, les gains de tes chauffeurs."
        : "Sur la période, aucune hausse inexpliquée du solde.";

    /// <summary>
    /// Uppercases only the first character with French casing and leaves the rest untouched; an
    /// empty string is returned as is.
    /// </summary>
    static string Capitalised(string text) => text.Length == 0 ? text : char.ToUpper(text[0], French) + text[1..];

    /// <summary>
    /// The community's rule about the game's fines; `{delay}` follows the rule's change delay.
    /// </summary>
    public static string FinesRuleText(string community, int changeDelayHours) => Fill("""
        {community} est un serveur réaliste. Certains roulaient à n'importe quelle vitesse en coupant les amendes du jeu : c'est fini.
        • Le lanceur active les amendes du jeu à chaque lancement (Réglages du dorlavan).
        • Tout le monde paie les mêmes vraies amendes du Québec.
        • Si tu les coupes quand même, tu perds tout de suite : ton Logbook, ton permis à points, ta place au classement et tes récompenses.
        • Tu les retrouves {delay} après avoir remis les amendes.
        • Chaque fois que tu les coupes, le compteur de {delay} repart à zéro.
        """, ("community", community), ("delay", RankingDuration(changeDelayHours)));

    /// <summary>
    /// RankingDuration turns the rule's delay in hours into words, so the notice follows whatever
    /// delay the rules set.
    /// </summary>
    public static string FinesOffNotice(int changeDelayHours)
        => "Amendes du jeu coupées : ton Logbook, ton permis à points, ta place au classement et tes récompenses sont en pause. Remets les amendes dans les options du jeu : tu les retrouves " + RankingDuration(changeDelayHours) + " après.";

    /// <summary>
    /// Same notice, with the delay taken from the built-in journal rules.
    /// </summary>
    public static string FinesOffNoticeBuiltIn => FinesOffNotice(JournalRules.BuiltIn.Rankings.ChangeDelayHours);

    /// <summary>
    /// backAt is the moment rankings and rewards count again, shown through FormatDay.
    /// </summary>
    public static string FinesWaitingNotice(DateTimeOffset backAt)
        => "Amendes du jeu remises : ton Logbook, ton permis à points, ta place au classement et tes récompenses reviennent à partir du " + FormatDay(backAt) + ".";

    /// <summary>The Logbook's line naming who is paused on which fines row, or nothing while merits count.</summary>
    public static string? RewardsFinesLine(Community.RewardFinesView? fines) => fines switch
    {
        null or { Counts: true } => null,
        { State: "off" } => $"Récompenses en pause : les amendes du jeu sont coupées. Remets-les dans les options du jeu : ton temps recommence à compter {RankingDuration(fines.DelayHours)} après.",
        { State: "on", CountsFrom: { } at } => $"Récompenses en pause : les amendes du jeu sont remises, ton temps recommence à compter le {FormatDay(at)} ({RankingDuration(fines.DelayHours)} après).",
        _ => $"Récompenses en pause : le lanceur n'a pas encore vu les amendes du jeu activées. Lance le jeu avec le lanceur : ton temps compte {RankingDuration(fines.DelayHours)} après."
    };

    // ----------------------------------------------------------------------
    // Tab 2: graphic settings and side-by-side FPS measurement.
    // ----------------------------------------------------------------------

    public static string GraphicsDriverLine(string? version) => version is null
        ? "Version du pilote inconnue"
        : "Pilote " + version;

    /// <summary>
    /// Megabytes are divided by 1024 as a double and shown with at most one decimal: 8192 gives 8
    /// Go, 3000 gives 2.9 Go; zero or a negative size gives an empty string so no line shows.
    /// </summary>
    public static string GraphicsMemoryLine(long megabytes)
        => megabytes > 0 ? string.Create(French, $"{megabytes / 1024d:0.#} Go de mémoire vidéo") : string.Empty;

    /// <summary>
    /// Any renderer other than DirectX12 or OpenGl, DirectX 11 included, falls back to the DirectX
    /// 11 label.
    /// </summary>
    public static string GraphicsCurrentRenderer(Renderer renderer) => "Réglage actuel : " + renderer switch
    {
        Renderer.DirectX12 => GraphicsDx12Choice,
        Renderer.OpenGl => "OpenGL",
        _ => GraphicsDx11Choice
    };

    /// <summary>
    /// The quoted 'à' and 'h' are literal text in the date pattern; the time is converted to local
    /// time first.
    /// </summary>
    public static string GraphicsDx12LastStarted(DateTimeOffset at)
        => "DirectX 12 a bien démarré le " + at.ToLocalTime().ToString("d MMMM 'à' HH 'h' mm", French) + ".";

    public static string GraphicsRollback(RendererRollback rollback)
    {
        // EarlyExit names the run time in whole seconds when known, NotUsed appends the renderer
        // the game used instead from Detail, and any other reason falls back to the game log
        // wording.
        var reason = rollback.Reason switch
        {
            Dx12FailureReason.EarlyExit => rollback.RunSeconds is { } seconds
                ? string.Create(French, $"le jeu s'est fermé {seconds:0} secondes après son démarrage, sans quitter normalement")
                : "le jeu s'est fermé tout de suite après son démarrage",
            Dx12FailureReason.NotUsed => "le jeu a refusé DirectX 12 et a démarré en " + rollback.Detail,
            _ => "le journal du jeu montre que DirectX 12 n'a pas pu démarrer"
        };

        // The message states the settings were left unchanged and offers both choices, so the
        // wording must stay in step with what the graphics tab actually does.
        return "DirectX 12 n'a pas marché à ton dernier départ : " + reason
            + ". Le lanceur n'a rien changé : choisis « Revenir à DirectX 11 » pour que ton jeu reparte comme avant,"
            + " ou garde DirectX 12 si tu préfères. Tu pourras réessayer DirectX 12 après une mise à jour de ton pilote ou du jeu.";
    }

    /// <summary>
    /// The device name is placed after -rdevice as the launch option that overrode the chosen
    /// renderer.
    /// </summary>
    public static string GraphicsLaunchOptionOverride(string device)
        => $"À ton dernier départ, une option de lancement (-rdevice {device}) a choisi le rendu"
            + " à la place de ce réglage : vérifie le menu de lancement de Steam ou les options de lancement du jeu.";

    /// <summary>
    /// Called with the seconds left before the measurement starts.
    /// </summary>
    public static string GraphicsMeasureCountdown(int seconds) => $"Retourne dans le jeu : la mesure commence dans {seconds} s.";

    public static string GraphicsMeasuring(int seconds) => $"Mesure en cours : roule normalement encore {seconds} s.";

    public static string GraphicsMeasureDone(Renderer renderer) => "Mesure enregistrée pour " + RendererName(renderer) + ".";

    public static string GraphicsMeasureFailed(string detail) => "La mesure n'a pas marché : " + detail;

    /// <summary>
    /// DirectX 12 uses GraphicsTabRenderer here, unlike GraphicsCurrentRenderer, which uses
    /// GraphicsDx12Choice; any other value reads as DirectX 11.
    /// </summary>
    public static string RendererName(Renderer renderer) => renderer switch
    {
        Renderer.DirectX12 => GraphicsTabRenderer,
        Renderer.OpenGl => "OpenGL",
        _ => GraphicsDx11Choice
    };

    /// <summary>
    /// The "0" pattern rounds frames per second to a whole number.
    /// </summary>
    public static string GraphicsFps(double value) => value.ToString("0", French);

    /// <summary>
    /// Frame times keep one decimal: 16.66 shows as 16.7 ms.
    /// </summary>
    public static string GraphicsMs(double value) => value.ToString("0.0", French) + " ms";

    public static string GraphicsTakenAt(DateTimeOffset at, FrameStats stats)
    {
        // The clause about driver-generated frames is added only when GeneratedFrames is positive.
        var line = string.Create(French, $"{at.ToLocalTime().ToString("d MMM, HH 'h' mm", French)} · {stats.FrameCount} images en {stats.Seconds:0} s")
            + (stats.GeneratedFrames > 0 ? string.Create(French, $" · {stats.GeneratedFrames} générées par le pilote") : string.Empty);

        return line;
    }

    /// <summary>
    /// A change smaller than half a percent in magnitude shows "="; otherwise the sign and the
    /// rounded magnitude, with a true minus sign (U+2212): -3.4 gives "−3 %", 0.4 gives "=".
    /// </summary>
    public static string GraphicsChange(double percent)
        => Math.Abs(percent) < 0.5 ? "=" : string.Create(French, $"{(percent > 0 ? "+" : "−")}{Math.Abs(percent):0} %");

    /// <summary>
    /// For a DirectX 11 win the change is negative, so it is negated to read as a positive "slower"
    /// figure: −12 gives "12 % plus lentes". Any other winner reads as a tie.
    /// </summary>
    public static string GraphicsVerdict(FpsComparison comparison) => comparison.Winner switch
    {
        FpsWinner.DirectX12 => string.Create(French, $"DirectX 12 gagne sur ce PC : ses images les plus lentes sont {comparison.OnePercentLowChangePercent:0} % plus rapides."),
        FpsWinner.DirectX11 => string.Create(French, $"DirectX 11 gagne sur ce PC : en DirectX 12, les images les plus lentes sont {-comparison.OnePercentLowChangePercent:0} % plus lentes. Reste en DirectX 11."),
        _ => "Égalité : la différence est dans le bruit d'une mesure. Garde DirectX 11, le rendu supporté par SCS."
    };

    /// <summary>The Messages tab's note about the plugin and the mods it might share the folder with.</summary>
    public static string PluginPresent(IReadOnlyList<string> others) => others.Count == 0
        ? "Installé. Le jeu affichera son avertissement « SDK » au démarrage : c'est normal."
        : "Installé. Il cohabite sans problème avec " + string.Join(", ", others) + ".";

    /// <summary>
    /// Names the other files already present, comma-separated, and says they can coexist with the
    /// plugin.
    /// </summary>
    public static string PluginAbsentWithOthers(IReadOnlyList<string> others)
        => "Facultatif. Un petit fichier du SDK officiel de SCS que le jeu charge lui-même : c'est lui qui lit tes trajets. Les mods du Workshop, eux, ne lisent rien. Déjà présent dans ton jeu : " + string.Join(", ", others) + " — les deux cohabitent.";

    /// <summary>The delivery's name in the log, with its route when the plugin knew it.</summary>
    public static string MoveDelivery(Trip trip)
        => trip.HasRoute ? "Livraison " + trip.SourceCity + " → " + trip.DestinationCity : "Livraison";

    /// <summary>A crossing's name and, when the plugin named both its ends, its route.</summary>
    public static string MoveCrossing(bool isFerry, string from, string to)
    {
        // Crossings are either ferry or train; there is no third mode.
        var mode = isFerry ? "Traversier" : "Train";
        // The route is shown only when both ends have names; otherwise only the mode.
        return from.Length > 0 && to.Length > 0 ? $"{mode} {from} → {to}" : mode;
    }

    public static string MoveGameFine(string offenceLabel) => "Amende : " + offenceLabel;

    /// <summary>
    /// The sign alone picks the label: zero or more counts as other income, a negative amount as
    /// spending on fuel, garage and purchases.
    /// </summary>
    public static string MoveUnexplained(long amount) =>
        amount >= 0 ? "Autres revenus : chauffeurs, ventes (lu dans ta sauvegarde)" : "Carburant, garage et achats (lu dans ta sauvegarde)";

    /// <summary>How fast and for how long, in words a driver said.</summary>
    public static string OffenceSpeedDetail(double speedKmh, double limitKmh) => SpeedDetail.Format(speedKmh, limitKmh);

    /// <summary>How long without stopping, in words a driver said.</summary>
    public static string OffenceHoursDetail(long drivingMinutes, bool isRealTime = false)
        => FormatGameDuration(drivingMinutes) + (isRealTime ? " de conduite réelle depuis le dernier repos" : " de conduite sans repos");

    /// <summary>The hours-of-service rule, said the way a driver should hear it.</summary>
    public static string HoursRule(HoursOfServiceRules rule)
    {
        // Real-time rules count minutes of actual driving with the engine off for pauses;
        // game-time rules, below, count game hours.
        if (rule.IsRealTime)
        {
            // With pauses, LimitAfter(PausesPerBreak) gives the limit once every allowed short
            // pause is used, so the text shows the highest reachable limit; PauseMenuRule is
            // appended in both real-time variants.
            return rule.HasPauses
                ? $"Limite : {FormatHours(rule.MaxDrivingMinutes)} de conduite réelle. Chaque courte pause de {rule.PauseRealMinutes} min moteur coupé donne {rule.PauseExtendsMinutes} min de plus ({rule.PausesPerBreak} fois au plus : {FormatHours(rule.LimitAfter(rule.PausesPerBreak))}). "
                  + $"Un repos de {rule.BreakRealMinutes} min moteur coupé (ou le jeu fermé) remet tout à zéro. {PauseMenuRule} "
                  + "Au Canada, une pause ne donne pas d'heures en plus : ici, c'est une règle de jeu."
                : $"Limite : {FormatHours(rule.MaxDrivingMinutes)} de conduite réelle, puis une pause de {rule.BreakRealMinutes} min moteur coupé (ou le jeu fermé). {PauseMenuRule}";
        }

        // Game-time rules use FormatGameDuration for both limit and rest, and mention real minutes
        // stopped with the engine off as the alternative rest.
        return $"Limite : {FormatGameDuration(rule.MaxDrivingMinutes)} de conduite (heures du jeu), puis {FormatGameDuration(rule.BreakMinutes)} de repos — ou {rule.BreakRealMinutes} vraies minutes à l'arrêt, moteur coupé.";
    }

    /// <summary>Speed is all whole kilometres: hours are too.</summary>
    public static string FormatHours(long minutes) => minutes % 60 == 0 ? $"{minutes / 60} h" : FormatGameDuration(minutes);

    /// <summary>
    /// Both speeds are rounded to whole km/h.
    /// </summary>
    public static string OffenceBrakingDetail(double fromKmh, double toKmh)
        => string.Create(French, $"De {fromKmh:0} à {toKmh:0} km/h d'un coup");

    /// <summary>The Journal's cards: the trip in the driver's words.</summary>
    public static string JournalEnRoute(string from, string to) => "En route : " + from + " → " + to;

    /// <summary>
    /// Falls back to TripUnknownRoute when the trip has no route.
    /// </summary>
    public static string TripRoute(Trip trip) => trip.HasRoute ? trip.SourceCity + " → " + trip.DestinationCity : TripUnknownRoute;

    /// <summary>
    /// Any outcome other than Delivered or Cancelled reads as abandoned; a delivered trip splits on
    /// IsLate.
    /// </summary>
    public static string TripOutcomeText(Trip trip) => trip.Outcome switch
    {
        TripOutcome.Delivered => trip.IsLate ? "Livré en retard" : "Livré à temps",
        TripOutcome.Cancelled => "Annulé",
        _ => "Abandonné"
    };

    /// <summary>The day page's title: « Jour 12 ».</summary>
    public static string DayTitle(long day) => $"Jour {day}";

    /// <summary>The day's counters: « 2 livrées », with the cancelled ones when there are any.</summary>
    public static string DayDeliveries(int delivered, int cancelled) =>
        $"{delivered} livrée{Plural(delivered)}"
        + (cancelled > 0 ? $"  ·  {cancelled} annulée{Plural(cancelled)}" : string.Empty);

    /// <summary>The week of the day page, from its first game day: « Semaine du 7 au 13 ».</summary>
    public static string WeekTitle(long weekStart) => $"Semaine du {weekStart} au {weekStart + DayPages.DaysPerWeek - 1}";

    /// <summary>A game day's weekday, shortened: « lun. ».</summary>
    public static string WeekDayShort(long gameDay) => WeekDayName(gameDay)[..3] + ".";

    /// <summary>The word on a remark's chip.</summary>
    public static string RemarkChip(DayRemark remark) => remark.Kind switch
    {
        RemarkKind.JobStarted => "Chargement",
        RemarkKind.Delivered => "Livraison",
        RemarkKind.Cancelled => "Annulation",
        RemarkKind.Fine => "Amende",
        RemarkKind.Refuel => "Plein",
        RemarkKind.Toll => "Péage",
        RemarkKind.Ferry => "Traversier",
        RemarkKind.Train => "Train",
        _ => "Sommeil"
    };

    /// <summary>What a remark says, from what the day recorder kept of it.</summary>
    public static string RemarkText(DayRemark remark)
    {
        // The route shows only when both cities are known; it is shared by the job-start and
        // crossing texts.
        string route = remark.From.Length > 0 && remark.To.Length > 0 ? remark.From + " → " + remark.To : string.Empty;
        // A missing cargo name falls back to an unknown-cargo label.
        string cargo = remark.Text.Length > 0 ? remark.Text : "Cargaison inconnue";
        // Quantity changes unit with the kind: kilograms for a job start (divided by 1000 for
        // tonnes), kilometres for a delivery, litres for a refuel, and minutes of sleep (rounded)
        // for the default. Empty pieces are dropped before joining, and a cancellation penalty is
        // shown by magnitude.
        return remark.Kind switch
        {
            RemarkKind.JobStarted => string.Join("  ·  ", new[]
            {
                remark.Quantity > 0 ? cargo + " (" + FormatTonnes(remark.Quantity / 1000) + ")" : cargo,
                route,
                remark.Amount > 0 ? FormatMoney(remark.Amount) + " prévus" : string.Empty,
            }.Where(part => part.Length > 0)),
            RemarkKind.Delivered => string.Join("  ·  ", new[]
            {
                cargo + " livré" + (remark.ToPlace.Length > 0 ? " chez " + remark.ToPlace : string.Empty)
                    + (remark.To.Length > 0 ? " à " + remark.To : string.Empty),
                FormatSignedMoney(remark.Amount),
                remark.Quantity > 0 ? FormatKm(remark.Quantity) : string.Empty,
                remark.Damage is > 0 ? FormatPercentPrecise(remark.Damage.Value) + " de dommages" : string.Empty,
            }.Where(part => part.Length > 0)),
            RemarkKind.Cancelled => cargo + " : contrat annulé"
                + (remark.Amount != 0 ? ", pénalité de " + FormatMoney(Math.Abs(remark.Amount)) : string.Empty),
            RemarkKind.Fine => (remark.Text.Length > 0 ? remark.Text : "Amende du jeu") + " : " + FormatMoney(remark.Amount),
            RemarkKind.Toll => "Péage : " + FormatMoney(remark.Amount),
            RemarkKind.Ferry or RemarkKind.Train => (remark.Kind == RemarkKind.Ferry ? "Traversier" : "Train")
                + (route.Length > 0 ? " " + route : string.Empty) + " : " + FormatMoney(remark.Amount),
            RemarkKind.Refuel => FormatLitres(remark.Quantity) + " de carburant ajoutés",
            _ => FormatGameDuration((long)Math.Round(remark.Quantity, MidpointRounding.AwayFromZero)) + " en couchette"
        };
    }

    /// <summary>The route of the job under way, as for a recorded trip.</summary>
    public static string JobRoute(ActiveJob job) =>
        job.SourceCity.Length > 0 && job.DestinationCity.Length > 0
            ? job.SourceCity + " → " + job.DestinationCity
            : TripUnknownRoute;

    /// <summary>A trip card's line under its route: the cargo and its weight, then the two companies when known.</summary>
    public static string TripDetail(string sourceCompany, string destinationCompany, string cargo, double massKg) =>
        string.Join("  ·  ", new[]
        {
            cargo.Length > 0 ? cargo : "Cargaison inconnue",
            massKg > 0 ? FormatTonnes(massKg / 1000) : string.Empty,
            sourceCompany.Length > 0 && destinationCompany.Length > 0
                ? sourceCompany + " → " + destinationCompany : string.Empty,
        }.Where(part => part.Length > 0));

    /// <summary>
    /// Any other status reads as rest.
    /// </summary>
    public static string DutyStatusText(DutyStatus status) => status switch
    {
        DutyStatus.Driving => "Conduite",
        DutyStatus.OnDuty => "En service",
        DutyStatus.Sleeper => "Couchette",
        _ => "Repos"
    };

    /// <summary>The Logbook's hours-of-service line.</summary>
    public static string HoursLine(HoursStatus hours)
    {
        // The checks run in a fixed order (disabled, resting, engine running while stopped, over
        // the limit, warnings, normal), so an earlier state hides later ones: a resting driver
        // over the limit sees rest progress.
        if (!hours.IsEnabled)
        {
            return "Heures de service non comptées";
        }

        if (hours.IsResting)
        {
            // The short-pause counter is appended only when the rules allow pauses.
            return $"Pause : {hours.RestMinutes} min sur {hours.BreakMinutes}, moteur coupé — à {hours.BreakMinutes} min, ta conduite repart à zéro"
                + (hours.PausesAllowed > 0 ? $"  ·  courtes pauses : {hours.PausesTaken}/{hours.PausesAllowed}" : string.Empty);
        }

        if (hours.IsStoppedEngineOn)
        {
            return "Moteur en marche à l'arrêt : ça compte comme de la conduite. Coupe le moteur pour que ta pause compte.";
        }

        if (hours.IsOver)
        {
            // A null time to the next offence is shown as zero.
            return "Limite dépassée de " + FormatGameDuration(hours.OverMinutes) + " — prochaine infraction dans " + FormatGameDuration(hours.NextOffenceInMinutes ?? 0);
        }

        // The warning with pauses must come before the plain warning; the hint about a short pause
        // appears only while pauses are left.
        if (hours.IsWarning && hours.PausesAllowed > 0)
        {
            return "Repos obligatoire dans " + FormatGameDuration(hours.RemainingMinutes) + (hours.PausesLeft > 0 ? " (ou une courte pause pour en gagner un peu)" : string.Empty);
        }

        if (hours.IsWarning)
        {
            // Real-time rules call the stop a pause, game-time rules a rest.
            return (hours.IsRealTime ? "Pause" : "Repos") + " obligatoire dans " + FormatGameDuration(hours.RemainingMinutes);
        }

        // With pauses the line speaks of real driving and shows the counter; otherwise real-time
        // and game-time rules get different wording.
        return hours.PausesAllowed > 0
            ? $"Conduite réelle depuis le dernier repos : {FormatGameDuration(hours.DrivingMinutes)}  ·  courtes pauses : {hours.PausesTaken}/{hours.PausesAllowed}"
            : hours.IsRealTime
                ? "Conduite réelle depuis la dernière pause : " + FormatGameDuration(hours.DrivingMinutes)
                : "Conduite depuis le dernier repos : " + FormatGameDuration(hours.DrivingMinutes);
    }

    /// <summary>
    /// The staff detail is appended only when non-empty.
    /// </summary>
    public static string OffenceVoided(string detail)
        => detail.Length == 0 ? "Annulée par le staff" : "Annulée par le staff  ·  " + detail;

    /// <summary>
    /// Same pattern: the detail follows only when there is one.
    /// </summary>
    public static string OffenceBeforeOpening(string detail)
        => detail.Length == 0 ? "Avant l'ouverture des classements" : "Avant l'ouverture des classements  ·  " + detail;

    /// <summary>The Logbook's Permis line, decaying steps included.</summary>
    public static string PermitLine(PermitStatus permit)
    {
        // An inactive permit is checked before a suspension, so it takes precedence.
        if (permit.IsInactive)
        {
            return DriverPermitInactive;
        }

        if (permit.IsSuspended)
        {
            // The suspension end, when known, is shown in local time with day, full month and
            // year.
            return permit.SuspendedUntil is { } until
                ? string.Create(French, $"PERMIS SUSPENDU jusqu'au {until.ToLocalTime():d MMMM yyyy} — vous roulez illégalement")
                : "PERMIS SUSPENDU — vous roulez illégalement";
        }

        // Held of zero reads as a clean record; otherwise the remaining points come from
        // PermitPointsOf.
        return permit.Held == 0 ? "Dossier vierge" : "Il te reste " + PermitPointsOf(permit);
    }

    /// <summary>"2 / 12 points" at the Logbook's prices.</summary>
    public static string PermitPointsOf(PermitStatus permit)
        => string.Create(French, $"{permit.Points} / {permit.Threshold} point{Plural(permit.Threshold)}");
}
