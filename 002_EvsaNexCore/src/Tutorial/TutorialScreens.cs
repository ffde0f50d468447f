/*
 * Builds the launcher's mini-tutorial in two languages: button labels, eight tutorial screens and
 * three home-page tips. French is chosen only for TutorialLanguage.French, and English for any
 * other value. Build and HomeTips read figures from JournalRules and turn them into display
 * strings with Percent, Points and Duration. They store those strings in a token dictionary and
 * pass every chosen French or English text through Fill, which swaps each "{name}" placeholder for
 * its string. Numbers are written with the invariant culture and joined to their units by a
 * non-breaking space, and every call builds new strings and lists from the rules it is given.
 */
using System.Globalization;
using EvsaNex.Core.Journal;

namespace EvsaNex.Core.Tutorial;

/// <summary>
/// The launcher tutorial's labels: buttons, language switch, dialog title and the newcomer card.
/// </summary>
public sealed record TutorialLabels(
    string Kicker,
    string Next,
    string Back,
    string Done,
    string Later,
    string Skip,
    string OpenSite,
    string OtherLanguage,
    string OtherLanguageName,
    string PointsAtPrefix,
    string Dialog,
    string NewcomerKicker,
    string NewcomerText,
    string NewcomerLink,
    string NewcomerTour)
{
    /// <summary>"1/5", "2/5"...</summary>
    public static string Progress(int rank, int count) =>
        string.Create(CultureInfo.InvariantCulture, $"{rank}/{count}");
}

/// <summary>
/// The launcher's mini-tutorial, in French and in English, with its numbers taken from the rules.
/// </summary>
public static class TutorialScreens
{
    /// <summary>Keeps a number and its unit on the same line.</summary>
    const string NoBreakSpace = "\u00A0";

    /// <summary>The website's page.</summary>
    public static string SitePath(TutorialLanguage language) => language switch
    {
        TutorialLanguage.French => "comment-ca-marche/",
        _ => "en/how-it-works/",
    };

    /// <summary>
    /// Any language other than French falls to the English set. OtherLanguage and OtherLanguageName
    /// name the language the switch leads to, not the current one, so the French set offers
    /// "EN"/"English" and the English set offers "FR"/"Français".
    /// </summary>
    public static TutorialLabels Labels(TutorialLanguage language) => language switch
    {
        TutorialLanguage.French => new(
            Kicker: "BIENVENUE",
            Next: "Suivant",
            Back: "Précédent",
            Done: "J'ai compris",
            Later: "Revoir plus tard",
            Skip: "Passer",
            OpenSite: "Ouvrir « Comment ça marche » sur le site",
            OtherLanguage: "EN",
            OtherLanguageName: "English",
            PointsAtPrefix: "Dans le lanceur : ",
            Dialog: "Mini-tutoriel du lanceur",
            NewcomerKicker: "NOUVEAU ICI ?",
            NewcomerText: "Un petit tour guidé : lier ton Steam et ton Discord, la paie, le permis, les heures de conduite.",
            NewcomerLink: "Lier mon compte",
            NewcomerTour: "Faire le tour"),
        _ => new(
            Kicker: "WELCOME",
            Next: "Next",
            Back: "Back",
            Done: "Got it",
            Later: "See it later",
            Skip: "Skip",
            OpenSite: "Open “How it works” on the website",
            OtherLanguage: "FR",
            OtherLanguageName: "Français",
            PointsAtPrefix: "In the launcher: ",
            Dialog: "Launcher quick tour",
            NewcomerKicker: "NEW HERE?",
            NewcomerText: "A short guided tour: linking your Steam and your Discord, the pay, the licence, the driving hours.",
            NewcomerLink: "Link my account",
            NewcomerTour: "Take the tour"),
    };

