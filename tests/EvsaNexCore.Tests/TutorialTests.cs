/*
 * Tests cover the first-run tour and the join guide. For the tour they check when it offers
 * itself, how a finished or postponed tour records its version, and how screens fill text and pay
 * bars from the journal rules in French and English. For the join guide, JoinGuide.FactsFrom turns
 * a check list plus workshop and progress counts into JoinGuideFacts, Current picks the step from
 * those facts, and Card renders it. TutorialPlan takes plain flags, so the tests feed them
 * directly.
 */
using EvsaNex.Core.Checks;
using EvsaNex.Core.Journal;
using EvsaNex.Core.Tutorial;

namespace EvsaNex.Core.Tests;

public sealed class TutorialTests
{
    /// <summary>
    /// Builds a check whose first two fields both carry the id and whose fourth field is empty.
    /// Only id, status and required matter to these tests.
    /// </summary>
    private static CheckItem Line(string id, CheckStatus status, bool required = true) =>
        new(id, id, status, string.Empty, required);

    private static TutorialLanguage Other(TutorialLanguage language) =>
        language == TutorialLanguage.French ? TutorialLanguage.English : TutorialLanguage.French;

    /// <summary>
    /// Gathers every string a screen shows, steps and bar values included. A missing PointsAtLabel
    /// counts as empty.
    /// </summary>
    private static IEnumerable<string> Texts(TutorialScreen screen) =>
        [screen.Title, screen.Text, screen.ArtDescription, screen.PointsAtLabel ?? "",
            .. screen.Steps.SelectMany(step => new[] { step.Heading, step.Body }), .. screen.Bars.Select(bar => bar.Value)];

    [Fact]
    public void A_new_player_is_offered_the_tour_once_then_guided_to_the_server_step_by_step()
    {
        var screens = TutorialScreens.Build(JournalRules.BuiltIn, TutorialLanguage.French);

        Assert.Equal(TutorialPlan.ScreenCount, screens.Count);
        // The figures come from the built-in rules, and numbers are joined to their units by
        // non-breaking spaces.
        Assert.Equal("Tu pars avec 15 points; chaque infraction t'en retire, et 3\u00A0points te reviennent chaque lundi. "
            + "Tu peux conduire 3\u00A0h, puis un repos de 30\u00A0min moteur coupé remet tout à zéro. Les amendes sont les vraies du Québec. "
            + "Ton Logbook tient le compte. Pour le classement, les amendes du jeu doivent être actives depuis 24\u00A0h.",
            screens.Single(screen => screen.Id == "permis-heures-logbook").Text);
        // With seen version 0, the app in front and nothing else in the way, the tour is due.
        // After a Seen outcome the stored version blocks a second offer.
        Assert.True(TutorialPlan.IsDueNow(0, false, false, true, false, false, false));
        var seen = TutorialPlan.SeenVersionAfter(TutorialOutcome.Seen, 0);
        Assert.False(TutorialPlan.IsDueNow(seen, false, false, true, false, false, false));

        // The required failing mod and the required failing config line count once each, and the
        // optional failing mod is left out, which gives ModsMissing 1 and one other failing line.
        var facts = JoinGuide.FactsFrom(true,
            [Line("mod.camion", CheckStatus.Fail), Line("config.convoy", CheckStatus.Fail), Line("mod.option", CheckStatus.Fail, false)],
            workshopMissing: 0, progress: 0);
        var step = JoinGuide.Current(facts);
        var card = JoinGuide.Card(step!.Value, TutorialLanguage.French);

        Assert.Equal(new JoinGuideFacts(true, 1, 1, 0), facts);
        // Mods is step 1 of 4, and its card points at the checks area.
        Assert.Equal((JoinGuideStep.Mods, "checks", "ÉTAPE 1 SUR 4"), (card.Step, card.PointsAt, card.Kicker));
        Assert.Equal(JoinGuideStep.Fixes, JoinGuide.Current(facts with { ModsMissing = 0 }));
    }

