/*
 * Turns ranking, season, reward and Discord-linking data into the sentences players read. The text
 * is mostly French; methods that take an en flag build English text and hand back to the French
 * overload when the flag is false. Most methods switch on short string codes from the server
 * (verification state, reason, refusal, draw outcome), and each switch ends in a catch-all so an
 * unknown or null code still gives readable text. Numbers come from the rules and season data
 * passed in and are formatted through shared helpers such as FormatDay, FormatPlay, Fill and
 * RewardRules.PercentText.
 */
using System.Globalization;
using EvsaNex.Core.Community;
using EvsaNex.Core.Community.Cards;
using EvsaNex.Core.Community.Rankings;
using EvsaNex.Core.Journal;

namespace EvsaNex.Core.Localization;

/// <summary>
/// The sentences the players read, in French and in English.
/// </summary>
public static partial class Messages
{
    // The answer to "where do I stand" — one card a player reports instead of
    // reconstructing (status, dates, reason) from the server text.
    public static string RankingVerification(RankingView standing, bool en)
    {
        // French goes to the one-argument overload, which has the same arms, so a new verification
        // state has to be added to both switches.
        if (!en) return RankingVerification(standing);
        // A "verified" board without a VerifiedSince date drops the date. A "lost" board without
        // LostAt shows a dash. Any other value, null included, asks the sign-up question, which
        // stays quoted in French inside the English sentence.
        return standing.Verification switch
        {
            "verified" => standing.VerifiedSince is { } since ? $"Verified board since {FormatDay(since, en)}." : "Verified board.",
            "unverified" => "Unverified board: you kept your save (always welcome).",
            "lost" => $"Unverified board since {(standing.LostAt is { } lost ? FormatDay(lost, en) : "—")}: {VerificationReasonEn(standing.LostReason)}.",
            _ => "Answer the question « As-tu gardé ta sauvegarde ? » to choose your board.",
        };
    }

    /// <summary>
    /// English wording for the lost-board reason codes. It mirrors VerificationReason key for key.
    /// An unknown code, or a null one, falls to the generic mismatch phrase instead of failing.
    /// </summary>
    public static string VerificationReasonEn(string reason) => reason switch
    {
        "paid_over_offered" => "a delivery paid more than its contract offered",
        "pay_ceiling" => "a contract offered more than the game's economy allows",
        "odometer" => "more km delivered than your odometer drove",
        "time_scale" => "the game's time ran faster than the game allows",
        "xp_level" => "more experience than a new career can earn",
        "staff" => "removed by the staff",
        "career_not_new" => "your new save does not look like a fresh start (this profile already had too much experience before your answer). If this is a mistake, ask the staff",
        "start_job_too_long" => "your first contract was longer than the game allows a starting career. If this is a mistake, ask the staff",
        "save_switch" => "the game time of your main profile went back: another save was loaded. Your driving category does not change",
        _ => "a measurement did not match",
    };

    /// <summary>
    /// French counterpart of the English verification line, with the same fallbacks: no date for a
    /// verified board without VerifiedSince, and a dash for a lost board without LostAt.
    /// </summary>
    public static string RankingVerification(RankingView standing) => standing.Verification switch
    {
        "verified" => standing.VerifiedSince is { } since ? $"Classement vérifié depuis le {FormatDay(since)}." : "Classement vérifié.",
        "unverified" => "Classement non vérifié : tu as gardé ta sauvegarde (toujours le bienvenu).",
        "lost" => $"Classement non vérifié depuis le {(standing.LostAt is { } lost ? FormatDay(lost) : "—")} : {VerificationReason(standing.LostReason)}.",
        _ => "Réponds à la question « As-tu gardé ta sauvegarde ? » pour choisir ton classement.",
    };

