using System.Linq;
using EvsaNex.Core.Game;
using EvsaNex.Core.Localization;
using EvsaNex.Core.Telemetry;

namespace EvsaNex.Core.Journal;

/// <summary>
/// The duty log's headline: the small "where do I stand?" card shown above the day's
/// detail. Built purely from the recorded day, the live reading and the clock - the
/// shell only paints it (<see cref="DutyCardView"/>).
/// </summary>
public static class DutyCard
{
    /// <summary>The day grid always shows at least this many game hours.</summary>
    public const double GridMinHours = 6;

    /// <summary>How many of the day's newest lines the card shows.</summary>
    public const int RecentLines = 5;

    /// <summary>The card for the recorded day, the live reading and the clock.
    /// <paramref name="live"/> is null while the game is not running.</summary>
    public static DutyCardView Build(DutyDay day, TelemetrySnapshot? live, DateTimeOffset now)
    {
        DutyReading? reading = live == null ? null : DutyReading.From(live, now);
        DutyDayState state = day.State;
        bool modeOn = state.IsModeOn;
        DutyClockView clock = ClockOf(day, now);
        // Without a live reading the day's recorded status stands; with one, the status is
        // re-evaluated for the current phase.
        DutyStatus status = reading == null ? day.Status : day.StatusOf(state.Phase, reading);
        // With the mode off the phase line is a fixed text, whatever phase the state holds.
        string phase = modeOn ? Messages.DutyPhaseText(state.Phase) : "Le mode Logbook est désactivé.";
        string? badge = modeOn && OffersNextDay(state)
            ? "Journée terminée. Pour la suivante, un seul clic : «\u00A0Commencer ma journée\u00A0»."
            : null;
        bool greenNow, waitingNow;
        string badgeLine = BadgeLine(day, now, out greenNow, out waitingNow);
        string guide = !modeOn
            ? "Le mode Logbook est désactivé. Active-le pour suivre ta journée de camionneur : " +
              "arrivée, inspection, heures de conduite, pauses. Le désactiver en pleine journée la " +
              "termine («\u00A0mode Logbook désactivé\u00A0»), sans infraction, mais ton livre compte " +
              "cette journée en rouge."
            : !day.IsFinesOn
                // With fines off, the card says why before the guide line.
                ? Messages.DutyFinesWhy(day.FinesNow?.State ?? Game.FinesState.Unknown) +
                  " " + GuideOf(day, reading, clock, now)
                : GuideOf(day, reading, clock, now);
        return new DutyCardView(
            modeOn,
            live != null,
            status,
            Messages.DutyStatusName(status),
            phase,
            guide,
            badge,
            modeOn ? StepsOf(day) : new List<DutyStepView>(),
            DutyButtons.For(day, reading, modeOn),
            GridOf(day, now),
            clock,
            GaugesOf(day, live, clock),
            RecentOf(day),
            badgeLine,
            greenNow)
        {
            IsBadgeWaiting = waitingNow,
            Start = StartOf(day, reading),
        };
    }

    /// <summary>
    /// The green start button: lights up (with its procedure tooltip) when beginning a
    /// day is allowed, stays dimmed with the reason otherwise, and hides once the day is
    /// begun or the mode is off.
    /// </summary>
    public static DutyStartView StartOf(DutyDay day, DutyReading? reading)
    {
        DutyDayState state = day.State;
        // Hidden both when the mode is off and once a day is begun; the dimmed states below apply
        // only before a start.
        if (!state.IsModeOn || day.IsDayStarted)
            return DutyStartView.Hidden;
        HoursOfServiceRules rules = day.Rules.HoursOfService;
        string label = state.AwaitingRest
            ? "Reprendre ma journée"
            : "Commencer ma journée";
        if (reading is null)
        {
            // A start cannot be checked without the game running.
            return new DutyStartView(true, false, label,
                "Lance le jeu (garde le lanceur ouvert) et arrête ton camion : le bouton s'allume.");
        }
        // Speed gets its own text with the speed threshold; every other refusal uses the generic
        // refusal text.
        switch (day.Can(DutyAction.StartDay, reading))
        {
            case DutyRefusal.None:
                return new DutyStartView(true, true, label, state.AwaitingRest
                    ? Messages.DutyStartResume(state.RestAfterDaySeconds / 60.0, rules.BreakRealMinutes)
                    : "Ton arrivée à l'entreprise : ta journée et tes heures commencent. " +
                      "Ensuite, fais ton inspection, avec ou sans voyage.");
            case DutyRefusal.TooFast:
                return new DutyStartView(true, false, label, Messages.DutyStartRolling(rules.ActionMaxKmh));
            case var refusal:
                return new DutyStartView(true, false, label, Messages.DutyRefusalText(refusal));
        }
    }

