using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using EvsaNex.Core.Checks;

namespace EvsaNex.Core.Tutorial;

/// <summary>
/// The labels around the join guide's steps, in one language, so the join guide never
/// hardwires one language.
/// </summary>
/// <param name="Later">The dismiss button.</param>
/// <param name="Finish">The button on the last step, which closes the guide.</param>
/// <param name="StepOf"><c>STEP {0} OF {1}</c> header format.</param>
/// <param name="Dialog">The guide's accessible name.</param>
public sealed record JoinGuideLabels(string Later, string Finish, string StepOf, string Dialog);

/// <summary>
/// Pure logic behind the join guide: the four steps shown over the launcher buttons that
/// follow the player's progress. The steps follow the player's progress, not just the checks:
/// missing mods first, then the other blocking lines, then playing, then joining in the game.
/// </summary>
public static class JoinGuide
{
    /// <summary>The game has been launched once: step 4's threshold — the player is back here after a departure.</summary>
    public const int Departed = 1;

    /// <summary>They declared themselves on the server: the guide closes.</summary>
    public const int Finished = 2;

    /// <summary>Number of steps shown; the <c>x/4</c> of the step label reads it.</summary>
    public const int StepCount = 4;

    /// <summary>
    /// A check line about a server mod: its id starts with <c>mod.</c>.
    /// </summary>
    /// <param name="check">A check line.</param>
    public static bool IsModLine(CheckItem check) => check.Id.StartsWith("mod.", StringComparison.Ordinal);

    /// <summary>Reduces the launcher's fresh check result to the facts the join guide reads.</summary>
    /// <param name="checksReady">The check pass has run at least once.</param>
    /// <param name="checks">The verification lines, blocking or not.</param>
    /// <param name="workshopMissing">Missing subscribed Workshop mods (extra to the lines).</param>
    /// <param name="progress">The recorded progress.</param>
    public static JoinGuideFacts FactsFrom(bool checksReady, IReadOnlyList<CheckItem> checks,
        int workshopMissing, int progress)
        => new(
            checksReady,
            checks.Count(check => IsModLine(check) && check.BlocksPlay) + workshopMissing,
            checks.Count(check => !IsModLine(check) && check.BlocksPlay),
            progress);

    /// <summary>
    /// The step they are at now: checks not run yet → null; the game's mods missing → step 1;
    /// the mods in but another blocking line still red → step 2; every blocking line clear,
    /// game never launched → step 3 (play); launched before, away and back → step 4 (load);
    /// declared on the server → null.
    /// </summary>
    /// <param name="facts">The reduced facts, as <see cref="EvsaNex.Core.Tutorial.JoinGuide.FactsFrom"/> gives them.</param>
    public static JoinGuideStep? Current(JoinGuideFacts facts)
    {
        // Declared, or the checks not run yet: nothing to say.
        if (facts.Progress >= Finished || !facts.ChecksReady)
        {
            // Finished is tested before readiness, so a declared player gets no step even while
            // the checks are still running. Null is the only way this method hides the guide.
            return null;
        }

        // Mods are tested before the other blocking lines, so a player with both kinds of red
        // lines sees step 1 first. ModsMissing also counts the missing Workshop subscriptions, so
        // step 1 stays even when every mod line is clear but Steam has not delivered the
        // collection.
        if (facts.ModsMissing > 0)
        {
            // This step's card counts on the lines turning green by themselves. Current has to be
            // called again on a fresh check result before step 2 appears.
            return JoinGuideStep.Mods;
        }

        // Only reached with zero missing mods, so this step covers the non-mod blocking lines
        // alone.
        if (facts.OtherBlocking > 0)
        {
            // The Fixes card tells the player to close the game first, because the launcher
            // changes nothing while the game runs.
            return JoinGuideStep.Fixes;
        }

        // Reached only with every blocking line clear and progress below Finished. Progress 1
        // (launched once, not yet declared) gives InGame, and 0 gives Play. Any value under
        // Departed, negative included, counts as never launched.
        return facts.Progress >= Departed ? JoinGuideStep.InGame : JoinGuideStep.Play;
    }

