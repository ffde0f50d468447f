/*
 * Tests for the driving journal. Telemetry lines, parsed events and drive samples are fed into a
 * Logbook, and the tests check the hours-of-service clock, permit points, the money ledger and the
 * offences it books. Other tests check pricing on the Quebec scale, period ranges, journal storage
 * and the duty-day model. Line and Event build the plugin's JSON telemetry format. Road turns
 * "drive N minutes at this speed" into a run of DriveSample readings, each advancing the time,
 * odometer and game clock together, so every scenario is a chain of Sample and Go calls followed
 * by assertions.
 */
using System.Globalization;
using EvsaNex.Core.Community.Rankings;
using EvsaNex.Core.Game;
using EvsaNex.Core.IO;
using EvsaNex.Core.Journal;
using EvsaNex.Core.Telemetry;
using EvsaNex.Core.Tests.Support;

namespace EvsaNex.Core.Tests;

public sealed class JournalTests
{
    /// <summary>
    /// One built-in rule set serves every test, so the expected minutes, points and amounts below
    /// follow from it.
    /// </summary>
    private static readonly JournalRules Rules = JournalRules.BuiltIn;
    private static readonly DateTimeOffset T0 = new(2026, 3, 11, 14, 0, 0, TimeSpan.Zero);

    /// <summary>
    /// Built with the invariant culture so that a fractional odometer such as 1000.75 is written
    /// with a dot and stays valid JSON under any system culture. The wall time is written in Unix
    /// seconds and the game clock is fixed at 600.
    /// </summary>
    private static string Line(ulong number, DateTimeOffset wall, double odo, string type, string data = "", ulong session = 7) =>
        string.Create(CultureInfo.InvariantCulture,
            $"{{\"v\":1,\"s\":{session},\"n\":{number},\"wall\":{wall.ToUnixTimeSeconds()},\"game\":600,\"odo\":{odo},\"t\":\"{type}\"{data}}}");

    /// <summary>
    /// The null-forgiving operator relies on every line built here parsing. The odometer is pinned
    /// at 1000 because these events stand for moments, not for travel.
    /// </summary>
    private static TelemetryEvent Event(ulong number, DateTimeOffset wall, string type, string data = "") =>
        TelemetryEvent.Parse(Line(number, wall, 1000, type, data))!;

    /// <summary>
    /// Sums the ledger for the week around now on the rule set's week clock. The profile "?" is the
    /// one the ledger tests book under by default.
    /// </summary>
    private static LedgerTotals Week(Logbook book, DateTimeOffset now, string profile = "?") =>
        Accounts.Totals(book.State, profile, Accounts.RangeOf(LedgerPeriod.Week, now, Rules.Week), Rules.Week);

    /// <summary>Feeds drive samples every <c>step</c> seconds, the way the journal follows the live block.</summary>
    private sealed class Road(Logbook book, ulong session = 7)
    {
        /// <summary>
        /// The fields are public so that a test can skip time, move the truck or start a new
        /// session between readings without sending samples.
        /// </summary>
        public DateTimeOffset Now = T0;
        public double Odo = 1000;
        public uint Game = 600;
        public ulong Session = session;

        /// <summary>
        /// Records one reading at the current position without advancing anything. A chain starts
        /// with it so that the first Go step has a previous reading to measure against.
        /// </summary>
        public Road Sample(double speedMs, bool engine = true, bool paused = false, double limitMs = 25)
        {
            book.Apply(new DriveSample(Now, Session, Game, paused, speedMs, limitMs, Odo, engine, 300));
            return this;
        }

        public Road Go(double minutes, double speedMs = 25, bool engine = true, double step = 30, double limitMs = 25)
        {
            // The step count is rounded, so Go(60) with 30-second steps sends 120 readings. Each
            // one adds 30 s, 25 × 30 / 1000 = 0.75 km and one game-clock unit.
            for (var i = 0; i < Math.Round(minutes * 60 / step); i++)
            {
                Now = Now.AddSeconds(step);
                Odo += speedMs * step / 1000;
                Game++;
                Sample(speedMs, engine, limitMs: limitMs);
            }
            return this;
        }
    }