    /// <summary>
    /// The tutorial's eight screens, in order.
    /// </summary>
    public static IReadOnlyList<TutorialScreen> Build(JournalRules rules, TutorialLanguage language)
    {
        // The same flag picks both the Pick texts and the three bar labels below. The
        // PointsAtLabel strings such as "JOUER" are passed in French for both languages, and the
        // English texts quote those French button names with a translation in brackets.
        var fr = language == TutorialLanguage.French;

        // Hours of service feed the "conduite" and "pause" tokens, both given in minutes to
        // Duration.
        var hours = rules.HoursOfService;
        // A percentage below base pay. It sets the quick-jobs text and the first bar's length, 100
        // - quick.
        var quick = rules.Economy.QuickJobsLessPct;
        // A percentage above base pay for the player's own trailer. Zero switches screens 5 and 6
        // to their "same pay" wording.
        var bonus = rules.Economy.OwnTrailerMorePct;

        // Each key matches a "{key}" placeholder in the texts below, and each value is already
        // formatted for the chosen language. "attente" turns hours into minutes first, so 48 hours
        // becomes 2880 minutes and then "48 h" or "48 hours". "delai" and "code" are fixed at 10
        // minutes, giving "10 min" or "10 minutes". When GameScale is null, "lundi" shows 0
        // points.
        var tokens = new Dictionary<string, string>
        {
            ["rapide"] = Percent(quick, language),
            ["propre"] = Percent(bonus, language),
            ["seuil"] = rules.Saaq.Threshold.ToString(CultureInfo.InvariantCulture),
            ["lundi"] = Points(rules.Saaq.GameScale?.WeeklyRecoveryPoints ?? 0, language),
            ["conduite"] = Duration(hours.MaxDrivingMinutes, language),
            ["pause"] = Duration(hours.BreakRealMinutes, language),
            ["attente"] = Duration(rules.Rankings.ChangeDelayHours * 60, language),
            ["delai"] = Duration(10, language),
            ["code"] = Duration(10, language),
        };

        // Every screen text goes through this helper, so the language is chosen first and
        // placeholders are filled afterwards. Texts without placeholders come back unchanged.
        string Pick(string french, string english) => Fill(fr ? french : english, tokens);

        // The longest bar always gets fraction 1.0. Otherwise the base bar does when bonus is not
        // positive. Example: bonus 15 gives longest 115, and bonus 0 gives 100.
        var longest = Math.Max(100, 100 + bonus);
        // Scales a pay level, with 100 as base pay, to a fraction of the longest bar. Example:
        // quick 20 and bonus 15 give 80/115 ≈ 0.70 for quick jobs, 100/115 ≈ 0.87 for freight and
        // 1.0 for cargo.
        double Fraction(int value) => (double)value / longest;

        // Three bars in a fixed order: quick jobs, freight market, cargo market. Only screen 5
        // receives them. When bonus is zero the cargo bar is labelled "base" and its fraction
        // equals the freight bar's.
        TutorialBar[] bars =
        [
            new(fr ? "Offres rapides" : "Quick jobs", "−" + tokens["rapide"], Fraction(100 - quick)),
            new(fr ? "Marché du fret" : "Freight market", "base", Fraction(100)),
            new(fr ? "Marché des chargements" : "Cargo market",
                bonus == 0 ? "base" : "+" + tokens["propre"], Fraction(100 + bonus)),
        ];

        // Chooses the wording of screen 5's body and art description and the title of screen 6.
        // HomeTips makes the same test on its own for the trailer tip.
        var sameBonus = bonus == 0;

        // Screens are numbered 1 to 8 in the order shown, each with a fixed slug. Screens 2 and 3
        // set their Steps through an object initializer after construction. Screen 5 uses named
        // arguments so it can pass the bars, while every other screen gets an empty bar list.
        return
        [
            new TutorialScreen(
                1,
                "bienvenue",
                Pick("Bienvenue sur la route", "Welcome to the road"),
                Pick(
                    "Ici, le jeu roule avec une physique plus vraie : plus de poids, des freins qui chauffent. Voici l'essentiel, en deux minutes.",
                    "Here the game runs with more realistic physics: more weight, brakes that heat up. Here is the essential, in two minutes."),
                "play",
                "JOUER",
                TutorialArt.None,
                string.Empty,
                []),
            new TutorialScreen(
                2,
                "lier-steam",
                Pick("Connecte-toi avec Steam", "Sign in with Steam"),
                Pick(
                    "C'est Steam qui dit au lanceur qui tu es. Ça prend une minute, et le lanceur ne voit jamais ton mot de passe : tout se passe sur la page de Steam.",
                    "Steam tells the launcher who you are. It takes a minute, and the launcher never sees your password: it all happens on Steam's page."),
                "signin",
                "SE CONNECTER AVEC STEAM",
                TutorialArt.Steps,
                Pick("Quatre étapes pour te connecter avec Steam.", "Four steps to sign in with Steam."),
                [])
            {
                Steps =
                [
                    new(Pick("Où cliquer", "Where to click"),
                        Pick(
                            "En haut à droite du lanceur, clique sur « SE CONNECTER AVEC STEAM ».",
                            "At the top right of the launcher, click “SE CONNECTER AVEC STEAM” (Sign in with Steam).")),
                    new(Pick("Ce qui se passe", "What happens"),
                        Pick(
                            "Ton navigateur s'ouvre sur la page de Steam. Connecte-toi, confirme, puis reviens au lanceur. Prends ton temps : {delai}.",
                            "Your browser opens on Steam's page. Sign in, confirm, then come back to the launcher. Take your time: {delai}.")),
                    new(Pick("Quand c'est bon", "When it worked"),
                        Pick(
                            "Ton nom et ta photo apparaissent avec « ✔ Connecté à la communauté ».",
                            "Your name and picture appear with “✔ Connecté à la communauté” (connected to the community).")),
                    new(Pick("Si ça bloque", "If it fails"),
                        Pick(
                            "Le navigateur ne s'ouvre pas ? Clique « Copier le lien » et colle-le dans ton navigateur. Un message rouge ? Clique « Réessayer », ou « Copier le diagnostic » et colle-le sur Discord.",
                            "The browser does not open? Click “Copier le lien” (Copy the link) and paste it in your browser. A red message? Click “Réessayer” (Try again), or “Copier le diagnostic” (Copy the diagnosis) and paste it on Discord.")),
                ],
            },
            new TutorialScreen(
                3,
                "lier-discord",
                Pick("Lie ton Discord", "Link your Discord"),
                Pick(
                    "Pour rouler sur le serveur, recevoir les mises à jour des mods et ouvrir tes cadeaux, ton Discord (Halte Nordique, avec le rôle American Truck) doit être lié à ton compte. Le lanceur te le demande lui-même au démarrage.",
                    "To drive on the server, get the mod updates and open your gifts, your Discord (Halte Nordique, with the American Truck role) must be linked to your account. The launcher asks for it by itself at start."),
                "gift",
                GiftTile.Title(language),
                TutorialArt.Steps,
                Pick("Quatre étapes pour lier ton Discord.", "Four steps to link your Discord."),
                [])
            {
                Steps =
                [
                    new(Pick("D'abord le Discord", "Join the Discord first"),
                        Pick(
                            "Pas encore dans Halte Nordique ? Clique « REJOINDRE LE DISCORD » sur l'accueil, puis prends le rôle American Truck dans #rôles.",
                            "Not in Halte Nordique yet? Click “REJOINDRE LE DISCORD” (Join the Discord) on the home screen, then take the American Truck role in #rôles.")),
                    new(Pick("Demande ton code", "Ask for your code"),
                        Pick(
                            "Une fois connecté avec Steam, l'écran « Avant de prendre la route » te le demande : clique « Lier mon Discord », puis « Copier le code ».",
                            "Once signed in with Steam, the “Before you hit the road” screen asks for it: click “Link my Discord”, then “Copier le code” (Copy the code).")),
                    new(Pick("Colle-le dans Discord", "Paste it in Discord"),
                        Pick(
                            "Dans Halte Nordique, salon 🎭rôles, clique « 🔗 Lier mon compte Overdrive » et colle le code (ou tape /lier). Il marche une fois, pendant {code}.",
                            "In Halte Nordique, channel 🎭rôles, click “🔗 Lier mon compte Overdrive” and paste the code (or type /lier). It works once, for {code}.")),
                    new(Pick("Si ça bloque", "If it fails"),
                        Pick(
                            "Discord dit « commande obsolète » ? Fais Ctrl+R dans Discord, puis recommence. Code expiré ? Demande-en un autre. Ce Discord est déjà lié à un autre compte ? Il faut d'abord le délier (« Délier »).",
                            "Discord says “commande obsolète” (outdated command)? Press Ctrl+R in Discord, then start again. Code expired? Ask for a new one. This Discord is already linked to another account? Unlink it there first (“Délier”).")),
                ],
            },
            new TutorialScreen(
                4,
                "experience-de-conduite",
                Pick("Ta conduite, tes aides", "Your driving, your aids"),
                Pick(
                    "L'onglet « Expérience de conduite », sur le bord gauche du lanceur, règle les aides de ton profil : Arcade, Normal, Semi-réaliste ou Réaliste. Le serveur n'en recommande aucun : choisis ce qui te ressemble. « Restaurer mes réglages » te redonne les anciens.",
                    "The “Expérience de conduite” (Driving experience) tab, on the left edge of the launcher, sets the aids of your profile: Arcade, Normal, Semi-realistic or Realistic. The server recommends none: pick what suits you. “Restaurer mes réglages” (Restore my settings) gives you the old ones back."),
                "driving",
                "Expérience de conduite",
                TutorialArt.None,
                string.Empty,
                []),
            new TutorialScreen(
                5,
                "trois-contrats",
                Pick("Trois sortes de contrats", "Three kinds of contracts"),
                sameBonus
                    ? Pick(
                        "Offres rapides : {rapide} de moins. Marché du fret (remorque de la compagnie) et marché des chargements (ta remorque) : la même paie.",
                        "Quick jobs: {rapide} less. Freight market (company trailer) and cargo market (your own trailer): the same pay.")
                    : Pick(
                        "Offres rapides : {rapide} de moins. Marché du fret (remorque de la compagnie) : la paie de base. Marché des chargements (ta remorque) : {propre} de plus.",
                        "Quick jobs: {rapide} less. Freight market (company trailer): the base pay. Cargo market (your own trailer): {propre} more."),
                PointsAt: null,
                PointsAtLabel: null,
                Art: TutorialArt.PayBars,
                ArtDescription: sameBonus
                    ? Pick(
                        "Trois barres : offres rapides {rapide} de moins que le marché du fret ; marché du fret et marché des chargements, la même paie.",
                        "Three bars: quick jobs {rapide} less than the freight market; freight market and cargo market, the same pay.")
                    : Pick(
                        "Trois barres : offres rapides {rapide} de moins que le marché du fret, marché du fret (la paie de base), marché des chargements {propre} de plus.",
                        "Three bars: quick jobs {rapide} less than the freight market, freight market (the base pay), cargo market {propre} more."),
                Bars: bars),
            new TutorialScreen(
                6,
                "ta-remorque",
                sameBonus
                    ? Pick("Ta remorque, ou deux", "Your trailer, or two")
                    : Pick("Ta remorque, plus de paie", "Your trailer, more pay"),
                Pick(
                    "Tire ta propre remorque, ou deux : un double paie plus parce qu'il porte plus. Les trains sont seulement au marché des chargements. Un diabolo ne porte rien. Tout est sur le site, au menu « Site ».",
                    "Pull your own trailer, or two: a double pays more because it carries more. Trains are on the cargo market only. A dolly carries nothing. It is all on the website, in the “Site” menu."),
                "site",
                "Site",
                TutorialArt.Rigs,
                Pick(
                    "Un tracteur, une remorque, puis un double : deux remorques reliées par un diabolo qui ne porte rien.",
                    "A tractor, a trailer, then a double: two trailers joined by a dolly that carries nothing."),
                []),
            new TutorialScreen(
                7,
                "permis-heures-logbook",
                Pick("Permis, heures, Logbook", "Licence, hours, Logbook"),
                Pick(
                    "Tu pars avec {seuil} points; chaque infraction t'en retire, et {lundi} te reviennent chaque lundi. Tu peux conduire {conduite}, puis un repos de {pause} moteur coupé remet tout à zéro. Les amendes sont les vraies du Québec. Ton Logbook tient le compte. Pour le classement, les amendes du jeu doivent être actives depuis {attente}.",
                    "You start with {seuil} points; each offence takes some off, and {lundi} come back every Monday. You can drive {conduite}, then a rest of {pause} with the engine off resets everything. Fines are the real Québec ones. Your Logbook keeps count. For the leaderboards, the game's fines must have been on for {attente}."),
                "logbook",
                "Ouvrir mon Logbook",
                TutorialArt.None,
                string.Empty,
                []),
            new TutorialScreen(
                8,
                "cest-parti",
                Pick("C'est parti ?", "Ready?"),
                Pick(
                    "Tu peux tout relire sur le site, page « Comment ça marche ». Bonne route !",
                    "You can read it all again on the website, on the “How it works” page. Safe driving!"),
                "site",
                "Site",
                TutorialArt.None,
                string.Empty,
                []),
        ];
    }