    /// <summary>The label set of a language of the join guide.</summary>
    /// <param name="language">The joiner's language, as <see cref="EvsaNex.Core.Tutorial.JoinGuide.Card"/> takes it.</param>
    public static JoinGuideLabels Labels(TutorialLanguage language) => language == TutorialLanguage.French
        ? new JoinGuideLabels("Plus tard", "C'est fait, je suis sur le serveur", "ÉTAPE {0} SUR {1}", "Guide pour rejoindre le serveur")
        : new JoinGuideLabels("Later", "Done, I am on the server", "STEP {0} OF {1}", "Guide to join the server");

    /// <summary>Header label of a step: <c>ÉTAPE 2 SUR 4</c>.</summary>
    /// <param name="step">The step.</param>
    /// <param name="language">The joiner's language, as <see cref="EvsaNex.Core.Tutorial.JoinGuide.Card"/> takes it.</param>
    public static string Progress(JoinGuideStep step, TutorialLanguage language)
        => string.Format(CultureInfo.InvariantCulture, Labels(language).StepOf, (int)step, StepCount);

    /// <summary>
    /// The four in-game steps once the launcher has started the game: the launcher cannot do
    /// them for the player.
    /// </summary>
    /// <param name="language">The joiner's language.</param>
    public static IReadOnlyList<string> InGameSteps(TutorialLanguage language) => language == TutorialLanguage.French
        ? ["Charge ton profil, puis ouvre le mode Dorlavan et son navigateur de sessions.",
           "Colle l'identifiant de recherche dans le champ de recherche (Ctrl+V).",
           "Choisis le serveur et entre le mot de passe.",
           "Si le jeu le propose, active les mods de la session : il charge lui-même ceux du Workshop."]
        : ["Load your profile, then open Convoy mode and its session browser.",
           "Paste the search ID in the search box (Ctrl+V).",
           "Pick the server and type the password.",
           "If the game offers it, activate the session's mods: it loads the Workshop ones by itself."];

    /// <summary>
    /// The kicker of the in-game steps.
    /// </summary>
    /// <param name="language">The joiner's language, as <see cref="EvsaNex.Core.Tutorial.JoinGuide.Card"/> takes it.</param>
    public static string InGameKicker(TutorialLanguage language) => language == TutorialLanguage.French
        ? "IL TE RESTE QUATRE GESTES DANS LE JEU"
        : "FOUR MORE MOVES IN THE GAME";