    [Fact]
    public void Telemetry_of_a_drive_gives_duty_hours_permit_points_and_money_that_survive_a_save()
    {
        using var folder = new TempFolder();
        ulong number = 0;
        var lines = new List<string>
        {
            Line(++number, T0, 1000, "controls", ",\"shifter\":\"hshifter\""),
            Line(++number, T0, 1000, "job.started", ",\"cargo\":\"Bois\",\"massKg\":18000,\"plannedKm\":45"),
        };
        // 121 ticks at 0 to 3600 seconds, 0.75 km apart, take the odometer from 1000 to 1090. That
        // is the 60 minutes of driving asserted below.
        for (var tick = 0; tick <= 120; tick++)
            lines.Add(Line(++number, T0.AddSeconds(30 * tick), 1000 + 0.75 * tick, "tick", ",\"speed\":25,\"limit\":25,\"truck\":1"));
        // The closing events come one minute after the last tick, when the truck is already done
        // moving.
        var end = T0.AddMinutes(61);
        lines.Add(Line(++number, end, 1090, "fined", ",\"offence\":\"speeding\",\"amount\":45,\"speed\":30,\"limit\":25"));
        lines.Add(Line(++number, end, 1090, "tollgate", ",\"amount\":12"));
        lines.Add(Line(++number, end, 1090, "job.delivered", ",\"revenue\":5000,\"distanceKm\":45,\"xp\":300"));
        folder.Write("telemetry/" + TelemetryLogReader.FileName, string.Join("\n", lines) + "\n");

        var book = new Logbook(Rules, new JournalState());
        foreach (var telemetry in new TelemetryLogReader(folder.Combine("telemetry")).ReadNew()) book.Apply(telemetry);

        var totals = Week(book, end);
        Assert.Equal((60L, 120L), (book.Hours.DrivingMinutes, book.Hours.RemainingMinutes));
        Assert.Equal(1, book.Permit(end).Held);
        // Net is 5000 revenue less the 45 fine and the 12 toll, giving 4943. The single speeding
        // fine leaves one point held on the permit.
        Assert.Equal((1, 5000L, 45L, 12L, 4943L), (totals.Deliveries, totals.Revenue, totals.Fines, totals.Tolls, totals.Net));
        Assert.Equal("hshifter", Assert.Single(book.State.Trips).Shifter);

        // A second store over the same folder loads from disk only, so the asserts after it show
        // that hours, points and totals come back from the saved state.
        var store = new JournalStore(folder.Path, "76561198000000001");
        Assert.True(store.Save(book.State));
        var again = new JournalStore(folder.Path, "76561198000000001");
        var reloaded = new Logbook(Rules, again.Load());

        Assert.Equal(FileReadOutcome.Loaded, again.LastRead.Outcome);
        Assert.Equal(60, reloaded.Hours.DrivingMinutes);
        Assert.Equal(1, reloaded.Permit(end).Held);
        Assert.Equal(totals, Week(reloaded, end));
    }

    [Theory]
    [InlineData(5, 61, 180, 0)]
    [InlineData(10, 61, 225, 1)]
    [InlineData(30, 1, 180, 0)]
    public void A_rest_with_the_engine_off_is_a_pause_or_a_full_break_by_its_length(double restMinutes, long driving,
        long limit, int pauses)
    {
        var book = new Logbook(Rules, new JournalState());

        // One hour of driving, then a rest of restMinutes with the engine off, then one more
        // minute. A 5-minute rest changes nothing (61 minutes, limit 180). A 10-minute rest counts
        // as a pause that raises the limit to 225. A 30-minute rest is a full break, so driving
        // restarts at 1.
        new Road(book).Sample(25).Go(60).Go(restMinutes, speedMs: 0, engine: false).Go(1);

        Assert.Equal((driving, limit, pauses), (book.Hours.DrivingMinutes, book.Hours.MaxDrivingMinutes, book.Hours.PausesTaken));
    }

    [Theory]
    [InlineData(0.0, false, false, 1)]
    [InlineData(10.0, false, false, 61)]
    [InlineData(0.0, true, false, 1)]
    [InlineData(10.0, false, true, 1)]
    public void An_unseen_stretch_counts_as_rest_only_when_the_truck_provably_stayed_parked(double movedKm, bool paused,
        bool newSession, long driving)
    {
        var book = new Logbook(Rules, new JournalState());
        var road = new Road(book).Sample(25).Go(60).Go(0.5, speedMs: 0, engine: false);

        // A 40-minute gap with no readings. It counts as rest only if the odometer stayed still,
        // the game was paused, or the session changed. Moving 10 km in the same session keeps the
        // hour, so 61 minutes are counted.
        road.Now = road.Now.AddMinutes(40);
        road.Odo += movedKm;
        if (newSession) road.Session++;
        road.Sample(0, engine: false, paused: paused).Go(1);

        Assert.Equal(driving, book.Hours.DrivingMinutes);
    }

