using System;
using System.Collections.Generic;
using System.Globalization;
using EvsaNex.Core.Community;
using EvsaNex.Core.Community.Cards;
using EvsaNex.Core.Community.Rankings;

namespace EvsaNex.Core.Localization;

/// <summary>
/// Every piece of text of the rankings panel, by language.
///
/// The account constants (how far back the driving logbook is read, what
/// keeps a license) arrive in <see cref="RankingsFacts"/>, and this class only
/// words them.
/// </summary>
public sealed class RankingsText
{
    private readonly bool _en;
    private readonly RankingsFacts _facts;

    public RankingsText(bool en, RankingsFacts facts)
    {
        _en = en;
        _facts = facts;
    }

    /// <summary>True when the labels are in English.</summary>
    public bool IsEnglish => _en;

    /// <summary>
    /// Picks the English or French text by the language fixed at construction; every label in the
    /// class goes through it.
    /// </summary>
    private string T(string fr, string en) => _en ? en : fr;
    /// <summary>
    /// Numbers and dates are formatted with the culture matching the chosen language, so thousands
    /// separators and month names follow it.
    /// </summary>
    private CultureInfo Culture => _en ? Messages.English : Messages.French;

    /// <summary>The link back to the launcher's main panel.</summary>
    public string Home => T("← Accueil", "← Home");

    /// <summary>The page title.</summary>
    public string Title => T("CLASSEMENTS", "RANKINGS");

    /// <summary>The week tab.</summary>
    public string TabWeek => T("SEMAINE", "WEEK");

    /// <summary>The past seasons tab.</summary>
    public string TabPast => T("SAISONS PASSÉES", "PAST SEASONS");

    /// <summary>The month tab, with its filter's season.</summary>
    public string TabMonth(string? seasonLabel) =>
        seasonLabel is null
            ? T("MOIS · SAISON", "MONTH · SEASON")
            : T("MOIS · SAISON ", "MONTH · ") + Messages.SeasonMonth(seasonLabel, _en).ToUpperInvariant() +
              (_en ? " SEASON" : string.Empty);

    /// <summary>The category filter's caption.</summary>
    public string CategoryCaption => T("CATÉGORIE", "CATEGORY");

    /// <summary>The board filter's caption.</summary>
    public string BoardCaption => T("CLASSEMENT", "BOARD");

    /// <summary>The open-your-own-card button.</summary>
    public string MyCard => T("MA FICHE", "MY CARD");

    /// <summary>The wildcard entry of both selectors above.</summary>
    public string AllCategories => T("Toutes", "All");

    /// <summary>The sides filter's wildcard entry.</summary>
    public string BothSides => T("Vérifiés et non vérifiés", "Verified and unverified");

    /// <summary>The verified-drivers-only sides entry.</summary>
    public string VerifiedOnly => T("Vérifiés", "Verified");

    /// <summary>The not-yet-verified sides entry.</summary>
    public string UnverifiedOnly => T("Non vérifiés", "Unverified");

    /// <summary>Marks the driver's own row in a list.</summary>
    public string You => T("TOI", "YOU");

    /// <summary>The card's close button.</summary>
    public string Close => T("Fermer", "Close");

    /// <summary>
    /// What a live game run says when it started before the launcher, so its
    /// deliveries do not count, and what to do about it.
    /// </summary>
    public string GameBeforeLauncher => T(
        "Cette partie du jeu a démarré avant le lanceur : ses livraisons ne comptent pas au classement. Ferme le jeu et relance-le avec le bouton JOUER du lanceur.",
        "This game run started before the launcher: its deliveries do not count for the rankings. Close the game and start it with the launcher's PLAY button.");

    /// <summary>
    /// A category’s word in a selector: the experience’s name and whether the
    /// truck synchronises with the road.
    /// </summary>
    public string CategoryShort(string word)
    {
        // A word that does not parse as a category is shown as "not ranked yet" instead of
        // failing.
        if (RankingCategory.Parse(word) is not { } category)
        {
            return T("pas encore classé", "not ranked yet");
        }

        // The experience name comes from a separate helper for each language, and the sync flag is
        // appended after a middle dot.
        return (_en ? Messages.ExperienceNameEn(category.Experience)
                     : Messages.ExperienceName(category.Experience)) +
               " · " + (category.NonSync
                   ? T("non synchro", "non-sync")
                   : T("synchro", "sync"));
    }

    /// <summary>Verified or not, as one label.</summary>
    public string Side(bool verified) => T(
        verified ? "vérifié" : "non vérifié",
        verified ? "verified" : "unverified");

    /// <summary>A board's title.</summary>
    public string ListTitle(RankingList list) => list switch
    {
        RankingList.Distance => T("Plus de kilomètres", "Most kilometres"),
        RankingList.Deliveries => T("Plus de livraisons", "Most deliveries"),
        RankingList.OnTime => T("Livraisons à l'heure", "Deliveries on time"),
        RankingList.Clean => T("Conduite la plus propre", "Cleanest driving"),
        RankingList.PermitKept => T("Permis le mieux gardé", "Best-kept licence"),
        RankingList.Revenue => T("Plus gros revenus", "Top earners"),
        RankingList.Habits => T("Meilleures habitudes", "Best habits"),
        RankingList.Hauls => T("Plus longs trajets", "Longest hauls"),
        RankingList.Worst => T("Pires habitudes", "Worst habits"),
        _ => T("Compagnies", "Companies"),
    };