    /// <summary>
    /// French reason texts, keyed exactly like VerificationReasonEn. Every sentence is written to
    /// follow a colon and take the final period added by the caller.
    /// </summary>
    public static string VerificationReason(string reason) => reason switch
    {
        "paid_over_offered" => "une livraison a payé plus que ce que son contrat offrait",
        "pay_ceiling" => "un contrat offrait plus que ce que l'économie du jeu permet",
        "odometer" => "plus de km livrés que ton compteur en a roulé",
        "time_scale" => "le temps du jeu a filé plus vite que le jeu le permet",
        "xp_level" => "plus d'expérience qu'une carrière neuve peut en gagner",
        "staff" => "retiré par le staff",
        "career_not_new" => "ta nouvelle sauvegarde ne ressemble pas à un départ à zéro (ce profil avait déjà trop d'expérience avant ta réponse). Si c'est une erreur, demande au staff",
        "start_job_too_long" => "ton premier contrat était plus long que ce que le jeu permet à une carrière qui commence. Si c'est une erreur, demande au staff",
        "save_switch" => "le temps du jeu de ton profil principal a reculé : une autre sauvegarde a été chargée. Ta catégorie de conduite ne change pas",
        _ => "une mesure ne concordait pas",
    };

    /// <summary>
    /// The checks run in a fixed order. Shown wins whatever Fines says. Next comes "on" with a
    /// known ShownFrom. Every other value that is not "off" counts as unknown, and this includes
    /// "on" without a ShownFrom, null and any new word. Only an explicit "off" reaches the paused
    /// notice.
    /// </summary>
    public static string RankingFines(RankingView standing, bool en)
    {
        if (en)
        {
            if (standing.Shown) return "Game fines on: you are in the rankings.";

            // The delay in parentheses appears only when MainProfile is null. With a main profile,
            // the sentence gives just the date.
            if (standing.Fines == "on" &&
                    standing.ShownFrom.HasValue)
                return standing.MainProfile == null
                    ? $"Game fines on: you will be ranked from {FormatDay(standing.ShownFrom.Value, en)} ({RankingDuration(ChangeDelayHoursOf(standing), en)} later)."
                    : $"Game fines on: you will be ranked from {FormatDay(standing.ShownFrom.Value, en)}.";

            // Any value that is not "off" lands here, so a new fines state reads as unknown rather
            // than as paused.
            if (standing.Fines != "off")
                return "Game fines: state unknown for now. You will be ranked when the launcher sees them on during a game.";

            return "Game fines off: your Logbook, your points licence, your place in the " +
            "rankings and your rewards are paused. Turn the fines back on in the game's " +
            "options: you get them back " + RankingDuration(ChangeDelayHoursOf(standing), en) + " later.";
        }

        // French keeps the same order of checks, with the unknown and paused texts taken from
        // RankingFinesUnknown and FinesOffNotice.
        return RankingFines(standing);
    }

    public static string RankingFines(RankingView standing)
    {
        if (standing.Shown) return "Amendes du jeu activées : tu es au classement.";

        if (standing.Fines == "on" && standing.ShownFrom.HasValue)
            return standing.MainProfile == null
                ? $"Amendes du jeu activées : tu seras classé à partir du {FormatDay(standing.ShownFrom.Value)} ({RankingDuration(ChangeDelayHoursOf(standing))} après)."
                : $"Amendes du jeu activées : tu seras classé à partir du {FormatDay(standing.ShownFrom.Value)}.";

        // An "on" state without a ShownFrom date also ends here.
        if (standing.Fines != "off") return RankingFinesUnknown;

        return FinesOffNotice(ChangeDelayHoursOf(standing));
    }

    // Speaks the ranking card's own vocabulary. A word the catalogue does not know reads
    // as not yet ranked.
    public static string RankingCategoryShort(string word) => RankingCategory.Parse(word) is { } category
        ? ExperienceName(category.Experience) + " · " + (category.NonSync ? "non synchro" : "synchro")
        : RankingNoCategory;

    // A known badge names itself; a badge this client does not know names nothing.
    public static string PermitMark(string badge) => badge switch
    {
        "ok" => "✅",
        "suspended" => "❌",
        _ => string.Empty,
    };

