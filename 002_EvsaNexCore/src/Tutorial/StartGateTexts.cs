/*
 * Builds every piece of text the first-run gate shows, in French or English. French is used only
 * when the language equals TutorialLanguage.French, and every other value falls back to English.
 * Labels returns one bundle for the gate's headings, hints and buttons. Progress formats that
 * bundle's StepOf pattern, so the pattern must keep its {0} placeholder. The Discord-code helpers
 * give the code line, its instructions, its expiry and the outdated-command hint. Rows reads the
 * gate's state and its per-step done flags and turns them into the three step rows. A few French
 * lines come from Messages instead of literals here.
 */
using System.Collections.Generic;
using System.Globalization;
using EvsaNex.Core.Community;
using EvsaNex.Core.Localization;

namespace EvsaNex.Core.Tutorial;

/// <summary>
/// All the words of the first-run orange gate, in both languages: the texts and the three
/// steps, in the same order as <see cref="StartGate"/>.
/// </summary>
public static class StartGateTexts
{
    /// <summary>
    /// Every UI text the gate itself shows: the eyebrow, the intro, the waiting line, the
    /// step counter, the bottom hint and the actions. The steps' own lines are
    /// <see cref="Rows"/>.
    /// </summary>
    public static StartGateLabels Labels(TutorialLanguage language)
    {
        // Only TutorialLanguage.French takes this branch, and any other language value gets the
        // English bundle below. The language-toggle label in each bundle names the other language:
        // "EN" in the French bundle and "FR" in the English one.
        if (language == TutorialLanguage.French)
        {
            // StartGateLabels takes its 29 texts by position, so this call and the English one
            // must list them in the same order. Inserting or dropping an argument in one bundle
            // shifts every later label onto the wrong control. The fifth text, "ÉTAPE {0} SUR 3",
            // is the pattern Progress formats. The sign-in waiting text is the only entry taken
            // from Messages, whereas the English bundle writes it out literally.
            return new StartGateLabels(
                "AVANT DE PRENDRE LA ROUTE",
                "Trois étapes, une seule fois",
                "Pour rouler sur notre serveur, ton compte Steam et ton Discord doivent être liés, et nos conditions acceptées. Ça prend deux minutes. Ensuite, le lanceur s'ouvre direct à chaque fois.",
                "On vérifie ton compte auprès du serveur de la communauté…",
                "ÉTAPE {0} SUR 3",
                "Ça bloque ? Ferme et rouvre le lanceur, puis réessaie. Toujours rien : demande de l'aide sur le Discord du Bunker QC.",
                "Effacer mes données",
                "Changer de compte Steam",
                "EN",
                "SE CONNECTER AVEC STEAM",
                "ME RECONNECTER",
                "Rejoindre le Discord",
                "Lier mon Discord",
                "Vérifier de nouveau",
                "Lire et accepter",
                "J'accepte",
                "Lire les conditions complètes sur le site",
                "Le serveur de la communauté ne répond pas pour l'instant : on te laisse entrer. On revérifiera ton compte dès qu'il revient.",
                "Nos conditions ont une nouvelle version : mets ton lanceur à jour pour la lire et l'accepter.",
                "Ce qu'on garde, pourquoi et pour combien de temps :",
                "Une mise à jour du lanceur est prête.",
                "Annuler",
                "CONNEXION EN COURS",
                Messages.SteamSignInWait,
                "Copier le lien",
                "Réessayer",
                "Copier le diagnostic",
                "Mettre à jour",
                "Copier le code");
        }

        // This English bundle mirrors the French one position for position. As a worked case,
        // Progress(2, English) formats "STEP {0} OF 3" with 2 and gives "STEP 2 OF 3". The
        // invariant culture there keeps the digit independent of the machine's locale.
        return new StartGateLabels(
            "BEFORE YOU HIT THE ROAD",
            "Three steps, only once",
            "To drive on our server, your Steam account and your Discord must be linked, and our terms accepted. It takes two minutes. After that, the launcher opens straight away every time.",
            "Checking your account with the community server…",
            "STEP {0} OF 3",
            "Stuck? Close and reopen the launcher, then try again. Still nothing: ask for help on the Bunker QC Discord.",
            "Erase my data",
            "Use another Steam account",
            "FR",
            "SIGN IN WITH STEAM",
            "RECONNECT",
            "Join the Discord",
            "Link my Discord",
            "Check again",
            "Read and accept",
            "I accept",
            "Read the full terms on the website",
            "The community server is not answering right now: we let you in. We will check your account again as soon as it is back.",
            "Our terms have a new version: update your launcher to read and accept it.",
            "What we keep, why and for how long:",
            "A launcher update is ready.",
            "Cancel",
            "SIGNING IN",
            "Finish signing in on Steam's page in your browser, then come back here.",
            "Copy the link",
            "Try again",
            "Copy the diagnosis",
            "Update",
            "Copy the code");
    }