    /// <summary>A board's hint: what the board counts, and its qualification.</summary>
    public string ListHint(RankingList list, RankingPeriod period)
    {
        // Only the distance hint differs between week and month; the other hints are the same for
        // both periods.
        bool month = period is RankingPeriod.Month;

        return list switch
        {
            RankingList.Distance => month
                ? T("Kilomètres livrés ce mois", "Kilometres delivered this month")
                : T("Kilomètres livrés cette semaine", "Kilometres delivered this week"),
            RankingList.Deliveries => T("Nombre de livraisons ce mois", "Number of deliveries this month"),
            RankingList.OnTime => T("Livraisons faites avant l'échéance", "Deliveries made before the deadline"),
            RankingList.Clean => T("Le moins d'infractions aux 100 km", "The fewest offences per 100 km"),
            RankingList.PermitKept => T("Le plus de points gardés sur le permis", "The most points kept on the licence"),
            RankingList.Revenue => T("Argent gagné cette semaine, toutes livraisons", "Money earned this week, all deliveries"),
            RankingList.Habits => T("Le moins d'infractions aux 1\u00A0000 km", "The fewest offences per 1,000 km"),
            RankingList.Hauls => T("La plus longue livraison d'une traite", "The longest single delivery"),
            RankingList.Worst => T("Le plus d'infractions aux 1\u00A0000 km", "The most offences per 1,000 km"),
            _ => T("Les mêmes listes, par compagnie", "The same lists, by company"),
        };
    }

    /// <summary>A board's one-line subtitle: the hint, then how to open a card.</summary>
    public string ListSubtitle(RankingList list, RankingPeriod period) =>
        ListHint(list, period) + T(
            ". Top 3 en cartes ; clique sur un nom pour voir sa fiche.",
            ". Top 3 as cards; click a name to see the card.");

    /// <summary>The value column's header for a board.</summary>
    public string ValueHeader(RankingList list) => list switch
    {
        RankingList.Distance => T("KM LIVRÉS", "KM DELIVERED"),
        RankingList.Deliveries => T("LIVRAISONS", "DELIVERIES"),
        RankingList.OnTime => T("À L'HEURE", "ON TIME"),
        RankingList.Clean => T("INFRACTIONS / 100 KM", "OFFENCES / 100 KM"),
        RankingList.PermitKept => T("POINTS GARDÉS", "POINTS KEPT"),
        RankingList.Revenue => T("REVENUS", "EARNINGS"),
        RankingList.Habits => T("INFRACTIONS / 1\u00A0000 KM", "OFFENCES / 1,000 KM"),
        RankingList.Hauls => T("TRAJET", "HAUL"),
        RankingList.Worst => T("INFRACTIONS / 1\u00A0000 KM", "OFFENCES / 1,000 KM"),
        _ => string.Empty,
    };

    /// <summary>
    /// A company's third line: the metric its cards are read by. Index:
    /// 0 = distance, 1 = revenue, anything else = habits.
    /// </summary>
    public string CompanySub(int index) => index switch
    {
        0 => T("Kilomètres", "Kilometres"),
        1 => T("Revenus", "Earnings"),
        _ => T("Habitudes", "Habits"),
    };

    /// <summary>The rank column's header.</summary>
    public string ColumnRank => "#";

    /// <summary>The driver column's header.</summary>
    public string ColumnDriver => T("CAMIONNEUR", "DRIVER");

    /// <summary>The company column's header.</summary>
    public string ColumnCompany => T("COMPAGNIE", "COMPANY");

    /// <summary>The marks column's header: the two account flags.</summary>
    public string ColumnMarks => T("LOGBOOK · PERMIS", "LOGBOOK · LICENCE");

    /// <summary>A board's title when nobody qualifies.</summary>
    public string EmptyTitle(RankingPeriod period) => period != RankingPeriod.Week
        ? T("PERSONNE ENCORE CE MOIS-CI", "NOBODY YET THIS MONTH")
        : T("PERSONNE ENCORE CETTE SEMAINE", "NOBODY YET THIS WEEK");

    /// <summary>A board's empty state body.</summary>
    public string EmptyText(RankingPeriod period) => period != RankingPeriod.Week
        ? T(
            "Ce classement se remplit avec les livraisons des camionneurs qui partagent leur Logbook. Choisis « Toutes » et « Vérifiés et non vérifiés » pour voir tout le monde.",
            "This list fills with the deliveries of drivers who share their Logbook. Pick « All » and « Verified and unverified » to see everybody.")
        : T(
            "Nouvelle semaine : le classement repart à zéro chaque lundi, et tes livraisons s'ajoutent quand tu fermes le jeu.",
            "New week: the rankings start over every Monday, and your deliveries are added when you close the game.");

