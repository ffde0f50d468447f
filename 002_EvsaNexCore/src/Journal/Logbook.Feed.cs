using EvsaNex.Core.Game;
using EvsaNex.Core.Localization;
using EvsaNex.Core.Manifest;
using EvsaNex.Core.Saves;

namespace EvsaNex.Core.Journal;

public sealed partial class Logbook
{
    /// <summary>Least time between two harsh brakes that are both recorded.</summary>
    private static readonly TimeSpan HarshBrakingCooldown = TimeSpan.FromSeconds(15);

    /// <summary>Traite un mouvement, en ignorant ceux déjà traités.</summary>
    public void Apply(DriveSample sample)
    {
        _profile = ProfileTimeline.ProfileAt(State, sample.Session, sample.Wall);
        var previous = State.LastSample;
        // Samples at or before the last one seen are ignored, so replays and clock steps back
        // cannot count time twice.
        if (previous is not null && sample.Wall <= previous.Wall)
        {
            return;
        }

        State.LastSample = sample;
        NoteClock(sample);
        // The first sample only sets the starting point, because every count below needs a
        // previous sample.
        if (previous is null)
        {
            return;
        }

        AdvanceDuty(previous, sample);
        var gap = sample.Wall - previous.Wall;
        // Time counts toward the active job only within one session, across a gap of at most
        // MaxWheelGap, while not paused.
        var isContinuous = sample.Session == previous.Session && gap <= MaxWheelGap && !sample.IsPaused;
        if (isContinuous && State.Active is { } job)
        {
            job.RealSeconds += gap.TotalSeconds;
        }

        WatchSpeed(sample, isContinuous);
        if (isContinuous)
        {
            // Braking is judged only between continuous samples, since a gap would make the
            // deceleration meaningless.
            WatchBraking(previous, sample, gap);
        }
    }

    /// <summary>Applies a company reading from a save, unless a newer one is already known for its profile.</summary>
    public bool ApplyCompany(CompanySnapshot company)
    {
        var key = ProfileLocator.KeyOf(company.Profile);
        // An equal timestamp is also refused, so the first reading taken at a given instant is the
        // one kept.
        if (State.Companies.TryGetValue(key, out var known) && known.At >= company.At)
        {
            return false;
        }

        State.Companies[key] = company;
        return true;
    }

    /// <summary>Notes the game driving clock so every session can be lined up afterwards.</summary>
    private void NoteClock(DriveSample sample)
    {
        // A driving run is only followed while it is still open and its end has been seen.
        if (State.DrivingRuns is [.., { } last] && last.EndedAt is null && !last.IsEndUnseen)
        {
            SaveSwitch.Note(last, sample, _profile, _clockProfile, Rules.HoursOfService.TimeSkipMinutes);
        }

        // The profile is noted after SaveSwitch so it sees both the profile of this sample and the
        // one before it.
        _clockProfile = _profile;
    }

    /// <summary>Avance les heures de service à partir de la dernière observation.</summary>
    private void AdvanceDuty(DriveSample previous, DriveSample sample)
    {
        // Changing the clock basis starts the count over.
        if (!string.Equals(State.Hours.Basis, Basis, StringComparison.Ordinal))
        {
            // Counts from the other basis cannot be compared with this one, so they are wiped.
            State.Hours = new() { Basis = Basis };
        }

        if (Rules.HoursOfService.IsRealTime)
        {
            AdvanceRealDuty(previous, sample);
            return;
        }

        AdvanceGameDuty(previous, sample);
    }