    /// <summary>
    /// A verified board uses the shared EventVerifiedMark. Only the other side has its own literal.
    /// </summary>
    public static string RankingSide(bool verified) => verified ? EventVerifiedMark : "non vérifié";

    public static string BoardLineMarks(BoardEntry entry)
    {
        // Returns null, not an empty string, when the entry has no category, no verification and
        // no Logbook colour, so the caller can leave out the marks line entirely.
        if (entry.Category == null && entry.Verified == null && entry.Logbook == null) return null;
        var marks = new List<string>();
        // The category part is added whenever Verified is set, even when Category is null. The
        // null is passed to RankingCategoryShort unchanged.
        if (entry.Category != null || entry.Verified != null) marks.Add(RankingCategoryShort(entry.Category));
        if (entry.Verified is { } verified) marks.Add(RankingSide(verified));
        // Only the three known colours add a mark; any other Logbook value adds nothing. For
        // example, a parsed category, Verified true and "red" join into three parts separated by "
        // ·  ".
        if (entry.Logbook == "green") marks.Add("livre vert");
        else if (entry.Logbook == "orange") marks.Add("livre orange");
        else if (entry.Logbook == "red") marks.Add("livre rouge");
        return string.Join("  ·  ", marks);
    }

    public static string RankingFilterName(BoardFilter filter)
    {
        // A null category means the filter covers every category.
        var category = filter.Category == null ? "toutes les catégories" : RankingCategoryName(filter.Category);
        // Verified is a string filter. Only "yes" and "no" add a side; any other value leaves it
        // empty, and the return then drops the comma.
        var verified = filter.Verified switch
        {
            "yes" => RankingSide(true),
            "no" => RankingSide(false),
            _ => string.Empty,
        };
        return verified.Length == 0 ? category : $"{category}, {verified}";
    }

    // When nobody is in the player's own board this week, the page shows all the drivers.
    public static string RankingWidened(BoardFilter own) =>
        $"Personne encore dans ton classement cette semaine ({RankingFilterName(own)}) : voici tous les camionneurs. Touche une catégorie pour filtrer.";

    public static string RankingWidened(BoardFilter own, bool en)
    {
        // French keeps the one-argument text, which builds its filter name through
        // RankingFilterName.
        if (!en) return RankingWidened(own);
        // English names the category through the en overload of RankingCategoryName.
        var category = own.Category == null ? "all categories" : RankingCategoryName(own.Category, en);
        // The English side words are written here instead of coming from RankingSide, so they
        // never use EventVerifiedMark.
        var verified = own.Verified switch
        {
            "yes" => $"{category}, verified",
            "no" => $"{category}, unverified",
            _ => category,
        };
        return $"Nobody in your board yet this week ({verified}): here are all the drivers. Pick a category to filter.";
    }

    /// <summary>
    /// The hint names the two controls through the same RankingAllCategories and RankingBothBoards
    /// constants that label them, so it matches the page.
    /// </summary>
    public static string RankingBoardEmptyText(BoardFilter filter) =>
        $"Aucune livraison comptée cette semaine en {RankingFilterName(filter)}. "
        + $"Touche « {RankingAllCategories} » et « {RankingBothBoards} » pour voir tout le monde.";

    // The rankings have their own page; the home keeps a shortcut to it.
    public static string RankingsShortcutKicker(bool en) => en ? "RANKINGS" : FreshStartKicker;
    public static string RankingsShortcutTitle(bool en) => en ? "THE RANKINGS HAVE THEIR OWN PAGE" : "LES CLASSEMENTS ONT LEUR PROPRE PAGE";
    public static string RankingsShortcutText(bool en) => en
        ? "The week, the month and the seasons, the podiums and the little marks of the Logbook and the permit, on a full page."
        : "La semaine, le mois et les saisons, les podiums et les petites pastilles du Logbook et du permis, sur une page pleine grandeur.";
    public static string RankingsShortcutButton(bool en) => en ? "Open the rankings" : "Ouvrir les classements";
    /// <summary>
    /// The page text object only carries the language flag and the facts; the wording is built
    /// inside RankingsText.
    /// </summary>
    public static RankingsText RankingsPageText(bool en, RankingsFacts facts) => new(en, facts);