    /// <summary>A board's loading state.</summary>
    public string Loading => T("Un instant…", "One moment…");

    /// <summary>A board's failure state.</summary>
    public string Unavailable => T(
        "Ce classement n'a pas pu être lu. Il revient au prochain rafraîchissement.",
        "This list could not be read. It comes back at the next refresh.");

    /// <summary>The board's retry button.</summary>
    public string Retry => T("Réessayer", "Try again");

    /// <summary>The shared-data reminder under a board.</summary>
    public string SharedOnly => T(
        "Seuls les camionneurs qui partagent leur Logbook apparaissent.",
        "Only drivers who share their Logbook appear.");

    /// <summary>A past season's podium title.</summary>
    public string SeasonPodiumTitle => T("PODIUM DE LA SAISON", "SEASON PODIUM");

    /// <summary>A podium's empty state.</summary>
    public string NoPodiumYet => T("Personne sur le podium pour ces filtres.",
        "Nobody on the podium for these filters.");

    /// <summary>The past seasons tab's hint.</summary>
    public string PastHint => T(
        "Choisis une saison : son podium final, par catégorie.",
        "Pick a season: its final podium, by category.");

    /// <summary>The past seasons tab's empty body.</summary>
    public string NoPastSeason => T(
        "Aucune saison passée pour l'instant : la première finit avec le mois.",
        "No past season yet: the first one ends with the month.");

    /// <summary>The week list's banner line: the week’s date range.</summary>
    public string WeekLine(string mondayText)
    {
        // The week key must be exactly "yyyy-MM-dd" in the invariant culture; anything else,
        // including null or empty, falls back to the generic "this week" label instead of
        // throwing.
        if (!DateOnly.TryParseExact(mondayText, "yyyy-MM-dd",
                CultureInfo.InvariantCulture, DateTimeStyles.None, out DateOnly monday))
        {
            return T("Cette semaine", "This week");
        }

        // The week is taken as Monday to Sunday, so the end day is six days on: a Monday of 2
        // gives a Sunday of 8, and the range may cross into the next month.
        DateOnly sunday = monday.AddDays(6);

        return _en
            ? string.Create(Culture, $"Week of Monday {monday:MMM d} to Sunday {sunday:MMM d}")
            : string.Create(Culture, $"Semaine du lundi {FrenchDay(monday)} au dimanche {FrenchDay(sunday)}");
    }

    /// <summary>
    /// French writes the first of a month as an ordinal, "1er", and every other day as a plain
    /// number, so the 1st gives "1er" and the 2nd gives "2".
    /// </summary>
    private static string FrenchDay(DateOnly day) =>
        string.Create(Messages.French, $"{(day.Day == 1 ? "1er" : day.Day.ToString(CultureInfo.InvariantCulture))} {day.ToString("MMM", Messages.French)}");

    /// <summary>The week list's eligibility line.</summary>
    public string WeekRule()
    {
        string count = T(
            "Compte : livraisons partagées, amendes du jeu activées, profil principal.",
            "Counts: shared deliveries, game fines on, main profile.");

        // With no week minimum in the facts there is no podium rule to word, and only the counting
        // line is returned.
        if (_facts.WeekMinimumKm is not { } km)
        {
            return count;
        }

        string podium = T("Podium : le moins d'infractions aux 1\u00A0000 km, ",
            "Podium: the fewest offences per 1,000 km, ");
        // A minimum of zero or less means one delivery is enough, so the kilometre figure is
        // dropped rather than shown as "0 km".
        string volume = km > 0
            ? _en ? string.Create(Culture, $"{km:N0} km or more") : string.Create(Culture, $"{km:N0} km et plus")
            : T("au moins une livraison", "at least one delivery");

        // The qualification line closes with a full stop whether or not the green-book clause is
        // added, so the sentence always ends once.
        string qualify = podium + volume +
                         T(", permis valide", ", valid licence") +
                         (_facts.NeedsGreenBook ? T(", livre vert." , ", green book.") : ".");

        return count + " " + qualify;
    }

    /// <summary>The pinned row's category line.</summary>
    public string MyCategory(string? text) => text is null
        ? string.Empty
        : T("Ta catégorie : ", "Your category: ") + text;

    /// <summary>The driver's own panel title, per board.</summary>
    public string OwnPanelKicker(RankingPeriod period) =>
        period != RankingPeriod.Week ? T("TON MOIS", "YOUR MONTH") : T("TA SEMAINE", "YOUR WEEK");

    /// <summary>The driver's own panel's status heading.</summary>
    public string OwnStatus => T("TON STATUT DANS LES CLASSEMENTS", "YOUR RANKINGS STATUS");

    /// <summary>The driver's own panel's places heading.</summary>
    public string OwnPlaces => T("TES PLACES", "YOUR PLACES");

    /// <summary>The driver's own panel's podium heading.</summary>
    public string OwnPodium => T("PODIUM DE TA CATÉGORIE", "YOUR CATEGORY'S PODIUM");

    /// <summary>The own panel's text when there is no public card at all.</summary>
    public string OwnNoCard => T(
        "Partage ton Logbook pour apparaître ici.",
        "Share your Logbook to appear here.");