    /// <summary>
    /// True once today's work is over and the driver may begin the next work day with a
    /// single fresh "Commencer ma journée" click: not in personal use, no day started,
    /// and the last line ends the day with a sleeper reset.
    /// </summary>
    public static bool OffersNextDay(DutyDayState state) => state.Phase switch
    {
        DayPhase.PersonalUse => false,
        _ when state.DayStartedAt != null => false,
        var _ => state.Lines.LastOrDefault() is { Kind: DutyLineKind.DayEnded, Reason: DutyReason.SleeperReset },
    };

    /// <summary>
    /// The badge line for this day, with whether the badge is green and whether its
    /// non-green answer is only a wait.
    /// </summary>
    private static string BadgeLine(DutyDay day, DateTimeOffset now, out bool isGreen, out bool isWaiting)
    {
        BadgeResult result = LogbookBadge.Of(day, now);
        FinesRecord? fines = day.FinesNow;
        isGreen = result.IsGreen;
        isWaiting = IsWaiting(result, fines);
        return Messages.BadgeText(result, day.Rules, fines, isWaiting);
    }

    /// <summary>
    /// True when the badge's non-green answer is transitory: every reason is a wait
    /// (mode or fines too recent), or fines off while the fines are not known to be off.
    /// </summary>
    public static bool IsWaiting(BadgeResult badge, FinesRecord? fines) =>
        !badge.IsGreen && badge.Reasons.All(reason =>
            WaitingReasons.Contains(reason) ||
            reason == BadgeReason.FinesOff && fines?.State != Game.FinesState.Off);

    /// <summary>The transitory badge answers.</summary>
    private static readonly BadgeReason[] WaitingReasons = [BadgeReason.ModeTooRecent, BadgeReason.FinesTooRecent];

    /// <summary>The remaining-hours zone of the card, with the level the card colours accent by.</summary>
    public static DutyClockView ClockOf(DutyDay day, DateTimeOffset now)
    {
        HoursOfServiceRules rules = day.Rules.HoursOfService;
        if (!day.State.IsModeOn || !day.IsDayStarted)
            return new DutyClockView(false, "—", "Pas de journée commencée", 0, DutyLevel.Good, 0);

        DutyClock clock = day.Clock(now);
        // The binding limit: driving, on duty or window, in game minutes left.
        (double left, long limit) = new[]
        {
            (clock.DrivingLimit - clock.DrivingMinutes, clock.DrivingLimit),
            (clock.OnDutyLimit - clock.OnDutyMinutes, clock.OnDutyLimit),
            (clock.WindowLimit - clock.WindowMinutes, clock.WindowLimit),
        }.MinBy(limit => limit.Item1);

        double leftMinutes = Math.Max(0, left);
        // Level follows the signed time left: at or past the limit is Bad, within the warn margin
        // is Warn. Example: with a 30-minute margin, 25 left is Warn and 0 is Bad.
        DutyLevel level = left <= 0
            ? DutyLevel.Bad
            : leftMinutes <= rules.WarnBeforeMinutes ? DutyLevel.Watch : DutyLevel.Good;
        // Fraction of the binding limit used, clamped to 0..1; a zero or negative limit reads as
        // unused instead of dividing by zero. Example: 90 left of 660 gives 1 - 90/660, about
        // 0.86.
        double used = limit <= 0 ? 0 : Math.Clamp(1.0 - leftMinutes / limit, 0, 1);
        // Past the limit by more than half a minute, the detail states the overrun instead of the
        // limit; the text still shows the clamped zero.
        string detail = left < -0.5
            ? Messages.DutyClockOver(Messages.FormatGameDuration((long)Math.Round(-left)))
            : Messages.DutyClockDetail(
                Messages.FormatGameDuration(limit), clock.PausesTaken, clock.PausesAllowed);
        return new DutyClockView(true, Messages.FormatGameDuration((long)Math.Floor(leftMinutes)),
            detail, used, level, (long)Math.Floor(leftMinutes));
    }