    // The page's numbers come from the rules the app is loaded with, including its own
    // fallbacks, so the prose below cannot drift from what the server decides.
    public static RankingsFacts RankingsFactsOf(JournalRules rules, WeekHighlights week, SeasonsView seasons) => new(
        BookHours: rules.HoursOfService.BadgeDays * 24,
        PermitThreshold: rules.Saaq.Threshold,
        WeekMinimumKm: week?.MinimumKm,
        NeedsGreenBook: week?.NeedsGreenBook ?? seasons?.NeedsGreenBook ?? true,
        SeasonMinimumKm: seasons?.MinimumKm);

    /// <summary>
    /// The qualifying time comes from the caller as seconds and is shown in hours and minutes.
    /// </summary>
    public static string RewardsRuleLine(int qualifyingSeconds) =>
        $"{FormatPlay(qualifyingSeconds)} à rouler sur le serveur Overdrive dans ta journée (minuit à minuit, heure du Québec) ouvrent ton bonbon et ton essai de caviar.";

    public static string RewardsOpenVersusRolled(int openSeconds, int rolledSeconds) =>
        $"Aujourd'hui sur ce PC : jeu ouvert {FormatPlay(openSeconds)}, roulé {FormatPlay(rolledSeconds)}. Seul le temps à rouler sur le serveur Overdrive compte (le menu, la pause et le camion stationné, non).";

    /// <summary>
    /// The three rates arrive in parts per million and are turned into percentages before Fill puts
    /// them into the named placeholders.
    /// </summary>
    public static string RewardsStreakRule(RewardRulesView rules) => Fill(
        "{base} le premier jour, + {step} point par jour de suite, jusqu'à {cap}. Un jour manqué ou une victoire : retour à {base}.",
        ("base", RewardRules.PercentText(rules.CandyBasePpm)),
        ("step", RewardRules.PercentNumber(rules.CandyStepPpm)),
        ("cap", RewardRules.PercentText(rules.CandyCapPpm)));

    /// <summary>
    /// The progress line shows until the seconds reach the threshold; an equal count already reads
    /// as open.
    /// </summary>
    public static string RewardsPlayLine(int seconds, int qualifying)
    {
        // For example, 1800 of 3600 seconds reads "30 min sur 1 h 00", because FormatPlay switches
        // to hours from 3600 seconds and cuts off leftover seconds.
        if (seconds < qualifying) return $"{FormatPlay(seconds)} sur {FormatPlay(qualifying)} à rouler aujourd'hui sur le serveur Overdrive";
        return $"{FormatPlay(seconds)} à rouler aujourd'hui : c'est ouvert!";
    }

    // Hours and minutes, never seconds.
    public static string FormatPlay(int seconds) => seconds < 3600
        ? $"{seconds / 60} min"
        : $"{seconds / 3600} h {seconds % 3600 / 60:00}";

    // rules give the waiting periods; without them the fallback rules speak.
    public static string RewardsReason(string reason, RewardRulesView rules = null) => reason switch
    {
        "started" or "too_soon" => null,
        "paused" => "Ton jeu est en pause : le temps ne compte pas.",
        "not_moving" => "Ton camion est arrêté : seul le temps à rouler compte.",
        "not_on_server" => "Tu n'es pas sur le serveur Overdrive : ce temps-là ne compte pas.",
        "name_shared" => Fill(
            "Un autre joueur a le même nom que toi : ce temps-là ne compte pour personne. Un nom Steam unique règle ça ({days} jours après le changement).",
            ("days", (rules ?? RewardRulesView.Fallback).NameStableDays)),
        "implausible" => "Le compteur du camion a fait un saut (sauvegarde rechargée?) : on repart à zéro pour cette minute.",
        "account_too_new" => Fill(
            "Ton compte est nouveau : ton temps commence à compter {days} jours après ta première connexion.",
            ("days", (rules ?? RewardRulesView.Fallback).NewAccountDays)),
        "name_too_new" => Fill(
            "Ton nom Steam a changé il y a moins de {days} jours : ton temps recommence à compter après {days} jours.",
            ("days", (rules ?? RewardRulesView.Fallback).NameStableDays)),
        "fines_off" => "Les amendes du jeu sont coupées : ton temps ne compte pas pour les récompenses.",
        "fines_waiting" => "Les amendes du jeu viennent d'être remises : ton temps recommence à compter après le délai.",
        _ => null,
    };

