using EvsaNex.Core.Community;
using EvsaNex.Core.Game;
using EvsaNex.Core.IO;
using EvsaNex.Core.Journal;
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace EvsaNex.Core.Localization;

/// <summary>
/// The French a player reads. The engine keeps English identifiers and
/// decisions; this file is where they become words.
/// </summary>
public static partial class Messages {
    public static string BadgeReasonText(BadgeReason reason) => reason switch {
        BadgeReason.ModeOff => "le mode Logbook n'est pas activé",
        BadgeReason.DayWithoutInspection => "une journée sans inspection avant le départ",
        BadgeReason.HoursExceeded => "des heures de conduite dépassées",
        BadgeReason.DefectiveVehicle => "un camion défectueux sur la route",
        BadgeReason.OffDutyDriving => "de la conduite hors journée",
        BadgeReason.ModeTooRecent => "le mode Logbook n'est pas activé depuis assez longtemps",
        BadgeReason.FinesOff => "les amendes du jeu sont désactivées",
        BadgeReason.FinesTooRecent => "les amendes du jeu sont activées, mais pas encore depuis assez longtemps",
        BadgeReason.FinesOffDay => "une journée récente avec les amendes du jeu désactivées",
        _ => string.Empty
    };

    // An undecided state says it is not known yet instead of assuming
    // off.
    public static string BadgeReasonText(BadgeReason reason, FinesRecord? fines) =>
        reason == BadgeReason.FinesOff && fines?.State != FinesState.Off
            ? "l'état des amendes du jeu n'est pas encore connu"
            : BadgeReasonText(reason);

    // Rules-aware: the green walk is the configured BadgeDays consecutive days.
    public static string BadgeText(BadgeResult badge, JournalRules rules, FinesRecord? fines = null, bool isWaiting = false) {
        // Every green, waiting and mode sentence reads this one value, so changing the rules
        // changes the wording everywhere at once.
        int walk = rules.HoursOfService.BadgeDays;
        if (badge.IsGreen) return $"Livre vert : journal propre depuis {walk} jours.";
        string state = isWaiting ? "Livre en attente" : "Livre rouge";
        string text = state + " : " + string.Join(", ", badge.Reasons.Select(reason => BadgeReasonText(reason, fines))) + ".";
        // The reason clause is added only when FinesOff is among the reasons. A missing fines
        // record counts as Unknown, so the clause never claims the fines are off without a reading
        // that says so.
        if (badge.Reasons.Contains(BadgeReason.FinesOff)) text += " " + DutyFinesWhy(fines?.State ?? FinesState.Unknown);
        // The waiting date is added only when the fines are known to be on and have a start date.
        // Any other state leaves the red line without a date instead of inventing one.
        if (badge.Reasons.Contains(BadgeReason.FinesTooRecent) && fines is { State: FinesState.On, Since: { } since })
            text += " " + DutyFinesWaiting(since, walk);
        if (badge.Reasons.Contains(BadgeReason.ModeTooRecent))
            text += $" Le livre devient vert après {walk} jours de suite avec le mode Logbook activé.";
        return text;
    }

    // Owns both words of its own clause, so callers never join it
    // by hand. An undecided reading never says "off".
    public static string DutyFinesWhy(FinesState state) =>
        state == FinesState.Off ? DutyFinesOffWhy : DutyFinesUnknownWhy;

    // Both words of the clause in one place, so the reasoning is never
    // retyped by a caller: the enabling date itself is the first walk day.
    public static string DutyFinesWaiting(DateTimeOffset since, int badgeDays) =>
        string.Create(CultureInfo.GetCultureInfo("fr-CA"), $"Amendes du jeu activées depuis le {since.ToLocalTime():d MMMM 'à' HH:mm} : le livre peut devenir vert à partir du {since.AddDays(badgeDays).ToLocalTime():d MMMM 'à' HH:mm} ({badgeDays} jours de suite avec les amendes activées).");

    /// <summary>
    /// Only 1 takes "er". Every other rank takes "e", including 0 and negative ranks, so callers
    /// pass positive ranks only.
    /// </summary>
    public static string EventPlace(int rank) =>
        rank == 1 ? "1er" : $"{rank}e";