    [Theory]
    [InlineData(180, 0, false, true)]
    [InlineData(150, 0, true, false)]
    [InlineData(209.5, 0, false, true)]
    [InlineData(210, 1, false, true)]
    [InlineData(241, 2, false, true)]
    public void Driving_past_the_limit_books_one_offence_per_full_interval(double minutes, int offences, bool warning, bool over)
    {
        var book = new Logbook(Rules, new JournalState());

        // The cases expect a warning at 150 minutes and "over" from 180. One overtime offence is
        // expected per full 30 minutes past the limit: none at 209.5, one at 210, two at 241 (the
        // second at 240).
        new Road(book).Sample(25).Go(minutes);

        Assert.Equal(offences, book.State.Offences.Count(offence => offence.Type == Rules.HoursOfService.OvertimeOffence));
        Assert.Equal((warning, over), (book.Hours.IsWarning, book.Hours.IsOver));
    }

    [Theory]
    [InlineData(12, 15, "speeding_minor")]
    [InlineData(35, 15, "speeding_major")]
    [InlineData(55, 15, "speeding_excessive")]
    [InlineData(35, 5, null)]
    [InlineData(8, 30, null)]
    public void Sustained_speeding_is_booked_at_the_tier_its_worst_moment_reached(double overKmh, double seconds, string? type)
    {
        var book = new Logbook(Rules, new JournalState());

        // The limit is 25 m/s, which is 90 km/h, so overKmh / 3.6 is added in m/s. Five-second
        // steps give 15 s as three readings. The half minute back at the limit closes the episode.
        // The cases expect 35 km/h over for only 5 s, or 8 km/h over for 30 s, to book nothing.
        new Road(book).Sample(25).Go(seconds / 60, speedMs: 25 + overKmh / 3.6, step: 5).Go(0.5, step: 5);

        var offence = book.State.Offences.SingleOrDefault();
        Assert.Equal(type, offence?.Type);
        if (offence is not null)
        {
            Assert.Equal(SpeedDetail.Format(90 + overKmh, 90), offence.Detail);
            // A speeding episode found by the journal alone is expected to leave no points held,
            // unlike a fine reported by the game.
            Assert.Equal(0, book.Permit(book.State.LastSample!.Wall).Held);
        }
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void A_game_speeding_fine_replaces_the_journal_s_own_episode_around_it(bool fineFirst)
    {
        var book = new Logbook(Rules, new JournalState());
        var road = new Road(book).Sample(25);
        var fine = Event(1, fineFirst ? T0.AddSeconds(5) : T0.AddSeconds(25), "fined",
            ",\"offence\":\"speeding\",\"amount\":45,\"speed\":33.4,\"limit\":25");

        // The game's fine is applied either before the episode or after it has closed. Both orders
        // must end with one offence. It carries the fine's id (session 7, number 1), the game's
        // amount of 45 and two held points.
        if (fineFirst) book.Apply(fine);
        road.Go(0.25, speedMs: 33.4, step: 5).Go(0.25, step: 5);
        if (!fineFirst) book.Apply(fine);

        var offence = Assert.Single(book.State.Offences);
        Assert.Equal(("7-1", "speeding", 45L), (offence.Id, offence.Type, offence.GameFine));
        Assert.Equal(2, book.Permit(T0.AddMinutes(1)).Held);
    }

    [Theory]
    [InlineData("speeding", "108 km/h dans une zone de 90", 1, 45L, TicketNote.None)]
    [InlineData("speeding", "99 km/h dans une zone de 90", 0, null, TicketNote.UnderGrid)]
    [InlineData("speeding", "150 km/h dans une zone de 90", 10, 630L, TicketNote.None)]
    [InlineData("speeding", "100 km/h dans une zone de 50", 10, 530L, TicketNote.None)]
    [InlineData("speeding", "vite", 0, null, TicketNote.NoMeasure)]
    [InlineData("speeding_camera", "108 km/h dans une zone de 90", 0, 45L, TicketNote.None)]
    [InlineData("red_signal", "", 4, 100L, TicketNote.None)]
    [InlineData("crash", "", 0, null, TicketNote.NotMapped)]
    public void Each_game_fine_is_priced_on_the_quebec_scale(string type, string detail, int points, long? fine, TicketNote note)
    {
        var offence = new Offence { Id = "f1", At = T0, Type = type, Detail = detail, IsFromGame = true };

        // Tickets are looked up by offence id, so the id "f1" set above is the key.
        var ticket = PermitCalculator.Tickets([offence], Rules)["f1"];

        Assert.Equal((points, fine, note), (ticket.Points, ticket.Fine, ticket.Note));
    }

    [Theory]
    [InlineData(0, 0, 4)]
    [InlineData(5, 0, 1)]
    [InlineData(12, 0, 0)]
    [InlineData(1, 6, 3)]
    [InlineData(1, 5, 4)]
    public void Points_come_back_every_monday_and_after_clean_deliveries(int days, int cleanDeliveries, int held)
    {
        Offence[] offences = [new() { Id = "f1", At = T0, Type = "red_signal", IsFromGame = true }];
        // Each clean delivery is one hour after the offence, worth 150 and made with fines on.
        var deliveries = Enumerable.Range(1, cleanDeliveries)
            .Select(index => new PermitDelivery(T0.AddHours(index), 150, FinesState.On));

        // A red signal costs 4 points. The cases expect 1 still held after 5 days and none after
        // 12. With 6 clean deliveries one point returns after a single day, while 5 are not
        // enough.
        var permit = PermitCalculator.Compute(offences, Rules, T0.AddDays(days), FinesState.On, deliveries);

        Assert.Equal(held, permit.Held);
        Assert.Equal(Rules.Saaq.Threshold - held, permit.Points);
    }

    [Theory]
    [InlineData(LedgerPeriod.Week, "2026-03-11T12:00:00Z", "2026-03-09T00:00:00-05:00", "2026-03-16T00:00:00-05:00")]
    [InlineData(LedgerPeriod.Week, "2026-03-16T04:59:00Z", "2026-03-09T00:00:00-05:00", "2026-03-16T00:00:00-05:00")]
    [InlineData(LedgerPeriod.Month, "2026-04-01T04:00:00Z", "2026-03-01T00:00:00-05:00", "2026-04-01T00:00:00-05:00")]
    [InlineData(LedgerPeriod.Career, "2026-04-01T04:00:00Z", null, null)]
    public void A_period_covers_its_start_up_to_its_end_on_the_week_clock(LedgerPeriod period, string now, string? start, string? end)
    {
        // The week clock runs at UTC−05:00. So 2026-03-16T04:59Z still falls in the week starting
        // Monday 2026-03-09, and 2026-04-01T04:00Z is still in March. A career range has no
        // bounds.
        var range = Accounts.RangeOf(period, DateTimeOffset.Parse(now, CultureInfo.InvariantCulture), Rules.Week);

        Assert.Equal(start is null ? null : DateTimeOffset.Parse(start, CultureInfo.InvariantCulture), range.Start);
        Assert.Equal(end is null ? null : DateTimeOffset.Parse(end, CultureInfo.InvariantCulture), range.End);
        // Ranges are half-open, checked both on instants and on ledger days: the start is
        // included, the tick before the end is included, and the end itself is not.
        if (range is { Start: { } from, End: { } to })
        {
            Assert.True(range.Contains(from) && range.Contains(Ledger.DayOf(from, Rules.Week), Rules.Week));
            Assert.True(range.Contains(to.AddTicks(-1)) && range.Contains(Ledger.DayOf(to.AddTicks(-1), Rules.Week), Rules.Week));
            Assert.False(range.Contains(to) || range.Contains(Ledger.DayOf(to, Rules.Week), Rules.Week));
        }
    }

    [Fact]
    public void Money_lines_sum_by_kind_once_each_and_only_in_their_period_and_profile()
    {
        var book = new Logbook(Rules, new JournalState());
        TelemetryEvent[] events =
        [
            Event(1, T0, "job.started", ",\"cargo\":\"Acier\",\"massKg\":20000"),
            Event(2, T0.AddMinutes(5), "job.cancelled", ",\"penalty\":800"),
            Event(3, T0.AddMinutes(10), "ferry", ",\"amount\":300,\"from\":\"A\",\"to\":\"B\""),
            Event(4, T0.AddMinutes(11), "train", ",\"amount\":150"),
            Event(5, T0.AddMinutes(12), "fined", ",\"offence\":\"red_signal\",\"amount\":200"),
            Event(6, T0.AddMinutes(13), "fined", ",\"offence\":\"no_lights\",\"amount\":100"),
            Event(7, T0.AddMinutes(14), "refuel", ",\"litres\":400"),
            Event(8, T0.AddMinutes(15), "job.started", ",\"cargo\":\"Bois\",\"massKg\":18000"),
            Event(9, T0.AddMinutes(90), "job.delivered", ",\"revenue\":6000,\"distanceKm\":500"),
            Event(10, T0.AddMinutes(95), "tollgate", ",\"amount\":20"),
        ];

        // The first pass books every event. The second expects each to be refused, because an
        // event already applied must not be counted twice.
        Assert.All(events, telemetry => Assert.True(book.Apply(telemetry)));
        Assert.All(events, telemetry => Assert.False(book.Apply(telemetry)));

        var totals = Week(book, T0);
        // Expenses are 800 penalty + 450 crossings (300 ferry + 150 train) + 300 fines + 20 toll =
        // 1570. Revenue per km is 6000 / 500 = 12. Only the delivered job's 18 t counts, not the
        // cancelled 20 t.
        Assert.Equal((6000L, 1570L, 4430L, (double?)12.0), (totals.Income, totals.Expenses, totals.Net, totals.RevenuePerKm));
        Assert.Equal((1, 1, 400.0, 18.0), (totals.Deliveries, totals.Cancelled, totals.RefuelLitres, totals.Tonnes));
        Assert.Equal(["Fines:300", "Tolls:20", "Crossings:450", "Penalties:800"],
            Accounts.Expenses(totals).Select(share => $"{share.Key}:{share.Amount}"));
        Assert.Equal(["red_signal:200", "no_lights:100"],
            Accounts.FinesByOffence(book.State, "?", Accounts.RangeOf(LedgerPeriod.Week, T0, Rules.Week), Rules.Week)
                .Select(share => $"{share.Key}:{share.Amount}"));
        // The same events are expected to give nothing for the previous week or for another
        // profile, since lines are filtered by period and profile.
        Assert.True(Week(book, T0.AddDays(-7)).IsEmpty);
        Assert.True(Week(book, T0, profile: "4A65616E").IsEmpty);
        // Two weekly points ending at T0. The first is empty and the second holds this week's
        // lines.
        Assert.Equal([true, false], Accounts.History(book.State, "?", LedgerPeriod.Week, 2, T0, Rules.Week)
            .Select(point => point.Totals.IsEmpty));
    }

    [Theory]
    [InlineData("{ pas du json", FileReadOutcome.SetAside, true)]
    [InlineData("{\"Version\": 99, \"Trips\": []}", FileReadOutcome.Newer, false)]
    [InlineData(null, FileReadOutcome.Missing, true)]
    public void A_journal_file_that_cannot_be_used_starts_empty_and_is_kept(string? content, FileReadOutcome outcome, bool maySave)
    {
        using var folder = new TempFolder();
        var store = new JournalStore(folder.Path, "1");
        // A null content leaves no file at all, which is the Missing case.
        if (content is not null) folder.Write($"{JournalStore.FolderName}/1/{JournalStore.FileName}", content);

        var state = store.Load();

        Assert.Empty(state.Trips);
        Assert.Equal((outcome, maySave), (store.LastRead.Outcome, store.LastRead.MaySave));
        Assert.Equal(maySave, store.Save(state));
        // An unreadable file is moved aside with its bytes intact. A file from a newer version
        // stays where it is, and saving over it is refused.
        if (outcome == FileReadOutcome.SetAside) Assert.Equal(content, File.ReadAllText(store.LastRead.KeptAt!));
        if (outcome == FileReadOutcome.Newer) Assert.Equal(content, File.ReadAllText(store.FilePath));
    }

    [Theory]
    [InlineData(300u, 302)]
    [InlineData(601u, 1)]
    [InlineData(602u, null)]
    [InlineData(640u, null)]
    public void Loading_an_older_save_shows_as_the_game_clock_set_back_in_the_driving_report(uint jumpTo, int? minutes)
    {
        var session = (ulong)T0.ToFileTime();
        var state = new JournalState
        {
            DrivingRuns = [new DrivingRun { Id = "run-1", Process = "amtrucks", FirstSeenAt = T0, StartedAt = T0 }],
        };
        state.ProfileRuns.Add(new ProfileRun { Start = T0, Switches = [new ProfileSwitch { At = T0, Profile = "4A65616E" }] });
        var book = new Logbook(Rules, state);
        var road = new Road(book, session) { Game = 600 };

        // The game clock reaches 602 after one minute. Setting it to jumpTo − 1 makes the next
        // reading land exactly on jumpTo. So 300 is 302 minutes back, 601 is 1 minute back, and
        // 602 or later is no clock-back.
        road.Sample(25).Go(1);
        road.Game = jumpTo - 1;
        road.Go(1);

        var report = JournalReports.DrivingFor(book.State, road.Now, "v5", withRankingProfile: true);
        Assert.Equal(minutes, report.Sessions.Single().Profiles.SingleOrDefault()?.ClockBackMinutes);
        var back = VerificationEngine.FirstSaveSwitch(SaveSwitch.ClockBacks(book.State, book.State.DrivingRuns!).Values, T0, 60);
        // Only a clock-back longer than the 60-minute threshold is expected to count as a switch
        // to an older save.
        Assert.Equal(minutes > 60, back is not null);
    }

    [Theory]
    [InlineData(7UL, true)]
    [InlineData(125911583999999999UL, true)]
    [InlineData(125911584000000000UL, false)]
    [InlineData(null, false)]
    public void A_last_reading_from_the_plugin_test_host_is_dropped_when_a_saved_journal_is_loaded(ulong? session, bool removed)
    {
        using var folder = new TempFolder();
        // When no session is given, the session comes from T0's file time and the reading is kept.
        // Session 7 and values below the cutoff used in the cases count as test-host readings and
        // are dropped.
        var sample = new DriveSample(T0, session ?? (ulong)T0.ToFileTime(), 600, false, 20, 25, 1234.5, true, 300);
        Assert.True(new JournalStore(folder.Path, "1").Save(new JournalState { LastSample = sample }));
        var store = new JournalStore(folder.Path, "1");
        var journal = store.Load();

        Assert.Equal(removed ? sample : null, TestHostReading.Remove(journal));
        Assert.True(store.Save(journal));
        // Reloading after the save shows whether the removal was written to disk.
        Assert.Equal(removed ? null : sample, new JournalStore(folder.Path, "1").Load().LastSample);
        Assert.Null(TestHostReading.Remove(new JournalState()));
    }

    [Fact]
    public void A_named_profile_s_day_page_counts_its_elapsed_minutes_on_its_own_clock()
    {
        var pages = new DayLogState { Last = new DriveSample(T0, 7, 1500, false, 0, 25, 1000, false, 300) };
        var book = new Logbook(Rules, new JournalState { ProfileDays = { ["Jean"] = pages } });

        var page = DayPages.Build(book, 1, "Jean");

        Assert.True(page.IsToday);
        // The expected 60 matches a last game clock of 1500, less one 1440-minute day.
        Assert.Equal(60, page.NowMinuteOfDay);
    }

    [Fact]
    public void A_fine_voided_before_the_permit_model_changed_costs_the_clean_week_bonus_again_once_restored()
    {
        var fine = new Offence { Id = "f1", At = T0, Type = "red_signal", IsFromGame = true, IsVoided = true };
        var trip = new Trip { Id = "t1", At = T0.AddHours(1), Outcome = TripOutcome.Delivered };
        var book = new Logbook(Rules, new JournalState { Offences = [fine], Trips = [trip] });

        // A correction pass with no corrections, run with an earlier date, is still expected to
        // report a change. It brings back the fine's 4 points and removes the clean-week bonus.
        Assert.True(book.ApplyCorrections([], T0.AddDays(-1)));

        Assert.Equal((4, 0L), (fine.Points, book.Week(T0.AddHours(2)).Bonus));
    }

    [Fact]
    public void Two_forbidding_defects_charged_on_one_reading_are_booked_as_two_offences()
    {
        var wear = new WearSnapshot(0.5, 0, 0, 0, 0.5, 0, 0, 0, 0);
        var day = new DutyDay(Rules, new DutyDayState
        {
            Phase = DayPhase.Driving, DayNumber = 1, DayStartedAt = T0,
            Defects = [new() { Part = "engine", Severity = DefectSeverity.Major }, new() { Part = "wheels", Severity = DefectSeverity.Major }],
        });
        DutyReading Reading(int second) => new(T0.AddSeconds(second), 7, false, 600, 25, 1000, 0, 0, 0, TruckSwitches.Engine, null, null, wear, true);

        // Both major defects are present on the first reading, and the second reading adds no new
        // offence. The defects are booked as two separate offences in their listed order.
        day.Take(Reading(1));
        day.Take(Reading(2));

        Assert.Equal(["engine", "wheels"], day.State.Offences.Select(offence => offence.Detail));
    }
}