    /// <summary>
    /// A streak of 1, 0 or less all read as the first day; only 2 and more show a count.
    /// </summary>
    public static string RewardsStreak(int streak) => streak > 1 ? $"Série : {streak} jours de suite" : "Série : 1er jour";
    /// <summary>
    /// The chance is stored in parts per million and shown as a percentage.
    /// </summary>
    public static string RewardsChance(int ppm) => "Chance du jour : " + RewardRules.PercentText(ppm);

    /// <summary>
    /// Zero or negative time left reads as a new day. Hours come from the truncated TotalHours, so
    /// 26 hours and 5 minutes shows "26 h 05" and not the day-wrapped Hours.
    /// </summary>
    public static string RewardsDayEnds(TimeSpan left) => left > TimeSpan.Zero
        ? $"Nouvelle journée à minuit (heure du Québec), dans {(int)left.TotalHours} h {left.Minutes:00}"
        : "Nouvelle journée!";

    /// <summary>
    /// The zero-stock sentence is also the refusal text for "no_stock", so both places tell the
    /// player the streak is kept.
    /// </summary>
    public static string RewardsStock(int count) => count switch
    {
        0 => "Plus de clé en jeu pour l'instant : les tirages attendent. Ta série ne se perd pas.",
        1 => "1 clé de jeu à gagner",
        _ => $"{count} clés de jeu à gagner",
    };

    /// <summary>
    /// One daily try whose chance, given in parts per million, is shown as a percentage.
    /// </summary>
    public static string CaviarRule(RewardRulesView rules) => Fill(
        "Un essai par jour, gagnant ou pas. Chance : {caviar}.",
        ("caviar", RewardRules.PercentText(rules.CaviarPpm)));

    /// <summary>
    /// The arms are tested in order. A win whose prize review is "void" falls to the cancelled
    /// line. A null Prize is not "void", so it still counts as a win and names the game as "un
    /// jeu". Every outcome other than win or no_stock reads as a loss, with its own text for caviar
    /// draws.
    /// </summary>
    public static string DrawResult(RewardDrawView draw) => draw.Outcome switch
    {
        "win" when draw.Prize?.Review != "void" =>
            "TU AS GAGNÉ! Une clé de jeu : " + (draw.Prize?.GameName ?? "un jeu"),
        "win" => "Gain annulé après vérification.",
        "no_stock" => "Gagné… mais la dernière clé vient de partir. Désolé!",
        _ when draw.Kind == "caviar" => "Pas de caviar cette fois-ci. Retente demain!",
        _ => "Pas de chance cette fois-ci. Ta série continue demain!",
    };

    // The draw's numbers, so the player can check it.
    public static string DrawCheck(RewardDrawView draw) => $"Tirage n° {draw.Seq} · ton résultat : {draw.RollPpm:000000} (gagnant sous {draw.ChancePpm:000000}) · empreinte du jour {draw.Commitment[..12]}…";

    /// <summary>
    /// Without a release time, the held message gives no deadline; this is also the form used for
    /// the "prize_on_hold" refusal. With one, the time is converted to the machine's local zone,
    /// and the escaped colon keeps the culture's time separator out of the output.
    /// </summary>
    public static string PrizeHeld(DateTimeOffset? releaseAt) => releaseAt is not { } at
        ? "Gain en vérification : le staff jette un œil avant de te remettre ta clé."
        : $"Gain en vérification : le staff jette un œil avant de te remettre ta clé. Elle arrive au plus tard le {at.ToLocalTime():yyyy-MM-dd} vers {at.ToLocalTime():HH\\:mm}.";