    /// <summary>The home page's three tips: driving, licence, trailer.</summary>
    public static IReadOnlyList<HomeTip> HomeTips(JournalRules rules, TutorialLanguage language)
    {
        // As in Build, this flag decides which text of every Pick pair is used.
        var fr = language == TutorialLanguage.French;
        // Only the driving and break limits are read from the hours of service.
        var hours = rules.HoursOfService;

        // A smaller token set than Build's, with no "rapide", "attente", "delai" or "code". That
        // is enough because the three tips use only these five placeholders, and any placeholder
        // without an entry would be left as written by Fill.
        var tokens = new Dictionary<string, string>
        {
            ["propre"] = Percent(rules.Economy.OwnTrailerMorePct, language),
            ["seuil"] = rules.Saaq.Threshold.ToString(CultureInfo.InvariantCulture),
            ["lundi"] = Points(rules.Saaq.GameScale?.WeeklyRecoveryPoints ?? 0, language),
            ["conduite"] = Duration(hours.MaxDrivingMinutes, language),
            ["pause"] = Duration(hours.BreakRealMinutes, language),
        };

        // Same helper as in Build, bound to this method's own token dictionary.
        string Pick(string french, string english) => Fill(fr ? french : english, tokens);

        // The tips come in a fixed order: driving, licence, trailer. The trailer tip picks its
        // "same pay" wording when OwnTrailerMorePct is zero, which matches the sameBonus test in
        // Build.
        return
        [
            new(Pick("CONDUITE", "DRIVING"),
                Pick(
                    "Tu peux conduire {conduite}, puis un repos de {pause} moteur coupé remet tout à zéro.",
                    "You can drive {conduite}, then a rest of {pause} with the engine off resets everything.")),
            new(Pick("PERMIS", "LICENCE"),
                Pick(
                    "Tu pars avec {seuil} points; {lundi} te reviennent chaque lundi. Les amendes sont les vraies du Québec.",
                    "You start with {seuil} points; {lundi} come back every Monday. Fines are the real Québec ones.")),
            new(Pick("REMORQUE", "TRAILER"),
                rules.Economy.OwnTrailerMorePct == 0
                    ? Pick(
                        "Ta remorque ou celle de la compagnie : la même paie. Un diabolo ne porte rien.",
                        "Your own trailer or the company's: the same pay. A dolly carries nothing.")
                    : Pick(
                        "Ta propre remorque paie {propre} de plus. Un diabolo ne porte rien.",
                        "Your own trailer pays {propre} more. A dolly carries nothing.")),
        ];
    }