    // Alone, the two halves of the standing line: someone who has not
    // driven has no rank, and must never read as first.
    public static string EventDetail(double km, int deliveries) =>
        string.Create(CultureInfo.GetCultureInfo("fr-CA"), $"{km:0.0} km · {deliveries} {(deliveries > 1 ? "livraisons" : "livraison")}");

    // No rank is not a place: a member who has not driven must never read as
    // first.
    public static string EventYourPlace(MyEventStanding mine) =>
        mine.Rank is { } rank ? $"Ta place : {EventPlace(rank)} · {EventDetail(mine.Km, mine.Deliveries)}" : EventNoDeliveryYet;

    /// <summary>
    /// An unknown phase gives an empty string, so the line simply disappears.
    /// </summary>
    public static string EventPhaseLine(string phase, TimeSpan untilNext) => phase switch {
        "announce" => EventStartsIn(untilNext),
        "live" => "Se termine dans " + EventDuration(untilNext),
        "closing" => "Terminé. Résultats finaux dans " + EventDuration(untilNext) + " : les dernières parties se règlent.",
        "final" => "Terminé. Voici les résultats finaux.",
        _ => string.Empty
    };

    /// <summary>
    /// The days are truncated, not rounded. A span of 1 day 23 h 59 min reads "1 j 23 h 59 min",
    /// and 23 h 59 min reads "23 h 59 min".
    /// </summary>
    public static string EventStartsIn(TimeSpan span) => span switch {
        var s when s < TimeSpan.FromMinutes(1) => "Commence dans moins d'une minute",
        var s when (int)s.TotalDays < 1 => "Commence dans " + (s.Hours < 1
            ? $"{s.Minutes} min"
            : $"{s.Hours} h {s.Minutes:00} min"),
        var s => $"Commence dans {(int)s.TotalDays} j {s.Hours:00} h {s.Minutes:00} min"
    };

    // Announced on the poster: when the event starts, on the game's own day clock, so
    // a player who is still idle reads the same starting time the event carries.
    // RewardRules.DayZone is the game's clock.
    public static string EventStartsOn(DateTimeOffset startsAt) {
        // The time is converted to the game's day zone, not the machine's local zone, so everyone
        // reads the same start. The weekday and month names come from tables indexed from zero, so
        // Sunday is 0 and January is Month - 1.
        var local = TimeZoneInfo.ConvertTime(startsAt, RewardRules.DayZone);
        // An hour with no minutes reads "20 h"; otherwise the minutes are padded, as in "20 h 05".
        string time = local.Minute == 0 ? $"{local.Hour} h" : $"{local.Hour} h {local.Minute:00}";
        return $"Départ : {FrenchWeekdays[(int)local.DayOfWeek]} {local.Day} {FrenchMonths[local.Month - 1]} à {time}";
    }

    // Event-length durations (the running timer, the live phase line).
    // Same two-unit rule as EventStartsIn: days and hours for the
    // whole event, hours and minutes for the last day.
    public static string EventDuration(TimeSpan span) => span switch {
        var s when s < TimeSpan.FromMinutes(1) => "moins d'une minute",
        var s when (int)s.TotalDays >= 1 => $"{(int)s.TotalDays} j {s.Hours} h",
        var s when s.Hours < 1 => $"{s.Minutes} min",
        var s => $"{s.Hours} h {s.Minutes:00} min"
    };

    /// <summary>
    /// The place comes from EventPlace, so prize lines and standings spell ranks the same way.
    /// </summary>
    public static string EventPrizeLine(int rank, string prize) {
        return $"{EventPlace(rank)} : {prize}";
    }