    /// <summary>Avance les heures de service selon l'horloge murale.</summary>
    private void AdvanceRealDuty(DriveSample previous, DriveSample sample)
    {
        var rules = Rules.HoursOfService;
        var hours = State.Hours;
        var seconds = (sample.Wall - previous.Wall).TotalSeconds;

        // Duty segments are placed on local minutes of the configured day time zone.
        var dayBefore = LocalMinute(previous.Wall);
        var dayAfter = LocalMinute(sample.Wall);

        // Restarting the game has no matching record to compute, so the time is counted as rest.
        if (sample.Session != previous.Session)
        {
            // A change of session has no telemetry to compare, so the whole gap is counted as
            // rest.
            Rest(seconds);
            AddDuty(dayBefore, dayAfter, DutyStatus.Rest);
            return;
        }

        if (seconds > MaxWheelGap.TotalSeconds || sample.IsPaused)
        {
            // A longer break in telemetry is only counted when the vehicle demonstrably did not move while
            // it was unseen; otherwise the driving cycle is carried through rather than started afresh, so
            // a paused game buys neither a break nor an erased cycle.
            if (IsParkedThrough(previous, sample))
            {
                Rest(seconds);
                AddDuty(dayBefore, dayAfter, DutyStatus.Rest);
            }

            // A paused or unseen stretch is counted as nothing at all unless it is proven to be
            // parked: neither driving nor rest.
            return;
        }

        // Standing still with the engine off is rest.
        var moving = rules.IsMoving(sample.SpeedMs);
        if (!moving && !sample.IsEngineOn)
        {
            Rest(seconds);
            AddDuty(dayBefore, dayAfter, DutyStatus.Rest);
            return;
        }

        // Idling ends the rest, but driving time only counts once the truck has moved since the last break.
        hours.RestRealSeconds = 0;
        hours.PauseCounted = false;
        hours.HasMovedSinceBreak |= moving;
        AddDuty(dayBefore, dayAfter, moving ? DutyStatus.Driving : DutyStatus.OnDuty);
        // Until the truck moves after a break, idling is logged on duty but adds no driving time.
        if (!hours.HasMovedSinceBreak)
        {
            return;
        }

        hours.DrivingRealSeconds += seconds;
        foreach (var totals in TotalsToCount())
        {
            totals.DrivingRealSeconds += seconds;
        }

        ChargeOvertime(sample);
    }

    /// <summary>Whether the vehicle demonstrably did not move across a stretch telemetry stopped reporting.</summary>
    private bool IsParkedThrough(DriveSample previous, DriveSample sample) => IsParkedThrough(
        Rules.HoursOfService, previous.IsEngineOn, previous.SpeedMs, previous.OdometerKm,
        sample.IsEngineOn, sample.SpeedMs, sample.OdometerKm);

    /// <summary>The parked-through demonstration, without the rest of the engine, so the tests can build one directly.</summary>
    internal static bool IsParkedThrough(HoursOfServiceRules hours, bool wasEngineOn, double wasSpeedMs,
        double wasOdometerKm, bool isEngineOn, double speedMs, double odometerKm) =>
        // A break only continues while the vehicle demonstrably did not drive away: the engine off and no
        // speed at both ends, and the odometer agrees.
        !wasEngineOn && !isEngineOn && !hours.IsMoving(wasSpeedMs) && !hours.IsMoving(speedMs)
        && Math.Abs(odometerKm - wasOdometerKm) < ParkedOdometerKm;

    /// <summary>Counts a continuous break, which restores the cycle once long enough and is one pause per cycle.</summary>
    private void Rest(double seconds)
    {
        var rules = Rules.HoursOfService;
        var hours = State.Hours;
        hours.RestRealSeconds += seconds;
        // A full break resets the whole cycle; only a shorter pause that is still long enough
        // counts as one pause, and only once per continuous rest.
        if (hours.RestRealSeconds >= rules.BreakRealMinutes * 60)
        {
            hours.DrivingRealSeconds = 0;
            hours.DrivingMinutes = 0;
            hours.OvertimeOffences = 0;
            hours.HasMovedSinceBreak = false;
            hours.PausesTaken = 0;
            hours.PauseCounted = false;
        }
        else if (rules.HasPauses && hours.HasMovedSinceBreak && !hours.PauseCounted
            && hours.RestRealSeconds >= rules.PauseRealMinutes * 60)
        {
            hours.PauseCounted = true;
            // Pauses are capped at PausesPerBreak; extra pauses do not lengthen the limit further.
            if (hours.PausesTaken < rules.PausesPerBreak)
            {
                hours.PausesTaken++;
            }
        }
    }

    /// <summary>Minutes since the Unix epoch on the clock of the configured day time zone, wherever the PC sits.</summary>
    private long LocalMinute(DateTimeOffset wall)
    {
        // The zone is looked up once; a fixed offset stands in when it is unknown.
        _dayZone ??= EventTimes.FindZone(Rules.HoursOfService.DayTimeZone)
            ?? TimeZoneInfo.CreateCustomTimeZone("community", TimeSpan.FromHours(Rules.Week.UtcOffsetHours), "community", "community");
        // ConvertTime gives wall-clock time in the zone, and its DateTime is measured from the
        // epoch as if it were UTC, so minutes follow local midnight, including daylight-saving
        // shifts.
        var local = TimeZoneInfo.ConvertTime(wall, _dayZone);
        return (long)Math.Floor((local.DateTime - DateTime.UnixEpoch).TotalMinutes);
    }