    /// <summary>The own panel's text when the card is not public yet.</summary>
    public string OwnNotAccepted => T(
        "Ta fiche n'est pas publique : accepte la mise à jour du partage de conduite pour la voir ici.",
        "Your card is not public: accept the driving-data sharing update to see it here.");

    /// <summary>The own panel's text when the card could not be read.</summary>
    public string OwnUnavailable => T(
        "Ta fiche n'a pas pu être lue. Elle revient au prochain rafraîchissement.",
        "Your card could not be read. It comes back at the next refresh.");

    /// <summary>The own panel's no-podium body.</summary>
    public string OwnNoPodium => T(
        "Personne sur le podium de ta catégorie cette semaine.",
        "Nobody on your category's podium this week.");

    /// <summary>The panel text for one cause.</summary>
    public string OwnMissing(OwnCardGap gap) => gap switch
    {
        OwnCardGap.NotAccepted => OwnNotAccepted,
        OwnCardGap.Unavailable => OwnUnavailable,
        _ => OwnNoCard,
    };

    /// <summary>The legend panel's heading.</summary>
    public string LegendTitle => T("LÉGENDE", "LEGEND");

    /// <summary>The legend tile's hint (the tile opens the panel).</summary>
    public string LegendMore => T("Voir le détail", "See the details");

    /// <summary>The panel's back link.</summary>
    public string LegendBack => T("Retour aux listes", "Back to the lists");

    /// <summary>Green Logbook tile, short.</summary>
    public string BookGreenShort => T("Logbook respecté", "Logbook kept");

    /// <summary>Orange Logbook tile, short.</summary>
    public string BookOrangeShort => T(
        $"propre, moins de {_facts.BookHours} h de recul",
        $"clean, under {_facts.BookHours} h of record");

    /// <summary>Red Logbook tile, short.</summary>
    public string BookRedShort => T(
        $"faute dans les {_facts.BookHours} h",
        $"a fault in the last {_facts.BookHours} h");

    /// <summary>Background Logbook tile, short.</summary>
    public string BookNoneShort => T("Logbook pas utilisé", "Logbook not used");

    /// <summary>Valid permit tile, short.</summary>
    public string PermitValidShort => T("permis valide", "licence valid");

    /// <summary>Suspended permit tile, short.</summary>
    public string PermitSuspendedShort => T("permis suspendu", "licence suspended");

    /// <summary>The Logbook legend panel's heading.</summary>
    public string BookPanelTitle => T("LE PETIT LIVRE DU LOGBOOK", "THE LOGBOOK'S LITTLE BOOK");

    /// <summary>The permit legend panel's heading.</summary>
    public string PermitPanelTitle => T("LA PETITE CARTE DU PERMIS", "THE PERMIT'S LITTLE CARD");

    /// <summary>The podium legend panel's heading.</summary>
    public string PodiumPanelTitle => T("PODIUMS", "PODIUMS");

    /// <summary>Green Logbook panel title.</summary>
    public string BookGreenTitle => T("Vert · Logbook respecté", "Green · Logbook kept");

    /// <summary>Green Logbook panel body.</summary>
    public string BookGreenBody => T(
        $"Les {_facts.BookHours} dernières heures sont propres : mode Logbook et amendes du jeu en marche tout ce temps, chaque jour roulé commencé par la ronde de sécurité, aucune heure dépassée, aucun véhicule défectueux, aucune conduite hors journée.",
        $"The last {_facts.BookHours} hours are clean: Logbook mode and the game's fines on the whole time, every driving day started with the walk-around, no hours exceeded, no defective vehicle, no driving outside a day.");

    /// <summary>Orange Logbook panel title.</summary>
    public string BookOrangeTitle => T(
        $"Orange · propre, mais pas encore {_facts.BookHours} h",
        $"Orange · clean, but not {_facts.BookHours} h yet");

    /// <summary>Orange Logbook panel body.</summary>
    public string BookOrangeBody => T(
        $"Aucune faute, mais le mode Logbook ou les amendes du jeu sont en marche depuis moins de {_facts.BookHours} h. Il redevient vert tout seul.",
        $"No fault, but Logbook mode or the game's fines have been on for under {_facts.BookHours} h. It turns green by itself.");

    /// <summary>Red Logbook panel title.</summary>
    public string BookRedTitle => T(
        $"Rouge · une faute dans les {_facts.BookHours} h",
        $"Red · a fault in the last {_facts.BookHours} h");

    /// <summary>Red Logbook panel body.</summary>
    public string BookRedBody => T(
        "Un jour roulé sans ronde de sécurité, des heures dépassées, un véhicule défectueux, de la conduite hors journée, le mode coupé en pleine journée ou une journée sans amendes.",
        "A driving day without the walk-around, hours exceeded, a defective vehicle, driving outside a day, the mode switched off in the middle of a day, or a day without the game's fines.");

    /// <summary>Background Logbook panel title.</summary>
    public string BookNoneTitle => T("Gris · Logbook pas utilisé", "Grey · Logbook not used");