    [Theory]
    [InlineData(false, 1, 0, 0, 0, null)]
    [InlineData(true, 1, 1, 0, 0, JoinGuideStep.Mods)]
    [InlineData(true, 0, 1, 2, 0, JoinGuideStep.Mods)]
    [InlineData(true, 0, 1, 0, 0, JoinGuideStep.Fixes)]
    [InlineData(true, 0, 0, 0, 0, JoinGuideStep.Play)]
    [InlineData(true, 0, 0, 0, -1, JoinGuideStep.Play)]
    [InlineData(true, 0, 0, 0, JoinGuide.Departed, JoinGuideStep.InGame)]
    [InlineData(true, 1, 1, 0, JoinGuide.Finished, null)]
    public void The_join_guide_follows_missing_mods_then_red_lines_then_play_then_the_game(bool ready, int failingMods,
        int failingOthers, int workshopMissing, int progress, JoinGuideStep? expected)
    {
        // A passing mod and an optional warning sit in every case, and neither may count as
        // failing.
        List<CheckItem> checks = [Line("mod.ok", CheckStatus.Ok), Line("info", CheckStatus.Warning, required: false)];
        checks.AddRange(Enumerable.Range(0, failingMods).Select(index => Line($"mod.{index}", CheckStatus.Fail)));
        checks.AddRange(Enumerable.Range(0, failingOthers).Select(index => Line($"game.{index}", CheckStatus.Warning)));

        Assert.Equal(expected, JoinGuide.Current(JoinGuide.FactsFrom(ready, checks, workshopMissing, progress)));
    }

    [Theory]
    [InlineData(0, false, false, true, false, false, false, true)]
    [InlineData(TutorialPlan.CurrentVersion, false, false, true, false, false, false, false)]
    [InlineData(0, true, false, true, false, false, false, false)]
    [InlineData(0, false, true, true, false, false, false, false)]
    [InlineData(0, false, false, false, false, false, false, false)]
    [InlineData(0, false, false, true, true, false, false, false)]
    [InlineData(0, false, false, true, false, true, false, false)]
    [InlineData(0, false, false, true, false, false, true, false)]
    public void The_tour_offers_itself_only_when_nothing_else_is_in_the_way(int seenVersion, bool offered, bool otherPanel,
        bool inFront, bool gameRunning, bool automated, bool intro, bool due)
    {
        Assert.Equal(due, TutorialPlan.IsDueNow(seenVersion, offered, otherPanel, inFront, gameRunning, automated, intro));
        // Opening on request depends only on whether the game is running.
        Assert.Equal(!gameRunning, TutorialPlan.MayOpenOnRequest(gameRunning));
    }

    [Theory]
    [InlineData(TutorialOutcome.Seen, 0, TutorialPlan.CurrentVersion)]
    [InlineData(TutorialOutcome.Later, 0, 0)]
    [InlineData(TutorialOutcome.Seen, 5, 5)]
    [InlineData(TutorialOutcome.Later, 5, 5)]
    public void Only_a_finished_tour_records_the_version_and_never_lowers_it(TutorialOutcome outcome, int before, int after)
    {
        Assert.Equal(after, TutorialPlan.SeenVersionAfter(outcome, before));
    }

    [Theory]
    [InlineData(TutorialLanguage.French, 20)]
    [InlineData(TutorialLanguage.English, 20)]
    [InlineData(TutorialLanguage.French, 0)]
    [InlineData(TutorialLanguage.English, -10)]
    public void Every_screen_fills_its_figures_from_the_rules_in_one_language(TutorialLanguage language, int ownTrailerBonus)
    {
        // Only the own-trailer bonus changes across cases; every other rule stays built-in.
        var rules = JournalRules.BuiltIn with { Economy = JournalRules.BuiltIn.Economy with { OwnTrailerMorePct = ownTrailerBonus } };

        var screens = TutorialScreens.Build(rules, language);
        var other = TutorialScreens.Build(rules, Other(language));

        // Both languages must give the same screens in the same order.
        Assert.Equal(screens.Select(screen => screen.Id), other.Select(screen => screen.Id));
        // No shown text may keep an unfilled placeholder brace.
        Assert.DoesNotContain(screens.SelectMany(Texts), text => text.Contains('{'));
        var bars = screens.Single(screen => screen.Art == TutorialArt.PayBars).Bars;
        Assert.Equal(1.0, bars.Max(bar => bar.Fraction));
        Assert.Equal(ownTrailerBonus == 0, bars[2].Value == "base");
        // Worked numbers: a bonus of 20 gives 120/120 = 1.0, and -10 gives 90/100 = 0.9. A bonus
        // of 0 gives bar 1's fraction and the label "base".
        Assert.Equal(ownTrailerBonus == 0 ? bars[1].Fraction : (100.0 + ownTrailerBonus) / Math.Max(100, 100 + ownTrailerBonus), bars[2].Fraction);
        // PointsAt and its label are either both set or both null.
        Assert.All(screens, screen => Assert.Equal(screen.PointsAt is null, screen.PointsAtLabel is null));
    }
}