    /// <summary>Avance les heures de service selon l'horloge de jeu, repère en secours.</summary>
    private void AdvanceGameDuty(DriveSample previous, DriveSample sample)
    {
        var rules = Rules.HoursOfService;
        // Cast to long before subtracting so a clock that went backwards gives a negative
        // difference instead of wrapping.
        var gameElapsed = (long)sample.GameMinutes - (long)previous.GameMinutes;

        // A game clock that went backwards erases what lay ahead rather than inventing rest.
        if (gameElapsed < 0)
        {
            // Segments at or after the new game time would otherwise overlap the new timeline.
            State.Duty.RemoveAll(segment => segment.Start >= (long)sample.GameMinutes);
            gameElapsed = 0;
        }

        // A jump of the game clock beyond TimeSkipMinutes, a new session or a pause is treated as
        // rest, not as driving.
        var isMoving = sample.Session == previous.Session && gameElapsed <= rules.TimeSkipMinutes && !sample.IsPaused;
        var isDriving = isMoving && rules.IsMoving(sample.SpeedMs);
        var status = isDriving ? DutyStatus.Driving : isMoving && sample.IsEngineOn ? DutyStatus.OnDuty : DutyStatus.Rest;
        if (gameElapsed > 0)
        {
            AddDuty(previous.GameMinutes, sample.GameMinutes, status);
        }

        var hours = State.Hours;
        if (status == DutyStatus.Driving)
        {
            hours.DrivingMinutes += gameElapsed;
            foreach (var totals in TotalsToCount())
            {
                totals.DrivingGameMinutes += gameElapsed;
            }

            // Driving resets rest on both clocks, so a break must be continuous to count.
            hours.RestGameMinutes = 0;
            hours.RestRealSeconds = 0;
            ChargeOvertime(sample);
            return;
        }

        if (status == DutyStatus.OnDuty)
        {
            hours.RestGameMinutes = 0;
            hours.RestRealSeconds = 0;
            return;
        }

        hours.RestGameMinutes += gameElapsed;
        hours.RestRealSeconds += (sample.Wall - previous.Wall).TotalSeconds;
        // A break is complete on either clock, whichever reaches its threshold first.
        if (hours.RestGameMinutes >= rules.BreakMinutes || hours.RestRealSeconds >= rules.BreakRealMinutes * 60)
        {
            hours.DrivingMinutes = 0;
            hours.OvertimeOffences = 0;
        }
    }

    /// <summary>Checks driving time against the limit, charging one offence per full interval beyond it.</summary>
    private void ChargeOvertime(DriveSample sample)
    {
        var rules = Rules.HoursOfService;
        // While duty mode is counting hours it charges overtime itself, so it is not charged twice
        // here.
        if (!rules.Enabled || IsDutyCountingHours)
        {
            return;
        }

        var driven = DrivenMinutes;
        var beyond = driven - (rules.IsRealTime ? rules.LimitAfter(State.Hours.PausesTaken) : rules.MaxDrivingMinutes);
        // One offence per full interval beyond the limit; for example 70 minutes beyond with a
        // 30-minute interval makes 2.
        var eligible = beyond <= 0 ? 0 : beyond / rules.OvertimeIntervalMinutes;
        // Only the shortfall since the last call is charged, because OvertimeOffences stays in the
        // state.
        while (State.Hours.OvertimeOffences < eligible)
        {
            State.Hours.OvertimeOffences++;

            // One stable id per offence; OvertimeOffences is persisted, so redelivery still agrees.
            var anchor = rules.IsRealTime ? sample.Wall.ToUnixTimeSeconds() : sample.GameMinutes;
            AddOffence(
                $"hos-{sample.Session}-{anchor}-{State.Hours.OvertimeOffences}",
                sample.Wall, rules.OvertimeOffence, 0, Messages.OffenceHoursDetail(driven, rules.IsRealTime));
        }
    }

    /// <summary>Records a duty segment, merging it with the previous one when the status is unchanged.</summary>
    private void AddDuty(long start, long end, DutyStatus status)
    {
        if (end <= start)
        {
            return;
        }

        DutySegment.Append(State.Duty, start, end, status);

        // Four whole days of segments are kept.
        var oldest = end - DutyDaysKept * MinutesPerDay;
        State.Duty.RemoveAll(segment => segment.End < oldest);
    }