    // One place for tokens, so nothing hand-interpolates and a sentence
    // cannot ship with its placeholder unfilled.
    public static string Fill(string template, params (string Key, object Val)[] values) {
        string text = template;
        foreach (var (key, value) in values) {
            string token = "{" + key + "}";
            // Ordinal matching keeps the token lookup independent of culture. A misspelled key
            // fails loudly instead of being skipped without a word.
            if (!text.Contains(token, StringComparison.Ordinal))
                throw new InvalidOperationException("The text has no " + token + ": " + template);
            // Every occurrence of the token is replaced, and values are written with the invariant
            // culture, so 1234.5 reads "1234.5" whatever the machine's language is. A value that
            // itself contains another key's token can be filled again by a later pair, so the
            // order of the pairs matters.
            text = text.Replace(token, Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture), StringComparison.Ordinal);
        }
        // This runs after all the pairs, so a template whose token was never given throws here
        // instead of shipping with its braces. A key that is given but has no token throws
        // earlier, at the Contains check.
        var left = Placeholder.Match(text);
        if (left.Success) throw new InvalidOperationException(left.Value + " was not filled: " + template);
        return text;
    }

    // A count in words up to ten, in digits beyond.
    public static string CountWord(int count) => count switch {
        1 => "un", 2 => "deux", 3 => "trois", 4 => "quatre", 5 => "cinq",
        6 => "six", 7 => "sept", 8 => "huit", 9 => "neuf", 10 => "dix",
        _ => count.ToString(System.Globalization.CultureInfo.InvariantCulture)
    };

    // Shown the moment the browser opens: the wait is the player's, not the launcher's.
    public static string SteamSignInWait =>
        Fill("Termine sur la page de Steam, dans ton navigateur. Prends ton temps : {minutes} minutes.",
            ("minutes", 10));

    /// <summary>
    /// The ten minutes must stay equal to the wait announced in SteamSignInWait.
    /// </summary>
    public static string SteamSignInTimedOut =>
        Fill("Connexion Steam abandonnée : aucune réponse du navigateur après {minutes} minutes. Réessaie quand tu es prêt.",
            ("minutes", 10));

    /// <summary>
    /// This ninety-second interval is repeated in AutoRefreshServers, and the two hints must name
    /// the same number.
    /// </summary>
    public static string ServerRefreshNowHint =>
        Fill("Demander l'état des serveurs maintenant (sinon : toutes les {seconds} secondes)",
            ("seconds", 90));

    public static string AutoRefreshServers =>
        Fill("Actualiser les serveurs automatiquement (toutes les {seconds} secondes)",
            ("seconds", 90));

    // The company card's heading, with the member cap.
    public static string CompanyKicker(int maxMembers) =>
        Fill("COMPAGNIE  ·  {max} CAMIONNEURS AU PLUS, PATRON COMPRIS", ("max", maxMembers));

    // The promise of the company card, so the cap is named at each use.
    public static string CompanyPitch(int maxMembers) =>
        Fill("Un nom, un sigle, {count} camionneurs qui roulent ensemble : vos livraisons comptent pour l'équipe, et la compagnie a sa place au classement des compagnies.", ("count", CountWord(maxMembers)));

    // The company tab's toggle hint, so the cap names with the card's count.
    public static string CompanyTabHint(int maxMembers) =>
        Fill("{count} camionneurs", ("count", CountWord(maxMembers)));

    // The refusal of the company card, so the cap names with the card's count.
    public static string CompanyFullRefusal(int maxMembers) =>
        Fill("La compagnie est pleine : {max} camionneurs au plus, patron compris.", ("max", maxMembers));

    // The streamer contract line, with its length in days.
    public static string StreamerContractLine(int days) =>
        Fill("Son contrat de {days} jours commence aujourd'hui.", ("days", days));

    // What became of a file the launcher could not read, in plain words, or nothing
    // when nothing needs saying: what happened and where the old file is.
    public static string JournalKept(FileRead read) => read.Outcome switch {
        FileReadOutcome.Locked => "Ton logbook n'a pas pu être lu : un autre programme le bloque (un antivirus ou OneDrive, par exemple). Il est intact dans " + read.KeptAt + ". Le logbook reprend tout seul dès qu'il se libère, sinon redémarre le lanceur.",
        FileReadOutcome.SetAside => "Ton logbook était illisible : il est mis de côté dans " + read.KeptAt + " et un nouveau logbook commence.",
        FileReadOutcome.Newer => "Ton logbook vient d'une version plus récente du lanceur : il reste intact dans " + read.KeptAt + ", mais cette version-ci ne peut pas le lire. Mets le lanceur à jour pour le retrouver.",
        _ => null
    };

    // The same, for the settings file; its Newer wording says *its* settings.
    public static string SettingsKept(FileRead read) => read.Outcome switch {
        FileReadOutcome.Locked => "Tes réglages n'ont pas pu être lus : un autre programme les bloque (un antivirus ou OneDrive, par exemple). Ils sont intacts dans " + read.KeptAt + ". Rien ne sera enregistré avant le prochain démarrage du lanceur.",
        FileReadOutcome.SetAside => "Tes réglages étaient illisibles : ils sont mis de côté dans " + read.KeptAt + " et le lanceur repart avec les réglages de base.",
        FileReadOutcome.Newer => "Tes réglages viennent d'une version plus récente du lanceur : ils restent intacts dans " + read.KeptAt + " et cette version-ci n'y touchera pas. Mets le lanceur à jour.",
        _ => null
    };

    // What the files in the Backups folder are, in plain words, with the game folder each belongs to.
    public static string BackupsOrigin(string gameFolder) =>
        "Copies de sécurité faites par le lanceur Overdrive avant de changer les fichiers de réglages de ce dossier du jeu :\r\n" + gameFolder + "\r\n" +
        "\r\n" +
        "*.overdrive-avant : tes réglages avant le premier changement de la fenêtre Expérience de conduite.\r\n" +
        "*.overdrive-echelle : ton échelle avant « Régler l'échelle exacte ».\r\n" +
        "*.overdrive-dorlavan : tes réglages avant le premier « Aligner sur le serveur » (Réglages du dorlavan).\r\n" +
        "*.ecrit.json : ce que le lanceur a écrit depuis cette copie (« Restaurer » ne remet que ces valeurs-là).\r\n" +
        "*.bak : une copie avant chaque correction d'un seul réglage.\r\n";

    // The period buttons on the Logbook summary, and the title of the period
    // being shown.
    public static string PeriodName(LedgerPeriod period) => period switch {
        LedgerPeriod.Week => "Semaine",
        LedgerPeriod.Month => "Mois",
        _ => "Carrière"
    };

    /// <summary>
    /// A null range, a Career period, or a period with no start all fall back to the whole career.
    /// Dates are shifted to the week rules' offset, so a week or month boundary is not moved by the
    /// machine's own zone.
    /// </summary>
    public static string PeriodTitle(LedgerRange? range, WeekRules week) => range?.Period switch {
        LedgerPeriod.Week when range.Start is { } start => string.Create(French, $"Semaine du {start.ToOffset(week.Offset):d MMMM}"),
        LedgerPeriod.Month when range.Start is { } start => Capitalised(string.Create(French, $"{start.ToOffset(week.Offset):MMMM yyyy}")),
        _ => "Toute la carrière"
    };

    // One label under a bar of the chart, without the year.
    public static string PeriodTick(DateTimeOffset start, LedgerPeriod period, WeekRules week) =>
        period == LedgerPeriod.Month
            ? string.Create(French, $"{start.ToOffset(week.Offset):MMM}")
            : string.Create(French, $"{start.ToOffset(week.Offset):d MMM}");

    /// <summary>
    /// Any kind not listed here falls into "Autres charges", which matches the catch-all note in
    /// ExpenseNote.
    /// </summary>
    public static string ExpenseName(ExpenseKind kind) => kind switch {
        ExpenseKind.Fines => "Amendes du jeu",
        ExpenseKind.Tolls => "Péages",
        ExpenseKind.Crossings => "Traversiers et trains",
        ExpenseKind.Penalties => "Pénalités d'annulation",
        _ => "Autres charges"
    };

    // A short note on where each kind of charge comes from.
    public static string ExpenseNote(ExpenseKind kind) => kind switch {
        ExpenseKind.Fines => "annoncées par le jeu",
        ExpenseKind.Tolls => "annoncés par le jeu",
        ExpenseKind.Crossings => "annoncés par le jeu",
        ExpenseKind.Penalties => "contrats annulés",
        _ => "carburant, réparations, achats, salaires, prêts : la baisse du solde que rien d'autre n'explique"
    };

    // The market the game announced, in the player's words. The source strings
    // stay in English because they are the game's own tokens; this is the one
    // place a new one is taught to speak. A market we do not know yet shows its
    // own token, so a new game version never prints "—".
    public static string MarketName(string market) => market switch {
        "freight_market" => "Marché du fret",
        "cargo_market" => "Marché des cargaisons",
        "quick_job" => "Contrat rapide",
        "external_contracts" => "Contrats externes",
        "external_market" => "Marché externe",
        "" => "Type inconnu",
        _ => market
    };

    // Dashes: "we do not know" is this dash, spelled once.
    public static string FormatPerKm(double? money) => money is { } value ? $"{value.ToString("N2", French)} $/km" : "—";

    /// <summary>
    /// A per-hour rate is a whole amount, so it is shown with no decimals, while the per-km rates
    /// keep two.
    /// </summary>
    public static string FormatPerHour(long? money) => money is { } value ? $"{value.ToString("N0", French)} $/h" : "—";

    /// <summary>
    /// A null value shows the same dash as the other rate formats.
    /// </summary>
    public static string FormatPerTonneKm(double? money) => money is { } value ? $"{value.ToString("N2", French)} $/t·km" : "—";

    // A margin as a rounded percentage: 0.51 reads "51 %".
    public static string FormatMargin(double? margin) => margin is { } value ? $"{(value * 100).ToString("0", French)} %" : "—";

    // A rounded percentage of a whole, for the fleet page's share lines ("71 % des
    // pleins", "64 % du bénéfice").
    public static string FormatShareOf(int percent) => $"{percent} %";

    // A readable amount with K and M suffixes, for the leaderboard bars.
    public static string FormatMoneyCompact(double amount) {
        // The thresholds are checked on the absolute value, so losses take the same suffixes as
        // gains; for example −25 000 reads "-25 k$". Between 1 000 and 9 999 one decimal is kept
        // (2 500 reads "2,5 k$"); from 10 000 up it is dropped.
        var abs = Math.Abs(amount);
        return abs >= 1_000_000 ? $"{(amount / 1_000_000).ToString("0.#", French)} M$"
            : abs >= 10_000 ? $"{(amount / 1_000).ToString("0", French)} k$"
            : abs >= 1_000 ? $"{(amount / 1_000).ToString("0.#", French)} k$"
            : $"{amount.ToString("0", French)} $";
    }

    // A charge is an outgoing amount, shown with a minus sign. Zero is not a
    // charge and stays an ordinary amount.
    public static string FormatCharge(long amount) => amount == 0 ? FormatMoney(0) : "−" + FormatMoney(amount);

    // "1 voyage" / "3 voyages", for the leaderboard's live-count line.
    public static string TripCount(int trips) => trips switch {
        0 => "aucun voyage",
        1 => "1 voyage",
        _ => $"{trips} voyages"
    };

    // The leaderboard's per-member cells: nothing means no cell, so a member
    // without fines gets an empty column instead of a "0".
    public static string FineCount(int count) => count switch {
        0 => string.Empty,
        1 => "1 amende",
        _ => $"{count} amendes"
    };

    /// <summary>
    /// The since date is converted to the machine's local zone, unlike the ledger's period titles,
    /// which use the week offset.
    /// </summary>
    public static string LedgerSinceNote(DateTimeOffset since) =>
        string.Create(French, $"Comptes complets depuis le {since.ToLocalTime():d MMMM yyyy} : avant la version 0.6.5, le Logbook ne gardait que ses derniers mouvements.");

    /// <summary>
    /// The price is printed with two decimals in French formatting, and the source text is inserted
    /// as is, so it must read as a sentence on its own.
    /// </summary>
    public static string FuelEstimateNote(FuelRules fuel) =>
        string.Create(French, $"Estimé : litres ajoutés × {fuel.EstimatedPricePerLitre:N2} $/L. {fuel.Source}. Le jeu n'annonce que les litres, jamais le prix payé.");

    // The fuel line of a period: no refuel, an estimate counted in the charges,
    // or an estimate whose real amount is already in the other charges.
    public static string FuelLine(double litres, long estimate, bool isInOtherCharges)
    {
        // Zero or negative litres mean no refuel, and then the estimate is ignored even if it is
        // non-zero.
        if (litres <= 0)
            return "Aucun plein sur la période.";
        // Whether the estimate is counted in the charges or already included in « Autres charges
        // », the same litres and estimate are shown, so only the explanation changes.
        if (!isInOtherCharges)
            return FormatLitres(litres) + " ajoutés sur la période, environ " + FormatMoney(estimate) + " (estimé), compté dans les charges.";
        return FormatLitres(litres) + " ajoutés sur la période, environ " + FormatMoney(estimate) + " (estimé). Le vrai montant payé est déjà dans « Autres charges », lu dans ta sauvegarde.";
    }
}