    /// <summary>The "what now, with which numbers" guide line for the current phase and reading.</summary>
    private static string GuideOf(DutyDay day, DutyReading? reading, DutyClockView clock, DateTimeOffset now)
    {
        DutyDayState state = day.State;
        HoursOfServiceRules rules = day.Rules.HoursOfService;
        InspectionRules inspection = day.Rules.Inspection;
        // Without a live reading, only the awaiting-rest case falls through to the phase switch,
        // where its off-duty rest line needs no reading.
        if (reading is null && !state.AwaitingRest)
        {
            return !day.IsDayStarted && state.Phase != DayPhase.PersonalUse
                ? "Pour commencer ta journée : lance le jeu avec le lanceur ouvert, arrête ton camion, " +
                  "puis appuie sur «\u00A0Commencer ma journée\u00A0» (ton arrivée à l'entreprise). " +
                  "Ne roule pas avant : rouler sans journée commencée compte une infraction."
                : "Le jeu n'est pas lancé : les boutons s'allument quand le jeu roule avec le lanceur ouvert.";
        }
        switch (state.Phase)
        {
            case DayPhase.Arrived:
                // Matches only a reading with neither a job nor a connected trailer; any other
                // reading gets the plain inspection line.
                return reading is { HasJob: false, IsTrailerConnected: false }
                    ? "Pas besoin de voyage pour ton inspection : ton camion seul, ça compte. " +
                      "Appuie sur «\u00A0Inspection mécanique\u00A0» ; la remorque sera vérifiée " +
                      "quand tu vas l'atteler."
                    : "Fais ton inspection : appuie sur «\u00A0Inspection mécanique\u00A0».";

            case DayPhase.Mechanical:
                if (!state.EngineOffDone)
                {
                    // Without a reading the walk-around line omits the brake and engine state,
                    // which cannot be read.
                    return reading is null
                        ? Messages.DutyGuideWalkAround(state.EngineOffSeconds, inspection.EngineOffSeconds)
                        : Messages.DutyGuideWalkAround(state.EngineOffSeconds, inspection.EngineOffSeconds,
                            reading.IsParkingBrakeOn, !reading.IsEngineOn);
                }
                // A missing reading shows zero pressure and zero warning level.
                return Messages.DutyGuideStartEngine(
                    reading?.AirPressurePsi ?? 0, reading?.AirWarningPsi ?? 0);

            case DayPhase.Visual:
                IEnumerable<string> missing = DutyDay.InspectionLights
                    .Where(light => (state.LightsSeen & light) == 0)
                    .Select(light => Messages.DutyLightName(light.ToString()));
                return Messages.DutyGuideLights(string.Join(", ", missing));

            case DayPhase.Ready:
                return Messages.DutyGuideReady(state.Defects.Count);

            case DayPhase.Driving:
                // Out of time: say how far out the driver is, not the countdown's reset.
                return clock.LeftMinutes <= 0 && clock.Level == DutyLevel.Bad
                    ? Messages.DutyGuideOver(Messages.FormatGameDuration((long)Math.Round(OverMinutes(day, now))))
                    : Messages.DutyGuideDriving(Messages.FormatGameDuration(clock.LeftMinutes));

            case DayPhase.WeighStation:
                return Messages.DutyGuideWeigh(rules.WeighMaxKmh);

            case DayPhase.Pause:
                return Messages.DutyGuidePause(state.RestSeconds / 60.0, rules.PauseRealMinutes);

            case DayPhase.Sleeper:
                return Messages.DutyGuideSleeper(state.RestSeconds / 60.0, rules.BreakRealMinutes);

            case DayPhase.Yard:
                return Messages.DutyGuideYard(rules.YardMaxKm, rules.YardMaxKmh);

            case DayPhase.PersonalUse:
                return Messages.DutyGuidePersonalUse(state.PersonalUseKm, rules.PersonalUseKmPerDay);

            default:
                // Off duty, nothing imminent: either a start is available, or the day is
                // over and the driver may say so (or just start the next one).
                if (!state.AwaitingRest && reading is not null && reading.AbsoluteKmh > rules.ActionMaxKmh)
                    return Messages.DutyGuideOffDutyRolling(rules.ActionMaxKmh);
                return state.AwaitingRest
                    ? Messages.DutyGuideRest(state.RestAfterDaySeconds / 60.0, rules.BreakRealMinutes)
                    : OffersNextDay(state)
                        ? "Journée terminée. Pour la suivante, un seul clic : «\u00A0Commencer ma journée\u00A0»."
                        : "Appuie sur «\u00A0Commencer ma journée\u00A0» pour commencer ta journée " +
                          "(ton arrivée à l'entreprise).";
        }
    }