    /// <summary>Watches for speeding and charges sustained episodes the game did not fine.</summary>
    private void WatchSpeed(DriveSample sample, bool isContinuous)
    {
        var rules = Rules.Speeding;

        // A speed is only judged on continuous samples with a known limit; otherwise over is zero,
        // which ends any episode.
        var over = rules.Enabled && isContinuous && sample.LimitMs > 0
            ? (sample.SpeedMs - sample.LimitMs) * 3.6
            : 0.0;
        if (over > rules.ToleranceKmh)
        {
            // The episode keeps the speed and limit at its worst moment for the offence detail.
            _speeding ??= new(sample.Wall);
            _speeding.Last = sample.Wall;
            if (over > _speeding.WorstOverKmh)
            {
                _speeding.WorstOverKmh = over;
                _speeding.SpeedKmh = sample.SpeedMs * 3.6;
                _speeding.LimitKmh = sample.LimitMs * 3.6;
            }

            return;
        }

        if (_speeding is not { } episode)
        {
            return;
        }

        // Any sample within tolerance closes the episode, even one that is not charged.
        _speeding = null;
        var sustained = (episode.Last - episode.Start).TotalSeconds;
        // Duration makes the merge work whether the game fine came before or after the episode
        // ended.
        var mergedWithGameFine = (episode.Last - _lastGameSpeedingFine).Duration()
            .TotalSeconds <= rules.MergeWithGameFineSeconds;

        // Only the tiers the worst sampled speed reached are considered, from the lightest up; the last
        // one reached wins, so a short spike still identifies the band it belongs to.
        var tier = rules.Tiers.LastOrDefault(candidate => episode.WorstOverKmh >= candidate.OverKmh);
        // An episode shorter than SustainSeconds, one the game fined, or one that reached no tier
        // is dropped.
        if (sustained < rules.SustainSeconds || episode.WasFinedByGame || mergedWithGameFine || tier is null)
        {
            return;
        }

        AddOffence(
            $"spd-{sample.Session}-{episode.Start.ToUnixTimeSeconds()}",
            episode.Last, tier.Offence, 0, Messages.OffenceSpeedDetail(episode.SpeedKmh, episode.LimitKmh));
    }

    /// <summary>Watches a hard stop.</summary>
    private void WatchBraking(DriveSample previous, DriveSample sample, TimeSpan gap)
    {
        var rules = Rules.HarshBraking;

        // Too short or too long a gap between samples says nothing about the deceleration.
        if (!rules.Enabled || gap.TotalSeconds < 0.2
            || gap.TotalSeconds > 3
            || previous.SpeedMs * 3.6 < rules.MinimumSpeedKmh
            || (previous.SpeedMs - sample.SpeedMs) / gap.TotalSeconds < rules.DecelerationMs2
            || sample.Wall - _lastHarshBraking <= HarshBrakingCooldown)
        {
            return;
        }

        _lastHarshBraking = sample.Wall;
        AddOffence($"brk-{sample.Session}-{sample.Wall.ToUnixTimeMilliseconds()}", sample.Wall,
            rules.Offence, 0, Messages.OffenceBrakingDetail(previous.SpeedMs * 3.6, sample.SpeedMs * 3.6));
    }

    /// <summary>Records an offence once, with the points the permit charges for it.</summary>
    private void AddOffence(string id, DateTimeOffset at, string type, long gameFine, string detail)
    {
        // Ids are the deduplication key for every source of offence.
        if (State.Offences.Any(offence => offence.Id == id))
        {
            return;
        }

        var rule = Rules.OffenceFor(type);
        var added = new Offence
        {
            Id = id,
            At = at,
            Type = type,
            Label = rule.Label,
            GameFine = gameFine,
            IsFromGame = rule.IsFromGame,
            Detail = detail,
            Profile = _profile,
        };
        State.Offences.Add(added);
        // Points come from recomputing the whole permit with this offence included, since what it
        // costs can depend on the others.
        var points = PermitCalculator.Tickets(State.Offences, Rules)[id].Points;
        added.Points = points;
        added.Charged = points;
        // Trimming comes after the points are worked out, so they are based on the full history.
        TrimOffences(State.Offences, Rules);
    }

    /// <summary>Drops offences beyond the history kept, and the oldest of those that are not game fines beyond their cap.</summary>
    internal static void TrimOffences(List<Offence> offences, JournalRules rules)
    {
        if (offences.Count == 0)
        {
            return;
        }

        // The horizon counts back from the newest offence, not from now, so a restored old file
        // keeps its history.
        var horizon = offences.Max(offence => offence.At).AddMonths(-rules.Saaq.HistoryMonths);
        offences.RemoveAll(offence => offence.At < horizon);
        // Game fines are never dropped by the cap, only by the history window.
        var uncounted = offences.Where(offence => !PermitCalculator.IsGameFine(offence)).ToList();
        if (uncounted.Count > MaxUncountedOffences)
        {
            var oldest = uncounted.OrderBy(offence => offence.At)
                .Take(uncounted.Count - MaxUncountedOffences).ToHashSet();
            offences.RemoveAll(oldest.Contains);
        }
    }
}