    /// <summary>
    /// The code line: «Ton code : …» / «Your code: …».
    /// </summary>
    public static string CodeLine(string code, TutorialLanguage language) =>
        language == TutorialLanguage.French
            ? Messages.DiscordCodeLine(code)
            : $"Your code: {code}";

    /// <summary>
    /// The two steps shown next to the code: what to do with it on Discord.
    /// </summary>
    public static string CodeSteps(TutorialLanguage language) =>
        language == TutorialLanguage.French
            ? "1. Clique sur « Copier le code ».\n2. Dans Le Bunker QC, salon 🎭rôles, clique sur « 🔗 Lier mon compte Overdrive » et colle le code.\n(Ou tape /lier et colle le code dans la case.)"
            : "1. Click “Copy the code”.\n2. In Le Bunker QC, channel 🎭rôles, click “🔗 Lier mon compte Overdrive” and paste the code.\n(Or type /lier and paste the code in the box.)";

    /// <summary>
    /// The code's expiry line, with the time as the launcher shows it (local time).
    /// </summary>
    public static string CodeExpiry(System.DateTimeOffset expires, TutorialLanguage language) =>
        language == TutorialLanguage.French
            ? Messages.DiscordCodeExpires(expires, 10)
            : $"This code works once, for {10} minutes (until {expires.ToLocalTime().ToString("HH\\:mm", CultureInfo.InvariantCulture)}).";

    /// <summary>
    /// The hint shown when Discord answers with its outdated-command message.
    /// </summary>
    public static string CodeStale(TutorialLanguage language) =>
        language == TutorialLanguage.French
            ? "Discord dit « commande obsolète » ? Fais Ctrl+R dans Discord, puis recommence."
            : "Discord says “commande obsolète” (outdated command)? Press Ctrl+R in Discord, then start again.";

    /// <summary>
    /// The small "STEP 2 OF 3" line for step <paramref name="number"/>.
    /// </summary>
    public static string Progress(int number, TutorialLanguage language) =>
        string.Format(CultureInfo.InvariantCulture, Labels(language).StepOf, number);