    /// <summary>
    /// One step's card, in the joiner's language: step label, title, lead, action lines, and
    /// the target and label of the button it points at (none on the in-game step).
    /// </summary>
    /// <param name="step">The step.</param>
    /// <param name="language">The joiner's language, as <see cref="EvsaNex.Core.Tutorial.JoinGuide.InGameSteps"/> takes it.</param>
    public static JoinGuideCard Card(JoinGuideStep step, TutorialLanguage language)
    {
        // Only French is recognised. Every other language value falls back to English, the same
        // rule Labels and InGameSteps apply.
        bool fr = language == TutorialLanguage.French;
        // Both texts are always built and one is picked, so each card carries exactly one language
        // and never mixes the two.
        string Pick(string french, string english) => fr ? french : english;
        // The header shows the step's underlying integer value against StepCount. So Mods reads as
        // step 1 only while the enum values follow the display order from 1 to 4.
        string stepLabel = Progress(step, language);
        // This is shared by the Mods and Fixes cards, which both point at the "checks" target. Its
        // text must name the same tab the lead sentences tell the player to open.
        string checksTab = Pick("Vérification (l'onglet sur le bord gauche)", "Vérification (the tab on the left edge)");

        // The default arm takes InGame and also any value not named above. That card is the only one
        // with a null target and button label, since the launcher has no button for the in-game
        // moves.
        return step switch
        {
            JoinGuideStep.Mods => new JoinGuideCard(
                step, stepLabel,
                Pick("Installe les mods du serveur", "Install the server's mods"),
                Pick("Le serveur roule avec des mods précis : il te les faut tous, pareils. Ouvre « Vérification », à gauche, là où la flèche clignote.",
                    "The server runs with specific mods: you need all of them, the same ones. Open “Vérification” (Checks), on the left, where the arrow blinks."),
                new[]
                {
                    Pick("Mods Overdrive : clique « Télécharger » sur chaque ligne rouge. Le lanceur les installe lui-même.", "Overdrive mods: click “Télécharger” (Download) on each red line. The launcher installs them itself."),
                    Pick("Mods du Workshop : clique « Ouvrir la fiche des mods », puis « S'abonner aux mods (collection Steam) ». C'est Steam qui les télécharge.", "Workshop mods: click “Ouvrir la fiche des mods” (Open the mod sheet), then “S'abonner aux mods (collection Steam)” (Subscribe to the mods). Steam downloads them."),
                    Pick("Les lignes passent au vert toutes seules. Quand tout est vert, l'étape 2 apparaît.", "The lines turn green by themselves. When everything is green, step 2 shows up."),
                },
                "checks", checksTab),
            JoinGuideStep.Fixes => new JoinGuideCard(
                step, stepLabel,
                Pick("Corrige ce qui reste en rouge", "Fix what is still red"),
                Pick("Tes mods sont là. Il reste des lignes rouges dans « Vérification » : ce sont elles qui bloquent « JOUER ».",
                    "Your mods are in. Some lines of “Vérification” are still red: they are what blocks “JOUER” (Play)."),
                new[]
                {
                    Pick("Chaque ligne rouge a son bouton (« Corriger », « Télécharger »…) : clique-le, une ligne à la fois.", "Each red line has its button (“Corriger” (Fix), “Télécharger” (Download)…): click it, one line at a time."),
                    Pick("Ferme le jeu avant : le lanceur ne touche à rien pendant qu'il roule.", "Close the game first: the launcher touches nothing while it runs."),
                    Pick("Une ligne reste rouge ? « Revérifier », en haut du panneau. Toujours bloqué : « Mon jeu plante », ou demande de l'aide sur le Discord.", "A line stays red? “Revérifier” (Check again), at the top of the panel. Still stuck: “Mon jeu plante” (My game crashes), or ask for help on the Discord."),
                },
                "checks", checksTab),
            JoinGuideStep.Play => new JoinGuideCard(
                step, stepLabel,
                Pick("Tout est vert : clique « JOUER »", "All green: click “JOUER”"),
                Pick("Ton jeu est prêt pour le serveur. « JOUER » copie l'identifiant de recherche du serveur et lance le jeu par Steam.",
                    "Your game is ready for the server. “JOUER” (Play) copies the server's search ID and starts the game through Steam."),
                new[] { Pick("Garde le lanceur ouvert : il tient ton Logbook pendant que tu roules.", "Keep the launcher open: it keeps your Logbook while you drive.") },
                "play", "JOUER"),
            _ => new JoinGuideCard(
                step, stepLabel,
                Pick("Dans le jeu, rejoins le serveur", "In the game, join the server"),
                Pick("Le lanceur ne peut pas entrer dans la session à ta place. Il te reste quatre gestes :",
                    "The launcher cannot join the session for you. Four more moves:"),
                InGameSteps(language), null, null),
        };
    }
}

/// <summary>
/// One checklist row of the start gate: done rows are green with their real measurement,
/// the current one is orange with its fix below, waiting rows are plain gray.
/// </summary>
/// <param name="Number">Position in the checklist (1-based).</param>
/// <param name="Step">The gate step the row reports.</param>
/// <param name="Title">Short card title.</param>
/// <param name="DoneLine">Line shown once the row is done (may carry <c>{0}</c> for a measured value).</param>
/// <param name="Explanation">
/// Descriptive paragraph: what the row guarantees.
/// </param>
/// <param name="HowTo">How to reach the target state — shown only under the current row.</param>
/// <param name="Done">The row's criterion is met.</param>
/// <param name="IsCurrent">This is the row to act on now: rendered orange with <paramref name="HowTo"/>.</param>
public sealed record StartGateRow(
    int Number,
    EvsaNex.Core.Community.StartGateStep Step,
    string Title,
    string DoneLine,
    string Explanation,
    IReadOnlyList<string> HowTo,
    bool Done,
    bool IsCurrent)
{
    /// <summary>The row is neither done nor current — rendered plain gray.</summary>
    public bool IsWaiting => !Done && !IsCurrent;
}
