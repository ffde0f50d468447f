/*
 * Exercises the ranking rules end to end. CategoryEngine replays timed category readings into a
 * state of current, pending and dated segments. VerificationEngine checks verified deliveries
 * against daily odometer totals and career rules. RankingAdvice turns a declared standing plus the
 * game's driving files into French warnings and questions. Every input is built from one start
 * time, so each expectation is a number of hours after it, and the replay cases expect a stronger
 * reading first seen at hour 1 to take effect at hour 73.
 */
using EvsaNex.Core.Community;
using EvsaNex.Core.Community.Rankings;
using EvsaNex.Core.Game;
using EvsaNex.Core.Journal;

namespace EvsaNex.Core.Tests;

public sealed class RankingsTests
{
    private static readonly DateTimeOffset T0 = new(2026, 3, 2, 12, 0, 0, TimeSpan.Zero);
    /// <summary>
    /// The hold comes from the built-in journal rules, so changing PromotionHours moves every
    /// hour-73 expectation below.
    /// </summary>
    private static readonly TimeSpan Hold = TimeSpan.FromHours(JournalRules.BuiltIn.Rankings.PromotionHours);
    private static readonly DateOnly Day = new(2026, 3, 10);

    private static DateTimeOffset At(double hours) => T0.AddHours(hours);

    /// <summary>
    /// Turns a word such as "semi/sync" into a reading; the null-forgiving Value throws if the word
    /// does not parse, so a misspelt category fails loudly instead of becoming a missing one.
    /// </summary>
    private static CategoryObservation Seen(double hours, string word, bool delivery)
    {
        var category = RankingCategory.Parse(word)!.Value;
        return new CategoryObservation(At(hours), category.Experience, category.NonSync, delivery);
    }

    /// <summary>
    /// Starts from every setting the preset defines, writes the non-synchronized gearbox setting as
    /// "0" when nonSync is set and "1" otherwise, then lets one setting be overridden or nulled to
    /// model a single changed or missing value.
    /// </summary>
    private static DrivingFingerprint Files(DrivingPreset preset, bool nonSync = false, string? cvar = null, string? value = null)
    {
        var values = DrivingPresets.Settings.ToDictionary(setting => setting.Cvar, setting => (string?)setting.ValueFor(preset));
        values[DrivingOptions.Of(DrivingOption.NonSynchronizedGearbox).Cvar] = nonSync ? "0" : "1";
        if (cvar is not null) values[cvar] = value;
        return DrivingFingerprint.Of(values);
    }

    /// <summary>
    /// The delivery's day is the UTC calendar date of its time; the default revenue of 5000 against
    /// an offer of 6000 passes, so only a larger revenue breaks the paid-at-most-offered rule.
    /// </summary>
    private static VerifiedDelivery Job(string id, DateTimeOffset at, double km, long revenue = 5000, long? offered = 6000,
        int? plannedKm = null, long? xp = null) => new(id, at, DateOnly.FromDateTime(at.UtcDateTime), km, revenue, offered, plannedKm, xp);

    [Fact]
    public void Engines_place_the_driver_check_the_deliveries_and_warn_before_a_lower_departure()
    {
        // Stronger reading at hour 1, delivered in it at hour 5: the hold ends at 1 + 72 = 73,
        // after the delivery, so the promotion dates from 73.
        var state = CategoryEngine.Replay(
            [Seen(0, "normal/sync", true), Seen(1, "realistic/sync", false), Seen(5, "realistic/sync", true)], At(100), Hold);

        Assert.Equal("realistic/sync", state.Current?.Word);
        Assert.Equal(At(73), state.Since);
        Assert.Equal(CategoryReasons.Promotion, state.Reason);

        var standing = new RankingView(true, state.Current!.Value.Word, Fines: "on");
        // Arcade files under a declared realistic category give exactly one warning, the one about
        // an easier setup.
        var warning = Assert.Single(RankingAdvice.LaunchWarnings(standing, Files(DrivingPreset.Arcade), "hshifter"));
        Assert.Contains("plus facile", warning);

        // 420 km credited against 430 driven passes the odometer check, and the job at hour 100
        // falls after the hour-90 start, so the only failure left is revenue 9000 above the 8000
        // offered.
        var failure = VerificationEngine.FirstFailure([Job("d1", At(100), 420, revenue: 9000, offered: 8000)],
            [new DrivenDay(DateOnly.FromDateTime(At(100).UtcDateTime), 430)], At(90), new VerificationRules(PaidAtMostOffered: true));
        Assert.Equal(("paid_over_offered", "d1"), (failure?.Reason, failure?.DeliveryId));
    }