    /// <summary>Background Logbook panel body.</summary>
    public string BookNoneBody => T(
        "Aucune journée envoyée : le mode Logbook n'a jamais été mis, ou le texte de partage n'est pas accepté. Ce n'est pas une faute.",
        "No day was sent: Logbook mode was never on, or the sharing text is not accepted. This is not a fault.");

    /// <summary>Valid permit panel title.</summary>
    public string PermitValidTitle => T("Vert · permis valide", "Green · licence valid");

    /// <summary>Valid permit panel body.</summary>
    public string PermitValidBody => T(
        $"Moins de {_facts.PermitThreshold} points d'inaptitude au dossier (barème SAAQ), aucune suspension en cours. La fiche montre les points restants sur {_facts.PermitThreshold}.",
        $"Under {_facts.PermitThreshold} demerit points on record (SAAQ scale), no suspension running. The card shows the points left out of {_facts.PermitThreshold}.");

    /// <summary>Suspended permit panel title.</summary>
    public string PermitSuspendedTitle => T("Rouge barré · permis suspendu", "Struck-through red · licence suspended");

    /// <summary>Suspended permit panel body.</summary>
    public string PermitSuspendedBody => T(
        $"{_facts.PermitThreshold} points ou plus : suspension de la durée réelle de la SAAQ. La fiche dit jusqu'à quand.",
        $"{_facts.PermitThreshold} points or more: suspended for the real SAAQ length. The card says until when.");

    /// <summary>Background permit panel title.</summary>
    public string PermitNoneTitle => T("Pas de carte · permis inactif", "No card · licence inactive");

    /// <summary>Background permit panel body.</summary>
    public string PermitNoneBody => T(
        "Amendes du jeu pas en marche : on ne montre rien (une fiche ne dit jamais si ses amendes sont coupées).",
        "The game's fines are not on: nothing is shown (a card never says whether its fines are off).");

    /// <summary>The podium panel's rule text, from the facts.</summary>
    public string PodiumRules()
    {
        var lines = new List<string>();

        // The week and month rules are each added only when their minimum is present, so the panel
        // may hold just the closing line.
        if (_facts.WeekMinimumKm is { } week)
        {
            string volume = week > 0
                ? _en ? string.Create(Culture, $"at least {week:N0} km") : string.Create(Culture, $"au moins {week:N0} km")
                : T("au moins une livraison", "at least one delivery");

            lines.Add(
                T("Semaine : le moins d'infractions aux 1\u00A0000 km, ", "Week: the fewest offences per 1,000 km, ") +
                volume +
                T(", permis valide", ", valid licence") +
                (_facts.NeedsGreenBook ? T(", livre vert", ", green book") : string.Empty) +
                T(" ; égalité : la plus longue distance.", "; tie: the longest distance."));
        }

        if (_facts.SeasonMinimumKm is { } month)
        {
            // As for the week, a month minimum of zero or less is worded as one delivery in the
            // month instead of a kilometre count.
            string volume = month > 0
                ? _en ? string.Create(Culture, $"at least {month:N0} km") : string.Create(Culture, $"au moins {month:N0} km")
                : T("au moins une livraison dans le mois", "at least one delivery in the month");

            lines.Add(T("Mois (saison) : même règle, ", "Month (season): same rule, ") + volume +
                      T(" ; gelé après la fin du mois.", "; frozen after the month ends."));
        }

        lines.Add(T(
            "Jamais de catégories mélangées. Les chiffres viennent du serveur.",
            "Categories are never mixed. The numbers come from the server."));

        // The rule lines are joined with single spaces into one paragraph, so each must end with
        // its own punctuation.
        return string.Join(" ", lines);
    }

    /// <summary>The card panel's eyebrow label.</summary>
    public string CardKicker => T("FICHE DU CAMIONNEUR", "DRIVER CARD");

    /// <summary>The company card's kicker (the same panel re-skinned).</summary>
    public string CardCompanyCard => T("Fiche de la compagnie", "Company card");

    /// <summary>The action that opens the driver's company card.</summary>
    public string CardSeeCompany => T("Voir sa compagnie", "See his company");

    /// <summary>The streamer badge's kicker.</summary>
    public string CardStreamer => T("STREAMER", "STREAMER");

    /// <summary>The streamer badge's line.</summary>
    public string CardStreamerText => T("Streamer approuvé", "Approved streamer");
    /// <summary>The week's stats block's heading.</summary>
    public string CardThisWeek => T("CETTE SEMAINE", "THIS WEEK");

    /// <summary>The month's stats block's heading.</summary>
    public string CardThisMonth => T("CE MOIS", "THIS MONTH");

    /// <summary>The since-joining block's heading.</summary>
    public string CardSinceJoining => T("DEPUIS SON ARRIVÉE", "SINCE JOINING");

    /// <summary>The places block's heading.</summary>
    public string CardPlaces => T("PLACES CETTE SEMAINE ET CE MOIS", "PLACES THIS WEEK AND THIS MONTH");

    /// <summary>The places block's week lane label.</summary>
    public string PlaceWeek => T("semaine", "week");

    /// <summary>The places block's month lane label.</summary>
    public string PlaceMonth => T("mois", "month");