    // The lines of the Discord linking dialog.
    public static string DiscordCodeLine(string code) => "Ton code : " + code;
    /// <summary>
    /// minutes only feeds the displayed number; the end time comes from expires, converted to local
    /// time and formatted invariantly as hours and minutes.
    /// </summary>
    public static string DiscordCodeExpires(DateTimeOffset expires, int minutes = 10) => Fill(
        "Ce code marche une fois, pendant {minutes} minutes (jusqu'à {until}).",
        ("minutes", minutes),
        ("until", expires.ToLocalTime().ToString(@"HH\:mm", CultureInfo.InvariantCulture)));

    /// <summary>
    /// Maps a server refusal code to a sentence. Several codes reuse texts shown elsewhere so both
    /// places read the same. An unknown code gets a generic retry message instead of the raw code.
    /// </summary>
    public static string RewardsRefusal(string code) => code switch
    {
        "not_qualified" => "Pas encore assez de temps à rouler aujourd'hui.",
        "already_opened" => CandyOpened,
        "already_tried" => CaviarTried,
        "no_stock" => RewardsStock(0),
        "discord_required" => DiscordNeeded,
        "discord_role_required" => DiscordRoleNeeded,
        "device_already_won" => "Un autre compte a déjà gagné sur ce PC aujourd'hui : une victoire par PC et par jour.",
        "rewards_consent_required" => "Accepte d'abord le texte des récompenses.",
        "eligibility_required" => "Coche d'abord la case : 16 ans ou plus, au Canada.",
        "prize_on_hold" => PrizeHeld(null),
        "prize_void" => PrizeVoid,
        "wrong_answer" => PrizeWrongAnswer,
        "question_required" => "Demande d'abord la question.",
        "prize_not_found" => "Ce gain n'est plus disponible.",
        "rewards_closed" => RewardsClosed,
        "banned" => "Ton compte est suspendu : pas de récompenses.",
        "too_fast" => "Doucement! Réessaie dans une minute.",
        "launcher_update_required" => RewardsNeedsLauncherUpdate,
        "fines_off" => "Récompenses en pause : les amendes du jeu sont coupées. Remets-les dans les options du jeu.",
        "fines_waiting" => "Récompenses en pause : les amendes du jeu viennent d'être remises. Elles reviennent après le délai.",
        _ => "Le serveur a refusé, réessaie plus tard.",
    };

    // The chip changes with the holiday; while the day's candy is not ready, it shows the
    // time rolled so far.
    public static string RewardsChip(RewardsMe me, bool halloween) =>
        me is not { Enabled: true } ? halloween ? "Cadeau d'Halloween" : "Bonbon du jour"
        : me.Candy?.State == "ready" ? halloween ? "Ton cadeau t'attend!" : "Ton bonbon t'attend!"
        : FormatPlay(Math.Min(me.TodaySeconds, me.QualifyingSeconds)) + " / " + FormatPlay(me.QualifyingSeconds);
    public static int RoadGagLineMaxLength => 60;

    // The monthly season's card.
    public static string SeasonKicker(bool en) => en ? "THIS MONTH'S SEASON" : "LA SAISON DU MOIS";
    /// <summary>
    /// Label pairs for the season card, chosen by the en flag.
    /// </summary>
    public static string SeasonPastChips(bool en) => en ? "Past seasons" : "Saisons passées";
    public static string SeasonEmpty(bool en) => en ? "Nobody on the podium of these filters for this season yet." : "Personne sur le podium de ces filtres pour cette saison.";
    public static string SeasonUnavailable(bool en) => en ? "The season could not be read. It comes back at the next refresh." : "La saison n'a pas pu être lue. Elle revient au prochain rafraîchissement.";