    /// <summary>Game minutes past the driving budget (0 with legal time left).</summary>
    private static double OverMinutes(DutyDay day, DateTimeOffset now)
    {
        DutyClock clock = day.Clock(now);
        // Same three limits as ClockOf, recomputed here because the clock view only carries the
        // clamped, floored minutes.
        double worst = new[]
        {
            clock.DrivingLimit - clock.DrivingMinutes,
            clock.OnDutyLimit - clock.OnDutyMinutes,
            clock.WindowLimit - clock.WindowMinutes,
        }.Min();
        // A positive worst margin means time is left, so the result is 0; only an overrun gives a
        // positive value.
        return Math.Max(0, -worst);
    }

    /// <summary>
    /// The day card's stepper: conditions met as checkmarks, conditions pending as open
    /// boxes -- one checklist for whatever the day is gating, so the guide line never has
    /// to enumerate a phase's condition inline.
    /// </summary>
    private static List<DutyStepView> StepsOf(DutyDay day)
    {
        DutyDayState state = day.State;
        switch (state.Phase)
        {
            case DayPhase.Mechanical:
                return new List<DutyStepView>
                {
                    new(Messages.DutyStepWalkAround(day.Rules.Inspection.EngineOffSeconds), state.EngineOffDone),
                    new("Moteur en marche, pression d'air bonne", state.AirOk),
                };

            case DayPhase.Visual:
                // Each step names the switch to touch; Capital() carries the sentence cap
                // the bare switch name did not need.
                return DutyDay.InspectionLights
                    .Select(light => new DutyStepView(
                        Capital(Messages.DutyLightName(light.ToString())),
                        (state.LightsSeen & light) != 0))
                    .ToList();

            case DayPhase.Ready:
                return state.TrailerPending
                    ? new List<DutyStepView> { new("Remorque : vérifiée à l'attelage", false) }
                    : new List<DutyStepView>();

            default:
                return new List<DutyStepView>();
        }
    }

    /// <summary>Uppercases the first character of a text.</summary>
    private static string Capital(string text) =>
        text.Length == 0 ? text : char.ToUpperInvariant(text[0]) + text[1..];

    /// <summary>
    /// The day grid: a window starting on the whole game hour of the first span, growing
    /// to cover the day (at least six hours, at most 24), with the day's spans banded by
    /// status and the clock's position as a progress marker. All the fractions stay
    /// exactly derivable from the day, so live values come from re-running this, never
    /// from storing them.
    /// </summary>
    public static DutyGridView GridOf(DutyDay day, DateTimeOffset now)
    {
        IReadOnlyList<DutySpan> spans = DutyTrace.Spans(day.State, now);
        TimeZoneInfo zone = day.DayZone;
        // The sector starts on a whole game hour in the earliest span.
        DateTimeOffset firstMoment = spans.Count > 0 ? spans[0].From : now;
        DateTimeOffset firstLocal = TimeZoneInfo.ConvertTime(firstMoment, zone);
        double floorHours = Math.Floor(firstLocal.TimeOfDay.TotalHours);
        // Backs the first moment up to its whole local hour: at 08:47 local, subtracting 47
        // minutes puts the window start on 08:00 in the day's zone.
        DateTimeOffset windowStart = firstMoment - (firstLocal.TimeOfDay - TimeSpan.FromHours(floorHours));
        DateTimeOffset lastMoment = spans.Count > 0 ? spans[^1].To : now;
        // The window reaches whichever is later, the last span's end or the clock, so an open day
        // still covers now.
        DateTimeOffset end = lastMoment > now ? lastMoment : now;
        // The span is rounded up to whole hours plus one so the last partial hour still fits, then
        // held to 6..24. Example: window 08:00, end 13:20 gives ceil(5.33)+1 = 7 hours.
        double hours = Math.Clamp(Math.Ceiling((end - windowStart).TotalHours) + 1, GridMinHours, 24);
        // Fractions are over a full 24-hour day regardless of how many hours the grid shows, so a
        // band from 08:00 to 14:00 with the window at 08:00 runs 0 to 0.25.
        double Fraction(DateTimeOffset moment) => (moment - windowStart).TotalHours / 24.0;
        List<DutyBandView> bands = new(spans.Select(span =>
            new DutyBandView(Fraction(span.From), Fraction(span.To), span.Status)));
        // A day without a start has no clock marker.
        double clockFraction = day.State.DayStartedAt == null ? -1 : Fraction(now);
        return new DutyGridView(floorHours, hours, bands, clockFraction);
    }