    /// <summary>The card panel's note about the two scopes of its stats.</summary>
    public string CardMonthNote => T(
        "« Ce mois » compte toutes ses livraisons partagées du mois. Le classement du mois garde seulement celles qui comptent (sa catégorie, amendes du jeu activées, profil principal).",
        "« This month » counts all his shared deliveries of the month. The month's board keeps only those that count (his category, game fines on, main profile).");

    /// <summary>The seasons-and-podiums block's heading.</summary>
    public string CardSeasons => T("SAISONS ET PODIUMS", "SEASONS AND PODIUMS");

    /// <summary>The recent-weeks block's heading.</summary>
    public string CardRecentWeeks => T("SES DERNIÈRES SEMAINES", "RECENT WEEKS");

    /// <summary>The road block's heading.</summary>
    public string CardOnTheRoad => T("SUR LA ROUTE", "ON THE ROAD");

    /// <summary>The best-delivery block's heading.</summary>
    public string CardBest => T("MEILLEURES LIVRAISONS", "BEST DELIVERIES");

    /// <summary>The service-record block's heading.</summary>
    public string CardService => T("ÉTATS DE SERVICE", "SERVICE RECORD");

    /// <summary>The service-record block's empty line.</summary>
    public string CardNoService => T(
        "Pas encore d'états de service : ça viendra avec les kilomètres.",
        "No service record yet: it comes with the kilometres.");

    /// <summary>The trucks block's heading.</summary>
    public string CardTruck => T("CAMION", "TRUCK");

    /// <summary>The trucks block's category note.</summary>
    public string CardCategoryNote => T(
        "La catégorie suit les réglages de jeu ; le profil principal seulement.",
        "The category follows the game settings; the main profile only.");

    /// <summary>The card when this driver is in no current podium.</summary>
    public string CardNoPlaces => T(
        "Pas encore dans le top de sa catégorie.",
        "Not in his category's top yet.");

    /// <summary>The discreet card's note.</summary>
    public string CardDiscreet => T(
        "Ce camionneur garde sa fiche discrète : elle montre seulement ce que sa ligne du classement montre déjà.",
        "This driver keeps his card discreet: it shows only what his leaderboard line already shows.");

    /// <summary>The card panel's loading body.</summary>
    public string CardLoading => T("Un instant…", "One moment…");

    /// <summary>The card panel's plain no-card body.</summary>
    public string CardPrivate => T(
        "Ce camionneur n'a pas de fiche publique (il ne partage pas son Logbook, ou il n'a pas encore accepté la mise à jour du partage de conduite) : son profil reste privé.",
        "This driver has no public card (he does not share his Logbook, or has not accepted the driving-data update yet): his profile stays private.");

    /// <summary>The Logbook quality box's title, by state.</summary>
    public string BookBoxTitle(BookState state) => state switch
    {
        BookState.Green => T("LOGBOOK RESPECTÉ", "LOGBOOK KEPT"),
        BookState.Orange => T("LOGBOOK : PROPRE, PAS ENCORE ASSEZ DE RECUL", "LOGBOOK: CLEAN, NOT ENOUGH RECORD YET"),
        BookState.Red => T("LOGBOOK : FAUTE RÉCENTE", "LOGBOOK: RECENT FAULT"),
        _ => T("LOGBOOK PAS UTILISÉ", "LOGBOOK NOT USED"),
    };

    /// <summary>The Logbook quality box's body, by state (panel wording).</summary>
    public string BookBoxBody(BookState state) => state switch
    {
        BookState.Green => BookGreenBody,
        BookState.Orange => BookOrangeBody,
        BookState.Red => BookRedBody,
        _ => BookNoneBody,
    };

    /// <summary>The license box's title: suspended or valid.</summary>
    public string PermitBoxTitle(bool suspended) =>
        suspended ? T("PERMIS SUSPENDU", "LICENCE SUSPENDED") : T("PERMIS VALIDE", "LICENCE VALID");

    /// <summary>The license box's points line, e.g. “4 / 15 points”.</summary>
    public string PermitPoints(DriverPermit permit) =>
        string.Create(Culture, $"{Math.Clamp(permit.Points, 0, Math.Max(0, permit.MaxPoints))} / {permit.MaxPoints} {T("points", "points")}");

    /// <summary>The suspended until line, dated.</summary>
    public string PermitUntil(DriverPermit permit) => permit.Suspended &&
        permit.SuspendedUntil is { } until
            ? T("Suspendu jusqu'au ", "Suspended until ") + Day(until)
            : string.Empty;