    // A season is named after its calendar month.
    public static string SeasonName(string label, bool en = false) => en ? $"{SeasonMonth(label, en)} season" : "Saison de " + SeasonMonth(label);

    /// <summary>
    /// The label must be exactly year, dash, two-digit month. English uses the English culture's
    /// month name, and French indexes FrenchMonths with Month minus one. A label that does not
    /// parse is returned as is.
    /// </summary>
    public static string SeasonMonth(string label, bool en = false) =>
        DateTime.TryParseExact(label, "yyyy-MM", CultureInfo.InvariantCulture, DateTimeStyles.None, out var month)
            ? en ? month.ToString("MMMM yyyy", English) : $"{FrenchMonths[month.Month - 1]} {month.Year}"
            : label;

    /// <summary>
    /// The checks run in order. Final wins first. Then an End already reached means the month is
    /// over but the podium is not final yet. Otherwise the season is still running.
    /// </summary>
    public static string SeasonStatus(SeasonInfo season, DateTimeOffset now, bool en = false)
    {
        if (season.Final) return en ? "Over: final podium." : "Terminée : podium final.";
        if (season.End <= now) return en ? "Over: the podium becomes final once the month's last deliveries are counted." : "Terminée : le podium devient final quand les dernières livraisons du mois sont comptées.";
        // End is treated as exclusive. Taking one tick off and converting to the day zone turns an
        // End at midnight on the first of a month into the last day of the month before, shown as
        // 23:59.
        var end = TimeZoneInfo.ConvertTime(season.End - TimeSpan.FromTicks(1), RewardRules.DayZone);
        return en
            ? string.Create(English, $"Under way until {end:MMMM} {end.Day} at 11:59 p.m. (Québec time). Provisional podium.")
            : $"En cours jusqu'au {end.Day} {FrenchMonths[end.Month - 1]} à 23 h 59 (heure du Québec). Podium provisoire.";
    }

    // The conditions are the server's own constants for this season, received with its data.
    public static string SeasonRule(SeasonPodiums season, bool en = false)
    {
        // Zero or a negative minimum means any single delivery qualifies. Otherwise the distance
        // is grouped with the culture's thousands separator for each language.
        var km = season.MinimumKm <= 0 ? en ? "at least one delivery in the month" : "au moins une livraison dans le mois" : en ? string.Create(English, $"at least {season.MinimumKm:N0} km delivered in the month") : string.Create(French, $"au moins {season.MinimumKm:N0} km livrés dans le mois");
        // The podium size and conditions come from the season data. The green Logbook clause
        // appears only when that season requires it.
        return en
            ? "The top " + season.PodiumSize + " of each category: " + km + ", a valid permit" + (season.NeedsGreenBook ? ", a green Logbook" : string.Empty) + ", the fewest offences per 1,000 km."
            : $"Les {season.PodiumSize} meilleurs de chaque catégorie : " + km + ", permis valide" + (season.NeedsGreenBook ? ", Logbook vert" : string.Empty) + ", le moins d'infractions aux 1 000 km.";
    }

    /// <summary>
    /// The title is French only and uses the plural side words, not RankingSide.
    /// </summary>
    public static string SeasonBoardTitle(SeasonPodium board) =>
        $"{RankingCategoryName(board.Category)} — {(board.Verified ? "vérifiés" : "non vérifiés")}";

    /// <summary>
    /// The company tag is added only when it is non-empty. Offences use at most two decimals in the
    /// French culture, so 1.50 shows as "1,5". The plural starts at 2, so 1.5 stays singular.
    /// </summary>
    public static string SeasonLine(HighlightEntry entry) =>
        string.Create(French, $"{entry.Rank}. {entry.Name}{(entry.CompanyTag is { Length: > 0 } tag ? $" [{tag}]" : string.Empty)} — {FormatKm(entry.DistanceKm)} · ")
        + string.Create(French, $"{entry.OffencesPer1000Km:0.##} infraction{(entry.OffencesPer1000Km >= 2 ? "s" : string.Empty)} aux 1 000 km");
}