    /// <summary>
    /// Promotion lands at the later of the hold's end and the first delivery in the stronger
    /// category. With no delivery nothing is promoted and no date is known. A delivery at 2 with
    /// now at 72.5 leaves it pending until 73; at 73 it has happened; a delivery at 80 moves it to
    /// 80.
    /// </summary>
    [Theory]
    [InlineData(null, 200, null, null)]
    [InlineData(2.0, 72.5, null, 73.0)]
    [InlineData(2.0, 73, 73.0, null)]
    [InlineData(80.0, 100, 80.0, null)]
    public void Replay_promotes_after_the_hold_and_a_delivery_whichever_is_later(double? deliveryAt, double now,
        double? promotedAt, double? promotesAt)
    {
        List<CategoryObservation> seen = [Seen(0, "normal/sync", true), Seen(1, "semi/sync", false)];
        if (deliveryAt is { } delivered) seen.Add(Seen(delivered, "semi/sync", true));

        var state = CategoryEngine.Replay(seen, At(now), Hold);

        Assert.Equal(promotedAt is null ? "normal/sync" : "semi/sync", state.Current?.Word);
        // Without a promotion, Since stays at the first reading, hour 0.
        Assert.Equal(promotedAt is { } at ? At(at) : At(0), state.Since);
        Assert.Equal(promotedAt is null ? "semi/sync" : null, state.Pending?.Word);
        Assert.Equal(promotesAt is { } due ? At(due) : null, state.PromotesAt);
    }

    [Theory]
    [InlineData("normal/sync", "normal/sync", CategoryReasons.First)]
    [InlineData("arcade/sync", "arcade/sync", CategoryReasons.Lower)]
    [InlineData("semi/sync", "semi/sync", CategoryReasons.Promotion)]
    public void Replay_lets_an_equal_or_weaker_reading_break_the_streak_and_lowers_at_once(string reading,
        string expected, string reason)
    {
        // Hour 10 falls inside the hold that began at hour 1. Reading the current category again
        // cancels the pending one and keeps reason First. A weaker reading lowers the category at
        // once with reason Lower. A repeat of the pending category keeps the streak, so it is
        // still promoted.
        var state = CategoryEngine.Replay(
            [Seen(0, "normal/sync", true), Seen(1, "semi/sync", false), Seen(2, "semi/sync", true), Seen(10, reading, false)],
            At(200), Hold);

        Assert.Equal(expected, state.Current?.Word);
        Assert.Equal(reason, state.Reason);
        Assert.Null(state.Pending);
    }

    [Fact]
    public void Category_at_a_moment_holds_a_promotion_back_until_just_after_it_starts()
    {
        // Segments are looked up by time: nothing before the first reading, and the promoted
        // category only strictly after hour 73, the boundary instant still belonging to the old
        // one.
        var state = CategoryEngine.Replay(
            [Seen(0, "normal/sync", true), Seen(1, "semi/sync", false), Seen(2, "semi/sync", true)], At(100), Hold);

        Assert.Null(state.At(At(-1)));
        Assert.Equal("normal/sync", state.At(At(0))?.Word);
        Assert.Equal("normal/sync", state.At(At(73))?.Word);
        Assert.Equal("semi/sync", state.At(At(73).AddSeconds(1))?.Word);
        Assert.Empty(CategoryEngine.Replay([], At(1), Hold).Segments);
    }

    [Theory]
    [InlineData("realistic/nonsync", "semi", null, "semi/nonsync")]
    [InlineData("realistic/nonsync", null, false, "realistic/sync")]
    [InlineData("semi/sync", "realistic", true, "semi/sync")]
    [InlineData(null, "arcade", false, null)]
    public void A_run_counts_in_its_weakest_reading(string? atMoment, string? experience, bool? nonSync, string? expected)
    {
        // CountedIn lowers the category at the moment to the weakest part of any reading. A semi
        // reading turns realistic/nonsync into semi/nonsync, a sync reading drops nonsync, a
        // stronger reading never raises it, a null part leaves that part alone, and no category
        // gives null.
        var reading = new CategoryObservation(At(0), experience is null ? null : RankingCategory.ExperienceOf(experience), nonSync, false);

        Assert.Equal(expected, CategoryEngine.CountedIn(RankingCategory.Parse(atMoment), [reading])?.Word);
    }

    [Theory]
    [InlineData(500, 300, 200, null)]
    [InlineData(500, 300, 0, "odometer")]
    [InlineData(500.9, 500, 0, null)]
    [InlineData(502, 500, 0, "odometer")]
    public void Credited_kilometres_must_be_driven_on_the_day_or_the_day_before(double credited, double drivenOnDay,
        double drivenBefore, string? expected)
    {
        // With the job at 20:00 and the check starting a day earlier, credited kilometres are
        // compared to the distance driven that day plus the day before. 500 against 300 + 200
        // passes and 500 against 300 fails; 500.9 against 500 still passes while 502 fails.
        var at = new DateTimeOffset(Day.ToDateTime(new TimeOnly(20, 0)), TimeSpan.Zero);
        var failure = VerificationEngine.FirstFailure([Job("j", at, credited)],
            [new DrivenDay(Day, drivenOnDay), new DrivenDay(Day.AddDays(-1), drivenBefore)], at.AddDays(-1), new VerificationRules());

        Assert.Equal(expected, failure?.Reason);
    }