    /// <summary>
    /// The invariant culture keeps the digits and sign from following the machine's locale. French
    /// puts a non-breaking space before the sign: 15 gives "15 %" in French and "15%" in English.
    /// </summary>
    public static string Percent(int value, TutorialLanguage language)
        => string.Create(CultureInfo.InvariantCulture, $"{value}") + (language == TutorialLanguage.French ? NoBreakSpace + "%" : "%");

    /// <summary>
    /// Formats a number of licence points with its unit, following each language's plural rule.
    /// </summary>
    public static string Points(int value, TutorialLanguage language)
    {
        // The number is always followed by a non-breaking space, whatever the unit.
        var number = string.Create(CultureInfo.InvariantCulture, $"{value}") + NoBreakSpace;
        // French uses the singular for 0 and 1, and English only for 1. Example: 0 gives "0 point"
        // in French but "0 points" in English, 1 gives "point" in both, and 3 gives "points" in
        // both.
        var unit = (value is 0 or 1 && language == TutorialLanguage.French) || value == 1
            ? "point"
            : "points";

        // The result is the number, a non-breaking space and the unit word, such as "3 points".
        return number + unit;
    }

    /// <summary>
    /// Minutes in: 10 → "10 min", 120 → "2 h" ("2 hours" in English), 260 → "4 h&#160;20"
    /// ("4 h 20 min" in English).
    /// </summary>
    public static string Duration(long minutes, TutorialLanguage language)
    {
        // French keeps short units with no plural, while English spells out the words and picks
        // singular or plural.
        var fr = language == TutorialLanguage.French;
        // Integer division gives whole hours, and the remainder gives the leftover minutes.
        var hours = minutes / 60;
        // Example: 260 minutes split into hours 4 and rest 20.
        var rest = minutes % 60;

        // Whole hours are written without minutes. Example: 60 gives "1 h" in French and "1 hour"
        // in English.
        if (hours > 0 && rest == 0)
        {
            // French always writes "h". English picks "hour" only when hours equal 1.
            return string.Create(CultureInfo.InvariantCulture, $"{hours}") + NoBreakSpace + (fr ? "h" : hours == 1 ? "hour" : "hours");
        }

        // Hours with leftover minutes. Nothing is written for the minutes in French, and " min" is
        // added in English.
        if (hours > 0)
        {
            // Every separator is a non-breaking space, so the whole duration stays on one line.
            return string.Create(CultureInfo.InvariantCulture, $"{hours}{NoBreakSpace}h{NoBreakSpace}{rest}") + (fr ? string.Empty : NoBreakSpace + "min");
        }

        // Reached when there are no whole hours. Example: 0 gives "0 min" or "0 minutes", and 1
        // gives "1 min" or "1 minute".
        return string.Create(CultureInfo.InvariantCulture, $"{rest}") + NoBreakSpace + (fr ? "min" : rest == 1 ? "minute" : "minutes");
    }

    /// <summary>
    /// Replaces each "{name}" in the template with its formatted value and returns the result.
    /// Placeholders with no entry in the dictionary stay in the text as written.
    /// </summary>
    internal static string Fill(string template, IReadOnlyDictionary<string, string> tokens)
    {
        // There is one pass over the tokens, in the dictionary's enumeration order. All
        // occurrences of each placeholder are replaced during its turn.
        foreach (var (name, value) in tokens)
        {
            // Ordinal comparison makes matching exact and case-sensitive, with no culture rules.
            // Replace returns a new string, so the template must be reassigned.
            template = template.Replace("{" + name + "}", value, StringComparison.Ordinal);
        }

        // A template with no placeholders, or with only unknown ones, comes back with the same
        // text.
        return template;
    }
}