    /// <summary>The day's newest log lines, newest first, with their HH:mm:ss times in the day's zone.</summary>
    private static List<DutyLogRow> RecentOf(DutyDay day)
    {
        TimeZoneInfo zone = day.DayZone;
        // Newest first: reversed before taking, so the five latest lines show, or fewer on a short
        // day.
        return day.State.Lines.AsEnumerable().Reverse().Take(RecentLines).Select(line =>
                new DutyLogRow(
                    TimeZoneInfo.ConvertTime(line.Wall, zone).ToString("HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture),
                    Messages.DutyLineText(line, day.Rules),
                    line.Status, line.Kind == DutyLineKind.Offence))
            .ToList();
    }

    /// <summary>
    /// The live gauge row: the clock first, then the truck readings the driver sees on
    /// the road (speed against the limit, fuel, air), speed and air tinted when out of
    /// bounds. A missing air reading degrades to a dash with the reason, never a fake level.
    /// </summary>
    private static List<DutyGaugeView> GaugesOf(DutyDay day, TelemetrySnapshot? live, DutyClockView clock)
    {
        JournalRules rules = day.Rules;
        List<DutyGaugeView> gauges = new()
        {
            new DutyGaugeView("Conduite restante", clock.Text, clock.Detail,
                clock.UsedFraction, clock.HasDay, clock.Level),
        };

        if (live == null)
            return gauges;

        double limitKmh = live.SpeedLimitKmh;
        // A zero or negative limit means no posted limit is read, so speeding is never flagged
        // then; otherwise the speeding tolerance is added before comparing.
        bool overLimit = limitKmh > 0 && live.SpeedKmh > limitKmh + rules.Speeding.ToleranceKmh;
        // The speed bar tops out at 125% of the limit, e.g. 125 km/h at a 100 limit; with no limit
        // it uses 100 km/h, or the current speed if higher, so the bar never overflows.
        double scale = limitKmh > 0 ? limitKmh * 1.25 : Math.Max(100, live.SpeedKmh);
        gauges.Add(new DutyGaugeView("Vitesse",
            Messages.DutySpeedValue(live.SpeedKmh, limitKmh), string.Empty,
            Math.Clamp(live.SpeedKmh / scale, 0, 1), true,
            overLimit ? DutyLevel.Bad : DutyLevel.Good));

        gauges.Add(new DutyGaugeView("Carburant",
            Messages.FormatLitres(live.FuelLitres),
            live.FuelRangeKm > 0 ? "autonomie " + Messages.FormatKm(live.FuelRangeKm) : string.Empty,
            0, false, DutyLevel.Good));

        TruckDetails? details = live.Details;
        if (details != null)
        {
            // Air counts as bad on either dashboard warning switch, or when pressure is at or
            // below a known warning level; a zero warning level skips the pressure test.
            bool airBad = live.Has(TruckSwitches.AirWarning) || live.Has(TruckSwitches.AirEmergency) ||
                          (details.AirWarningPsi > 0 && details.AirPressurePsi <= details.AirWarningPsi);
            gauges.Add(new DutyGaugeView("Pression d'air",
                string.Create(System.Globalization.CultureInfo.GetCultureInfo("fr-CA"), $"{details.AirPressurePsi:0} psi"),
                Messages.DutyAirDetail(details.AirWarningPsi), 0, false,
                airBad ? DutyLevel.Bad : DutyLevel.Good));
        }
        else
        {
            gauges.Add(new DutyGaugeView("Pression d'air", "—", "pas lue (plugin à mettre à jour)", 0, false, DutyLevel.Good));
        }
        return gauges;
    }
}

/// <summary>One day's clock readings in game minutes: elapsed and limits for driving, on duty
/// and the window, the pauses, and the cycle's on-duty minutes.</summary>
public sealed record DutyClock(
    double DrivingMinutes, double OnDutyMinutes, double WindowMinutes,
    long DrivingLimit, long OnDutyLimit, long WindowLimit,
    int PausesTaken, int PausesAllowed,
    double CycleOnDutyMinutes)
{
    /// <summary>The rule time still left under the tightest of the three limits.</summary>
    public double DrivingLeftMinutes => Math.Max(0, Math.Min(DrivingLimit - DrivingMinutes,
        Math.Min(OnDutyLimit - OnDutyMinutes, WindowLimit - WindowMinutes)));
}