    /// <summary>The license box's weekly context line (week offences…).</summary>
    public string PermitWeek(DriverPermit permit)
    {
        if (permit.WeekOffences is not { } offences)
        {
            return string.Empty;
        }

        // A missing points-lost count reads as zero so that offences can still be shown without
        // it.
        int lost = permit.WeekPointsLost ?? 0;
        // English puts the plural on everything but one, while French keeps the singular for zero
        // and one; zero offences never reach this branch, but zero points lost does, giving "0
        // points" in English and "0 point perdu" in French.
        string head = offences != 0
            ? _en
                ? $"This week: {offences} offence{(offences == 1 ? string.Empty : "s")}, {lost} point{(lost == 1 ? string.Empty : "s")} lost"
                : $"Cette semaine : {offences} infraction{(offences > 1 ? "s" : string.Empty)}, " +
                  $"{lost} point{(lost > 1 ? "s" : string.Empty)} perdu{(lost > 1 ? "s" : string.Empty)}"
            : T("Cette semaine : aucune infraction", "This week: no offences");

        // A missing or non-positive clean-week count adds nothing, so a first clean week needs a
        // value of at least one.
        if (permit.CleanWeeks is not { } clean || clean <= 0)
        {
            return head;
        }

        return head + (_en
            ? $" · {clean} clean week{(clean == 1 ? string.Empty : "s")}"
            : $" · {clean} semaine{(clean > 1 ? "s" : string.Empty)} sans infraction");
    }

    /// <summary>Kilometres, in the player's culture.</summary>
    public string Km(double km) => string.Create(Culture, $"{km:N0} km");

    /// <summary>Money, in the player's culture.</summary>
    public string Money(long amount) => _en
        ? string.Create(Culture, $"${amount:N0}")
        : string.Create(Culture, $"{amount:N0} $");

    /// <summary>A count of one decimal.</summary>
    public string Number(double value, string format = "0.0") =>
        value.ToString(format, Culture);

    /// <summary>Count wording: 1 livraison, 2 livraisons.</summary>
    public string Deliveries(int count) => _en
        ? count == 1 ? "1 delivery" : string.Create(Culture, $"{count:N0} deliveries")
        : count == 1 ? "1 livraison" : string.Create(Culture, $"{count:N0} livraisons");

    /// <summary>A rank in words: 1er, 2e / 1st, 2nd.</summary>
    public string Place(int rank) => _en
        ? rank switch { 1 => "1st", 2 => "2nd", 3 => "3rd", _ => $"{rank}th" }
        : rank == 1 ? "1er" : $"{rank}e";

    /// <summary>A date, in the player's culture.</summary>
    public string Day(DateTimeOffset at)
    {
        // Dates are converted to the machine's local time before formatting, so an instant near
        // midnight may show as the neighbouring day.
        DateTimeOffset local = at.ToLocalTime();

        return _en
            ? string.Create(Culture, $"{local:MMM d, yyyy}")
            : string.Create(Culture, $"{local:d MMM yyyy}");
    }

    /// <summary>The seniority line: “Member since …”, at month precision.</summary>
    public string MemberSince(DateTimeOffset since) =>
        T("Membre depuis ", "Member since ") + MonthYear(since);

    /// <summary>The company block's seniority line.</summary>
    public string CompanySince(DateTimeOffset since) =>
        T("Dans la compagnie depuis ", "In the company since ") + MonthYear(since);

    /// <summary>The promotion label: “patron” for managers, “camionneur” else.</summary>
    public string Role(bool manager) => T(manager ? "patron" : "camionneur", manager ? "manager" : "driver");

    private string MonthYear(DateTimeOffset at)
    {
        // The month key is rebuilt from local time as "yyyy-MM", for example 2 becomes "02", in
        // the same form the season labels use, so both go through one month formatter.
        DateTimeOffset local = at.ToLocalTime();

        return Messages.SeasonMonth(
            string.Create(CultureInfo.InvariantCulture, $"{local.Year:0000}-{local.Month:00}"), _en);
    }

    /// <summary>The past season card's period kind, in words.</summary>
    public string PeriodBoard(string board) => board switch
    {
        "distance" => T("distance", "distance"),
        "deliveries" => T("livraisons", "deliveries"),
        "on_time" => T("livraisons à l'heure", "on-time deliveries"),
        "permit_kept" => T("permis le mieux gardé", "best-kept licence"),
        "clean" => T("conduite propre", "clean driving"),
        _ => board,
    };

    /// <summary>A board’s name in words.</summary>
    public string RankBoard(string board) => board switch
    {
        "best_habits" => T("meilleures habitudes", "best habits"),
        "top_earners" => T("plus gros revenus", "top earners"),
        "top_distance" => T("plus de kilomètres", "most kilometres"),
        "longest_hauls" => T("plus long trajet", "longest haul"),
        _ => T("classement", "ranking"),
    };

    /// <summary>A past season place: category, side, then season.</summary>
    public string SeasonPlace(DriverSeasonPlace place) =>
        $"{CategoryShort(place.Category)} · {Side(place.Verified)} · {Messages.SeasonMonth(place.Season, _en)}";

    /// <summary>A badge's tile title.</summary>
    public string BadgeTitle(DriverBadge badge) => badge.Kind switch
    {
        "top3" => T("TOP 3 DE LA SEMAINE", "WEEK'S TOP 3"),
        "manager" => T("PATRON", "MANAGER"),
        "clean_streak" => T("SÉRIE PROPRE", "CLEAN STREAK"),
        "deliveries" => string.Create(Culture, $"{badge.Value:N0} ") + T("LIVRAISONS", "DELIVERIES"),
        "distance" => Km(badge.Value).ToUpper(Culture),
        _ => badge.Kind.ToUpperInvariant(),
    };