    [Fact]
    public void The_first_failure_is_the_earliest_verified_job_with_the_best_odometer_reading_of_each_day()
    {
        var morning = new DateTimeOffset(Day.ToDateTime(new TimeOnly(10, 0)), TimeSpan.Zero);
        var rules = new VerificationRules(PaidAtMostOffered: true);
        VerifiedDelivery[] jobs =
        [
            Job("late", morning.AddHours(8), 300, revenue: 7000),
            Job("early", morning, 200),
            Job("before", morning.AddDays(-3), 10, revenue: 9000),
        ];

        // Two odometer readings for one day: 600 must win, because with 100 the 200 km "early" job
        // would fail first on odometer. Jobs are checked in time order, not array order. "before"
        // lies three days before the start, so its overpaid revenue is ignored, and "late" at 7000
        // over the 6000 offer is the first failure.
        var failure = VerificationEngine.FirstFailure(jobs, [new DrivenDay(Day, 100), new DrivenDay(Day, 600)],
            morning.AddDays(-1), rules);

        Assert.Equal(("paid_over_offered", "late", morning.AddHours(8)), (failure?.Reason, failure?.DeliveryId, failure?.At));
        // Without the overpaid job nothing fails: 200 km against 600 driven.
        Assert.Null(VerificationEngine.FirstFailure(jobs[1..], [new DrivenDay(Day, 600)], morning.AddDays(-1), rules));
    }

    [Theory]
    [InlineData(5000L, 4000L, 100, 250.0, "career_not_new")]
    [InlineData(3000L, 4000L, 300, 250.0, "start_job_too_long")]
    [InlineData(3000L, 4000L, 200, 250.0, null)]
    [InlineData(5000L, 0L, 200, 250.0, null)]
    [InlineData(5000L, null, 300, null, null)]
    public void A_fresh_career_has_little_xp_before_it_and_short_first_jobs(long xpBefore, long? nextLevel, int plannedKm,
        double? limit, string? expected)
    {
        // XP before the start at or above the next level (5000 vs 4000) fails as not new. Below
        // it, a first job planned over the limit (300 vs 250) fails. A next level of 0 or null
        // turns the XP check off, and a null limit turns off the length check.
        VerifiedDelivery[] jobs =
        [
            Job("old", At(-10), 100, xp: xpBefore),
            Job("first", At(1), 100, plannedKm: plannedKm, xp: 200),
        ];

        Assert.Equal(expected, VerificationEngine.FreshCareerFailure(jobs, At(0), nextLevel, limit, firstJobs: 3)?.Reason);
    }

    [Theory]
    [InlineData(true, "realistic/sync", "semi/sync", true)]
    [InlineData(true, "semi/nonsync", "semi/sync", true)]
    [InlineData(true, "semi/sync", "realistic/sync", false)]
    [InlineData(false, "realistic/sync", "arcade/sync", false)]
    [InlineData(true, null, "arcade/sync", false)]
    public void A_lower_category_is_asked_about_before_it_is_applied(bool enabled, string? declared, string next, bool asks)
    {
        // A question comes only when the ranking is enabled, a category is declared, and the next
        // one is weaker in experience or gearbox. A stronger next category or a missing
        // declaration asks nothing.
        var question = RankingAdvice.DownQuestion(new RankingView(enabled, declared), RankingCategory.Parse(next)!.Value);

        Assert.Equal(asks, question is not null);
    }

    [Theory]
    [InlineData("normal/sync", false, "hshifter", "on", null, null, 0, null)]
    [InlineData("realistic/nonsync", false, "hshifter", "on", null, null, 1, "plus facile")]
    [InlineData("realistic/nonsync", true, "keyboard", "on", null, null, 2, "levier H")]
    [InlineData("semi/sync", false, null, "off", null, null, 1, "Amendes du jeu coupées")]
    [InlineData("normal/sync", false, null, "on", "g_lane_assistant", "1", 1, "Il te manque 1 réglage")]
    public void Departure_warnings_name_each_thing_that_lowers_or_pauses_the_ranking(string declared, bool nonSync,
        string? shifter, string fines, string? cvar, string? value, int count, string? fragment)
    {
        // Without a cvar the realistic preset is used; with one, the semi-realistic preset has
        // that single setting overridden.
        var files = Files(cvar is null ? DrivingPreset.Realistic : DrivingPreset.SemiRealistic, nonSync, cvar, value);

        var warnings = RankingAdvice.LaunchWarnings(new RankingView(true, declared, Fines: fines), files, shifter);

        Assert.Equal(count, warnings.Count);
        if (fragment is not null) Assert.Contains(warnings, warning => warning.Contains(fragment, StringComparison.Ordinal));
        // With the ranking turned off there are no warnings, whatever the files, shifter or fines.
        Assert.Empty(RankingAdvice.LaunchWarnings(new RankingView(false, declared, Fines: fines), files, shifter));
    }
}