    /// <summary>
    /// The steps in order: Steam → Discord → terms, then the launcher opens.
    /// <paramref name="reconnect"/> picks the step-1 wording of an account whose community
    /// session expired.
    /// </summary>
    /// <param name="gate">Where the player is.</param>
    /// <param name="language">UI language.</param>
    /// <param name="reconnect">True when the community refused the session, not when the player has no account.</param>
    /// <param name="steamName">The player's Steam name, or null until the first sign-in.</param>
    /// <param name="termsVersion">The community's current terms version.</param>
    public static IReadOnlyList<StartGateRow> Rows(
        StartGate gate,
        TutorialLanguage language,
        bool reconnect,
        string? steamName,
        int termsVersion)
    {
        // The language test is done once so that Pick can choose between each pair of literals.
        // Both arguments of every Pick call are still built before the choice is made,
        // interpolated ones included. The cost is only string work and has no side effects.
        bool fr = language == TutorialLanguage.French;
        string Pick(string french, string english) => fr ? french : english;

        // A row is flagged as blocked only when the gate's state is Blocked, and then only the row
        // whose step equals gate.Step. In any other state, blocked stays null, no row compares
        // equal, and all three rows get false. For example, state Blocked with step Discord marks
        // row 2 alone. At most one row can ever be flagged.
        StartGateStep? blocked = gate.State == StartGateState.Blocked ? gate.Step : null;
        // These two values are used untranslated in both the French and the English instructions
        // of step 2. CodeSteps repeats the same channel and button text as its own literals.
        // Renaming either one therefore means changing it in both places, or the two sets of
        // instructions will disagree.
        var channelRuleVocabulary = "🎭rôles";
        // The button text is inserted between quotation marks in step 2's third instruction.
        // French uses « » and English uses curly quotes.
        var overdriveAccountRole = "🔗 Lier mon compte Overdrive";
        // The result is always exactly three rows, numbered 1 to 3 in the order Steam, Discord,
        // terms. Each row receives its number and step, a to-do title, a done title, an
        // explanation, a list of instructions, the gate's done flag for that step and the blocked
        // test above. Step 1's title and explanation switch on reconnect. Its done title adds the
        // Steam name only when steamName is neither null nor empty, so a null name gives plain
        // "Steam is linked". Step 3 puts termsVersion into its done title, so a version of 3 reads
        // "Terms accepted (version 3)". Its explanation switches to the changed-terms wording when
        // gate.TermsChanged is true. The instruction lists have three, four and three entries.
        return
        [
            new StartGateRow(
                1,
                StartGateStep.Steam,
                reconnect
                    ? Pick("Reconnecte-toi avec Steam", "Sign in with Steam again")
                    : Pick("Connecte-toi avec Steam", "Sign in with Steam"),
                string.IsNullOrEmpty(steamName)
                    ? Pick("Steam est lié", "Steam is linked")
                    : Pick(
                        $"Steam est lié : {steamName}",
                        $"Steam is linked: {steamName}"),
                reconnect
                    ? Pick(
                        "Ta connexion à la communauté a expiré (ça arrive après une longue absence). C'est le même compte : un clic et c'est reparti.",
                        "Your connection to the community expired (it happens after a long break). Same account: one click and you are back.")
                    : Pick(
                        "C'est Steam qui dit au lanceur qui tu es. Le lanceur ne voit jamais ton mot de passe : tout se passe sur la page officielle de Steam.",
                        "Steam tells the launcher who you are. The launcher never sees your password: it all happens on Steam's official page."),
                new[]
                {
                    Pick(
                        "Clique le bouton orange ci-dessous : ton navigateur s'ouvre sur la page de Steam.",
                        "Click the orange button below: your browser opens on Steam's page."),
                    Pick(
                        "Connecte-toi là, confirme, puis reviens ici. Le lanceur passe tout seul à l'étape 2.",
                        "Sign in there, confirm, then come back here. The launcher moves to step 2 by itself."),
                    Pick(
                        "Le navigateur ne s'ouvre pas ? « Copier le lien », puis colle-le dans ton navigateur.",
                        "The browser does not open? “Copier le lien” (Copy the link), then paste it in your browser."),
                },
                gate.SteamDone,
                blocked == StartGateStep.Steam),
            new StartGateRow(
                2,
                StartGateStep.Discord,
                Pick("Lie ton Discord", "Link your Discord"),
                Pick("Discord est lié", "Discord is linked"),
                Pick(
                    "Le serveur, les mises à jour du mod et les récompenses passent par Le Bunker QC, notre Discord. On lie ton Discord à ton compte une seule fois, avec un code.",
                    "The server, the mod updates and the rewards go through Le Bunker QC, our Discord. Your Discord is linked to your account once, with a code."),
                new[]
                {
                    Pick(
                        "Pas encore dans Le Bunker QC ? Clique « Rejoindre le Discord » et entre sur le serveur.",
                        "Not in Le Bunker QC yet? Click “Join the Discord” and join the server."),
                    Pick(
                        "Clique « Lier mon Discord » : un code apparaît ici. Copie-le.",
                        "Click “Link my Discord”: a code shows up here. Copy it."),
                    Pick(
                        $"Dans Discord, salon {channelRuleVocabulary}, clique « {overdriveAccountRole} » et colle le code (ou tape /lier).",
                        $"In Discord, channel {channelRuleVocabulary}, click “{overdriveAccountRole}” and paste the code (or type /lier)."),
                    Pick(
                        "Reviens ici : le lanceur voit le lien tout seul en quelques secondes. Sinon, « Vérifier de nouveau ».",
                        "Come back here: the launcher sees the link by itself within seconds. Otherwise, “Check again”."),
                },
                gate.DiscordDone,
                blocked == StartGateStep.Discord),
            new StartGateRow(
                3,
                StartGateStep.Terms,
                Pick("Accepte nos conditions", "Accept our terms"),
                Pick($"Conditions acceptées (version {termsVersion})", $"Terms accepted (version {termsVersion})"),
                gate.TermsChanged
                    ? Pick(
                        $"Nos conditions ont changé (version {termsVersion}). Relis-les et accepte-les de nouveau pour continuer : rien d'autre ne change pour toi.",
                        $"Our terms changed (version {termsVersion}). Read them again and accept them to go on: nothing else changes for you.")
                    : Pick(
                        "Les conditions disent ce qu'on garde, pourquoi et combien de temps, et le règlement du Bunker. Tu peux retirer ton accord ou effacer tes données quand tu veux (le lanceur te redemandera alors les conditions).",
                        "The terms say what we keep, why and for how long, and the Bunker's rules. You can withdraw your consent or erase your data whenever you want (the launcher will then ask for the terms again)."),
                new[]
                {
                    Pick(
                        "Clique « Lire et accepter », lis le texte.",
                        "Click “Read and accept”, read the text."),
                    Pick(
                        "Coche la case si tu as 16 ans ou plus, puis « J'accepte ».",
                        "Tick the box if you are 16 or older, then “I accept”."),
                    Pick(
                        "Le partage de tes statistiques (classements) reste un choix à part, que tu fais plus tard dans le Logbook.",
                        "Sharing your statistics (leaderboards) stays a separate choice, made later in the Logbook."),
                },
                gate.TermsDone,
                blocked == StartGateStep.Terms),
        ];
    }
}