    /// <summary>A badge's own line: place and board, streak, company.</summary>
    public string BadgeDetail(DriverBadge badge, DriverCompany? company) => badge.Kind switch
    {
        "top3" => Place((int)badge.Value) + " : " + RankBoard(badge.Board),
        "manager" when company is not null => T("dirige ", "runs ") + company.Name + " [" + company.Tag + "]",
        "manager" => T("dirige sa compagnie", "runs his company"),
        "clean_streak" => T($"{badge.Value} livraisons de suite sans infraction",
            $"{badge.Value} deliveries in a row without an offence"),
        "deliveries" => T("livrées avec la communauté", "delivered with the community"),
        "distance" => T("roulés avec la communauté", "driven with the community"),
        _ => string.Empty,
    };

    /// <summary>A list row's week column: a date label, or “this week”.</summary>
    public string WeekLabel(string week, bool isCurrent)
    {
        // The current week is always worded as "this week" whatever its date key says.
        if (isCurrent)
        {
            return T("cette semaine", "this week");
        }

        // A week key that does not parse is shown as received instead of being dropped.
        if (!DateOnly.TryParseExact(week, "yyyy-MM-dd",
                CultureInfo.InvariantCulture, DateTimeStyles.None, out DateOnly day))
        {
            return week;
        }

        return _en
            ? string.Create(Culture, $"{day:MMM d}")
            : string.Create(Culture, $"{day:d MMM}");
    }

    /// <summary>The average-kilometres legend item's label.</summary>
    public string AverageKm => T("en moyenne par livraison", "average per delivery");

    /// <summary>The on-time legend item's label.</summary>
    public string OnTime => T("livrées à l'heure", "delivered on time");

    /// <summary>The cargo-damage legend item's label.</summary>
    public string Damage => T("de dommages au chargement, en moyenne", "average cargo damage");

    /// <summary>The stats grid's tonne cell.</summary>
    public string Tonnes(double heaviest) =>
        T("transportées · la plus lourde : ", "hauled · heaviest: ") + Number(heaviest, "0.0") + " t";

    /// <summary>The longest haul line: “from → to, cargo”.</summary>
    public string LongestHaul(DriverHaul haul) =>
        T("plus long trajet : ", "longest haul: ") + haul.From + " → " + haul.To +
        (haul.Cargo.Length > 0 ? ", " + haul.Cargo : string.Empty);

    /// <summary>The favourites block's favourite-cargo line.</summary>
    public string FavouriteCargo(DriverCount cargo, int types) =>
        T("son chargement favori (", "favourite cargo (") + Times(cargo.Count) + ")" +
        (types > 1 ? T($" · {types} sortes en tout", $" · {types} kinds in all") : string.Empty);

    /// <summary>The favourites block's favourite-route line.</summary>
    public string FavouriteRoute(DriverCount route) =>
        T("son trajet favori (", "favourite route (") + Times(route.Count) + ")";

    /// <summary>The favourites block's favourite-destination line.</summary>
    public string FavouriteDestination(DriverCount city) =>
        T("sa destination favorite (", "favourite destination (") + Times(city.Count) + ")";

    /// <summary>
    /// Counts above one get thousands separators, but this interpolation uses the current thread's
    /// culture, not the chosen language's culture.
    /// </summary>
    private string Times(int count) => _en
        ? count == 1 ? "1 time" : $"{count:N0} times"
        : count == 1 ? "1 fois" : $"{count:N0} fois";

    /// <summary>The truck block's two optional lines: most driven, and last truck driven.</summary>
    public IReadOnlyList<(string Name, string Caption)> TruckLines(DriverTruck truck)
    {
        var lines = new List<(string, string)>();
        // This compares the most driven truck's name with the last truck's name; when they match,
        // one line carries both captions instead of naming the truck twice.
        bool same = truck.MostDrivenThisWeek?.Name == truck.Last;

        if (truck.MostDrivenThisWeek is { } most)
        {
            lines.Add((most.Name, T("le plus conduit cette semaine (", "most driven this week (") +
                                  Deliveries(most.Count) + ")" +
                                  (same ? T(", et son dernier", ", and his latest") : string.Empty)));
        }

        // The last truck gets its own line only when it differs from the most driven one and has a
        // non-empty name.
        if (!same && truck.Last is { Length: > 0 } last)
        {
            lines.Add((last, T("son dernier camion", "his latest truck")));
        }

        return lines;
    }

    /// <summary>A best-delivery line: from → to, cargo, revenue.</summary>
    public string BestDelivery(DriverBestDelivery delivery) =>
        delivery.From + " → " + delivery.To +
        (delivery.Cargo.Length > 0 ? ", " + delivery.Cargo : string.Empty) +
        " · " + Money(delivery.Revenue);

    /// <summary>A company's line: name, tag, role.</summary>
    public string CompanyLine(DriverCompany company) =>
        $"{company.Name} [{company.Tag}] · {Role(company.IsManager)}";
}
