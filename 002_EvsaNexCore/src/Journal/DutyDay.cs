using System.Runtime.InteropServices;
using EvsaNex.Core.Manifest;
using EvsaNex.Core.Telemetry;

namespace EvsaNex.Core.Journal;

/// <summary>
/// The electronic logbook of one driver. <see cref="DutyDayState"/> is what is written; every phase is a
/// method of this object, so two readings and one pressure drop are enough to test them.
///
/// One rule holds for all of them: a reading that does not move forward in wall time produces no line and
/// charges no hour.
/// </summary>
public sealed partial class DutyDay(JournalRules rules, DutyDayState state)
{
    /// <summary>Caps on the lists kept in the state: beyond them the oldest entries are dropped.</summary>
    internal const int MaxLines = 2_000;
    internal const int MaxDays = 60;
    internal const int MaxOffences = 400;
    internal const int MaxTrack = 800;

    /// <summary>The day's dates are read where the community lives. Memoised: it scans the system zone
    /// list, and <see cref="LocalDay"/> runs on every reading of a long drive.</summary>
    TimeZoneInfo? _dayZone;

    public TimeZoneInfo DayZone => _dayZone ??=
        EventTimes.FindZone(Hours.DayTimeZone)
        ?? TimeZoneInfo.CreateCustomTimeZone("community", TimeSpan.FromHours(Rules.Week.UtcOffsetHours), "community", "community");

    /// <summary>
    /// The game's offence for an avoided weighing. Such a fine, shortly after a weigh station was
    /// declared, is linked to that declaration.
    /// </summary>
    public const string WeighFine = "avoid_weighing";

    public JournalRules Rules { get; } = rules;
    public DutyDayState State { get; } = state;

    HoursOfServiceRules Hours => Rules.HoursOfService;
    InspectionRules Inspection => Rules.Inspection;

    /// <summary>Where the game's fines record is read from.</summary>
    public Func<EvsaNex.Core.Game.FinesRecord>? Fines { get; init; }

    /// <summary>The current record, or one that charges where no source is given.</summary>
    public EvsaNex.Core.Game.FinesRecord FinesNow => Fines is { } fines
        ? fines()
        : new EvsaNex.Core.Game.FinesRecord { State = EvsaNex.Core.Game.FinesState.On, Since = DateTimeOffset.MinValue };

    /// <summary>Off: the day is still written, but no offence is charged.</summary>
    public bool IsFinesOn => FinesNow is { State: EvsaNex.Core.Game.FinesState.On };

    /// <summary>What the logbook says of this reading. A truck moving off duty is being driven.</summary>
    public DutyStatus StatusOf(DayPhase phase, DutyReading reading) => phase switch
    {
        DayPhase.OffDuty or DayPhase.PersonalUse => Hours.IsMoving(reading.SpeedMs) ? DutyStatus.Driving : DutyStatus.Rest,
        DayPhase.Pause => DutyStatus.Rest,
        DayPhase.Sleeper => DutyStatus.Sleeper,
        DayPhase.Driving => Hours.IsMoving(reading.SpeedMs) || (reading.IsEngineOn && !State.IdleOnDuty) ? DutyStatus.Driving : DutyStatus.OnDuty,
        _ => DutyStatus.OnDuty,
    };

    /// <summary>What the logbook says right now, also without any reading to hand.</summary>
    public DutyStatus Status => State.Last is { } last ? StatusOf(State.Phase, last) : DutyStatus.Rest;

    /// <summary>Whether a duty day is open: started and not yet ended.</summary>
    public bool IsDayStarted => State.DayStartedAt is not null;

    /// <summary>Takes a reading; only a reading that was accepted notes the fines and the status.</summary>
    public void Take(DutyReading reading)
    {
        var previous = State.Last;
        TakeCore(reading);
        // Take compares the Last reference because TakeCore only replaces it when the reading is
        // accepted; a refused reading, one not later in wall time, leaves it as it was, so no
        // fines line and no status point are written for it.
        if (!ReferenceEquals(State.Last, previous)) { NoteFines(reading); NoteStatus(reading); }
    }

    /// <summary>Once per started day, a line says that the game's fines are not charging.</summary>
    void NoteFines(DutyReading reading)
    {
        if (IsDayStarted && !State.FinesOffToday && !IsFinesOn)
        {
            State.FinesOffToday = true;
            AddLine(reading, DutyLineKind.FinesOff, FinesNow?.State == EvsaNex.Core.Game.FinesState.Off ? DutyReason.FinesOff : DutyReason.FinesUnknown);
        }
    }

    /// <summary>A status only at the moment it changes, never per game tick: equal neighbours are
    /// refused, so polling at 10 Hz still writes a transition.</summary>
    void NoteStatus(DutyReading reading)
    {
        var status = StatusOf(State.Phase, reading);
        if (State.Track.Count is not 0 && State.Track[^1].Status == status) return;
        State.Track.Add(new DutyTrackPoint(reading.Wall, status));
        Trim(State.Track, MaxTrack);
    }

    void TakeCore(DutyReading reading)
    {
        var previous = State.Last;
        // Equal or earlier wall times are dropped here before anything is stored, which keeps
        // every interval below strictly positive and stops a replayed reading from charging its
        // hours twice.
        if (previous is not null && reading.Wall <= previous.Wall) return;

        State.Last = reading;
        if (State.IsModeOn && State.ModeOnSince is null) State.ModeOnSince = reading.Wall;
        // The first reading after start or after the mode is switched on only sets the baseline.
        // No interval exists yet, so no hours are charged.
        if (previous is null) { State.WasMoving = Hours.IsMoving(reading.SpeedMs); return; }

        var seconds = (reading.Wall - previous.Wall).TotalSeconds;
        if (reading.Session != previous.Session)
        {
            // A new session means the game was closed in between. That gap is judged as a closure,
            // and Follow then runs with zero seconds so the hours of the gap are never charged as
            // driving.
            GameClosed(reading, seconds);
            // A truck is never taken as already moving across a session change, so the first
            // motion in the new session counts as a start.
            State.WasMoving = false;
            if (!reading.IsPaused) Follow(reading, previous, 0);
            return;
        }

        // A paused game or a long gap between readings is checked as a rest.
        var resting = reading.IsPaused || seconds > Logbook.MaxWheelGap.TotalSeconds;
        if (resting) RestThrough(previous, reading, seconds);

        // A paused game has already had its gap judged as a rest, and it is not followed through
        // the phases.
        if (reading.IsPaused) return;
        Follow(reading, previous, resting ? 0 : seconds);
    }

    /// <summary>
    /// A gap during which the truck stayed parked counts as rest: after a closed day, during a pause, or
    /// in the sleeper with the parking brake set.
    /// </summary>
    void RestThrough(DutyReading previous, DutyReading reading, double seconds)
    {
        // Only a truck that stayed parked from one reading to the next can rest through the gap.
        // If it moved in between, the gap earns nothing.
        if (seconds <= 0 || !Logbook.IsParkedThrough(Hours, previous.IsEngineOn, previous.SpeedMs, previous.OdometerKm, reading.IsEngineOn, reading.SpeedMs, reading.OdometerKm)) return;

        // After a day ended by the driver, the gap counts toward the break before any other rest.
        if (State.AwaitingRest && !IsDayStarted) { RestAfterDay(reading, seconds); return; }
        // The sleeper needs the parking brake set at both ends of the gap. A pause does not.
        var sleeping = State.Phase == DayPhase.Sleeper && previous.IsParkingBrakeOn && reading.IsParkingBrakeOn;
        if (!(State.Phase == DayPhase.Pause || sleeping) || !IsDayStarted) return;

        CountHours(reading, seconds);
        // The flag false tells the rest follower that the truck did not move, so it does not end
        // the rest.
        if (State.Phase == DayPhase.Pause) FollowPause(reading, seconds, false);
        else FollowSleeper(reading, seconds, false);
    }

    /// <summary>The game was closed between two snapshots: the wall clock advanced, the game did not.</summary>
    void GameClosed(DutyReading reading, double seconds)
    {
        if (!IsDayStarted)
        {
            if (State.AwaitingRest) RestAfterDay(reading, seconds);
            return;
        }

        // A rest already started on board: leaving the game does not lose it.
        if (State.Phase is DayPhase.Pause or DayPhase.Sleeper) State.RestSeconds += seconds;

        // A closure as long as a break ends the day; one as long as a pause counts as a pause.
        if (seconds >= Hours.BreakRealMinutes * 60) { EndDay(reading, State.Phase == DayPhase.Sleeper ? DutyReason.SleeperReset : DutyReason.GameClosed); return; }
        // PauseCounted is cleared again because no pause phase is open; the next pause the driver
        // declares starts a fresh count.
        if (State.Phase is not DayPhase.Pause and not DayPhase.Sleeper && seconds >= Hours.PauseRealMinutes * 60) { CountPause(reading, DutyReason.GameClosed); State.PauseCounted = false; }
    }

    /// <summary>
    /// Without readings: once a full break has passed since the last one and the game is closed, the day
    /// is ended or the rest after it completed. Returns whether that happened.
    /// </summary>
    public bool FollowNoGame(DateTimeOffset now, Func<bool> isGameClosed)
    {
        // Returns false when the mode is off, before the first reading, or when there is no day
        // and no rest pending.
        if (!State.IsModeOn || State.Last is not { } last || !(IsDayStarted || State.AwaitingRest)) return false;
        var seconds = (now - last.Wall).TotalSeconds;
        // Example: with a break of 600 real minutes, nothing happens until 36,000 seconds have
        // passed since the last reading and the game reports that it is closed.
        if (seconds < Hours.BreakRealMinutes * 60 || !isGameClosed()) return false;

        // The truck of a closed game is not moving, whatever the last reading said.
        var stopped = last with { SpeedMs = 0d };

        if (!IsDayStarted) RestAfterDay(stopped, seconds);
        else
        {
            if (State.Phase is DayPhase.Pause or DayPhase.Sleeper) State.RestSeconds += seconds;
            EndDay(stopped, State.Phase == DayPhase.Sleeper ? DutyReason.SleeperReset : DutyReason.GameClosed);
        }

        // NoteStatus is called directly because no reading was taken, so Take did not note the
        // status.
        NoteStatus(stopped);
        return true;
    }

    void Follow(DutyReading reading, DutyReading previous, double seconds)
    {
        var isMoving = Hours.IsMoving(reading.SpeedMs);
        // A start is only the edge from still to moving. Off-duty driving is charged at that edge,
        // not on every moving reading.
        var started = isMoving && !State.WasMoving;
        State.WasMoving = isMoving;

        // Trailer coupling and repairs are followed in every phase, including before the day
        // starts.
        FollowTrailer(previous, reading);
        FollowRepairs(reading);

        // The idle clock belongs to the driving phase alone. Any other phase resets it, so it does
        // not carry over into the next driving stretch.
        if (State.Phase != DayPhase.Driving) { State.StoppedSeconds = 0; State.IdleOnDuty = false; }

        // The rest after a day survives a closed game, up to the break.
        if (State.AwaitingRest && !IsDayStarted)
        {
            // Moving or running the engine starts the rest over.
            if (isMoving || reading.IsEngineOn) State.RestAfterDaySeconds = 0;
            else RestAfterDay(reading, seconds);
        }

        switch (State.Phase)
        {
            case DayPhase.OffDuty:
                if (started) ChargeOffDutyDriving(reading, DutyReason.NoDayStarted, 0);
                break;
            case DayPhase.PersonalUse:
                FollowPersonalUse(previous, reading, isMoving);
                break;
            case DayPhase.Driving:
                FollowIdle(reading, seconds, isMoving);
                break;
            case DayPhase.Arrived:
            case DayPhase.Ready:
                if (isMoving) Depart(reading);
                break;
            case DayPhase.Mechanical:
                FollowMechanical(previous, reading, seconds, isMoving);
                break;
            case DayPhase.Visual:
                FollowVisual(reading, isMoving);
                break;
            case DayPhase.WeighStation:
                // The weigh station phase ends once the speed is back above the weigh limit.
                if (reading.AbsoluteKmh > Hours.WeighMaxKmh) State.Phase = DayPhase.Driving;
                break;
            case DayPhase.Pause:
                FollowPause(reading, seconds, isMoving);
                break;
            case DayPhase.Sleeper:
                FollowSleeper(reading, seconds, isMoving);
                break;
            case DayPhase.Yard:
                FollowYard(reading);
                break;
        }

        // Hours and defects are charged only inside a started day. Driving before the day starts
        // is handled as off-duty driving.
        if (!IsDayStarted) return;
        CountHours(reading, seconds);
        // Defects are charged only while the truck is moving in the driving phase, so a truck
        // parked with a defect is not fined.
        if (isMoving && State.Phase == DayPhase.Driving) ChargeDefects(reading);
    }

    void CountHours(DutyReading reading, double seconds)
    {
        // StatusOf is taken before the phase changes again, so the interval is charged under the
        // status of the phase it ended in.
        switch (StatusOf(State.Phase, reading))
        {
            case DutyStatus.OnDuty or DutyStatus.Driving: State.OnDutySeconds += seconds; break;
            case DutyStatus.Sleeper: State.SleeperSeconds += seconds; break;
            default: State.OffDutySeconds += seconds; break;
        }

        if (StatusOf(State.Phase, reading) != DutyStatus.Driving) return;
        State.DrivingSeconds += seconds;
        // Over-limit seconds accrue only while driving over one of the limits, whichever is
        // checked first.
        if (OverReason(reading.Wall) is not { } reason) return;

        State.OverSeconds += seconds;
        if (!Hours.Enabled) return;

        // Each interval overrun is charged once.
        var count = (int)(State.OverSeconds / (Hours.OvertimeIntervalMinutes * 60d));
        // With fines off, the counter is raised silently so switching fines back on does not
        // charge the intervals already passed.
        if (!IsFinesOn) State.OvertimeOffences = Math.Max(State.OvertimeOffences, count);
        else while (State.OvertimeOffences < count)
        {
            State.OvertimeOffences++;
            State.HoursExceededToday++;
            AddOffence(reading, "hours_exceeded", reason, value: Math.Round(State.OverSeconds / 60d), count: State.OvertimeOffences);
        }
    }

    DutyReason? OverReason(DateTimeOffset now)
    {
        var clock = Clock(now);
        if (clock.DrivingMinutes > clock.DrivingLimit) return DutyReason.DrivingLimit;
        if (clock.OnDutyMinutes > clock.OnDutyLimit) return DutyReason.OnDutyLimit;
        if (clock.WindowMinutes > clock.WindowLimit) return DutyReason.WindowLimit;
        if (Hours.EnforceCycle && clock.CycleOnDutyMinutes > Hours.CycleOnDutyMinutes) return DutyReason.CycleLimit;
        return null;
    }

    /// <summary>The clock of the day: minutes so far and the limits, extended by the pauses taken.</summary>
    public DutyClock Clock(DateTimeOffset now)
    {
        var pauses = Hours.HasPauses ? Math.Min(State.PausesTaken, Hours.PausesPerBreak) : 0;
        // Example: if LimitAfter(2) is 660 and MaxDrivingMinutes is 600, each limit grows by 60
        // minutes. Pauses past PausesPerBreak add nothing.
        var breaksGranted = Hours.LimitAfter(pauses) - Hours.MaxDrivingMinutes;
        // The window opens with the day, not with the first metre driven; it never counts negative.
        var elapsed = State.DayStartedAt is { } started ? Math.Max(0, (now - started).TotalMinutes) : 0d;
        return new(
            State.DrivingSeconds / 60d, State.OnDutySeconds / 60d, elapsed,
            Hours.MaxDrivingMinutes + breaksGranted, Hours.MaxOnDutyMinutes + breaksGranted, Hours.WindowMinutes + breaksGranted,
            pauses, Hours.HasPauses ? Hours.PausesPerBreak : 0, CycleOnDutyMinutes(now));
    }

    /// <summary>On-duty minutes of the days of the cycle still in range, the open day included.</summary>
    public double CycleOnDutyMinutes(DateTimeOffset now)
    {
        var from = now.AddDays(-Hours.CycleDays);
        // Days kept are counted by their end time, and the open day is added only while it is
        // started. Trimming to MaxDays also limits how far back the cycle can reach.
        var seconds = State.Days.Where(day => day.End > from).Sum(day => day.OnDutySeconds) + (IsDayStarted ? State.OnDutySeconds : 0);
        return seconds / 60d;
    }

    /// <summary>The truck leaves: the phase becomes driving, a missing inspection is charged once.</summary>
    void Depart(DutyReading reading)
    {
        // InspectedBeforeRolling is fixed at the first departure, so an inspection finished later
        // does not change what the summary reports.
        if (!State.HasRolled) { State.HasRolled = true; State.InspectedBeforeRolling = State.InspectionDone; }

        // Charged once per day, and only with fines on. An inspection skipped while fines are off
        // is never charged later.
        if (!State.InspectionDone && !State.InspectionMissingCharged && IsFinesOn)
        {
            State.InspectionMissingCharged = true;
            AddOffence(reading, "inspection_missing", DutyReason.InspectionNotDone);
        }

        State.Phase = DayPhase.Driving;
        AddLine(reading, DutyLineKind.Departure, State.InspectionDone ? DutyReason.None : DutyReason.InspectionNotDone);
    }

    void FollowMechanical(DutyReading previous, DutyReading reading, double seconds, bool isMoving)
    {
        // Rolling ends the inspection at once; whatever was not done stays not done.
        if (isMoving) { Depart(reading); return; }

        if (!State.EngineOffDone)
        {
            // Engine-off time accrues only with the parking brake set and the engine off.
            // Restarting or releasing the brake throws the time away and says why.
            if (reading.IsParkingBrakeOn && !reading.IsEngineOn)
            {
                State.EngineOffSeconds += seconds;
                if (State.EngineOffSeconds >= Inspection.EngineOffSeconds)
                {
                    State.EngineOffDone = true;
                    AddLine(reading, DutyLineKind.EngineOffDone, value: Math.Round(State.EngineOffSeconds));
                }
            }
            else if (State.EngineOffSeconds > 0)
            {
                AddLine(reading, DutyLineKind.EngineOffTooShort, reading.IsEngineOn ? DutyReason.EngineStarted : DutyReason.ParkingBrakeOff, value: Math.Round(State.EngineOffSeconds));
                State.EngineOffSeconds = 0;
            }
            return;
        }

        // The air check needs the engine running so the compressor can build pressure.
        if (!reading.IsEngineOn) return;
        // Air passes when pressure is unknown, or when it is above the warning level and not
        // falling since the previous reading. A null warning level never passes a known pressure.
        if (reading.AirPressurePsi is not { } pressure || (reading.AirWarningPsi is { } warning && pressure > warning && pressure >= previous.AirPressurePsi.GetValueOrDefault()))
        {
            State.AirOk = true;
            AddLine(reading, DutyLineKind.AirPressureOk, reading.AirPressurePsi is null ? DutyReason.AirNotRead : DutyReason.None, value: reading.AirPressurePsi ?? 0);
            AddLine(reading, DutyLineKind.MechanicalDone);
            State.Phase = DayPhase.Visual;
            State.LightsSeen = TruckSwitches.None;
            // The visual step is tried at once with this same reading, so lights already on are
            // seen without waiting for the next reading.
            FollowVisual(reading, false);
        }
    }

    void FollowVisual(DutyReading reading, bool isMoving)
    {
        if (isMoving) { Depart(reading); return; }

        foreach (var light in InspectionLights)
        {
            // A light counts once it has been seen on at least once. The lights do not need to be
            // on together.
            if (!reading.Has(light) || (State.LightsSeen & light) != 0) continue;
            State.LightsSeen |= light;
            AddLine(reading, DutyLineKind.LightSeen, detail: light.ToString());
        }
        // The inspection finishes only when all five lights have been seen.
        if (InspectionLights.Any(light => (State.LightsSeen & light) == 0)) return;

        FindDefects(reading, TruckParts);
        if (reading.IsTrailerConnected)
        {
            FindDefects(reading, TrailerParts);
            AddLine(reading, DutyLineKind.TrailerChecked);
        }
        else if (reading.HasJob)
        {
            State.TrailerPending = true;
            AddLine(reading, DutyLineKind.TrailerPending);
        }

        State.InspectionDone = true;
        State.InspectionsToday++;
        State.Phase = DayPhase.Ready;
        // The value is the number of defects held, including those carried over from earlier days.
        AddLine(reading, DutyLineKind.InspectionDone, value: State.Defects.Count);
    }

    /// <summary>Uncoupling drops the trailer's defects; coupling after the inspection checks the
    /// trailer.</summary>
    void FollowTrailer(DutyReading previous, DutyReading reading)
    {
        if (previous.IsTrailerConnected && !reading.IsTrailerConnected)
        {
            // A trailer's defects are dropped when it is uncoupled, so a different trailer does
            // not inherit them. Coupling the same one again finds them again.
            State.Defects.RemoveAll(defect => TrailerParts.Contains(defect.Part));
            if (IsDayStarted) AddLine(reading, DutyLineKind.TrailerUncoupled);
            return;
        }

        // The trailer is checked on coupling only after the inspection. Before it, the visual step
        // checks the trailer.
        if (!previous.IsTrailerConnected && reading.IsTrailerConnected && IsDayStarted && State.InspectionDone)
        {
            State.TrailerPending = false;
            FindDefects(reading, TrailerParts);
            AddLine(reading, DutyLineKind.TrailerChecked);
        }
    }

    void FindDefects(DutyReading reading, IReadOnlyList<string> parts)
    {
        foreach (var part in parts)
        {
            var wear = WearOf(reading.Wear, part);
            // Below MinorWear a part is no defect. At MajorWear and above it is major.
            if (wear < Inspection.MinorWear) continue;

            var severity = wear >= Inspection.MajorWear ? DefectSeverity.Major : DefectSeverity.Minor;
            var existing = State.Defects.FirstOrDefault(defect => defect.Part == part);
            if (existing is not null)
            {
                existing.Wear = wear;
                // Severity only rises here. A lower wear updates the number but keeps Major.
                if (severity == DefectSeverity.Major && existing.Severity != DefectSeverity.Major)
                {
                    existing.Severity = DefectSeverity.Major;
                    AddLine(reading, DutyLineKind.DefectFound, DutyReason.MajorDefect, part, wear);
                }
                continue;
            }

            // FoundDay is used by Forbids to count the days allowed for a minor repair.
            State.Defects.Add(new Defect
            {
                Part = part, Severity = severity, Wear = wear,
                FoundAt = reading.Wall, FoundDay = State.DayNumber,
            });
            AddLine(reading, DutyLineKind.DefectFound, severity == DefectSeverity.Major ? DutyReason.MajorDefect : DutyReason.None, part, wear);
        }
    }

    /// <summary>A defect is gone as soon as the game shows its wear below the minor threshold.
    /// The trailer only where it is coupled.</summary>
    void FollowRepairs(DutyReading reading)
    {
        // The list is copied with ToList because defects are removed while it is being looped
        // over.
        foreach (var defect in State.Defects.ToList())
        {
            // Without the trailer its wear cannot be seen, so the defect is kept rather than taken
            // as repaired.
            if (TrailerParts.Contains(defect.Part) && !reading.IsTrailerConnected) continue;
            if (WearOf(reading.Wear, defect.Part) >= Inspection.MinorWear) continue;
            State.Defects.Remove(defect);
            AddLine(reading, DutyLineKind.DefectRepaired, detail: defect.Part);
        }
    }

    /// <summary>
    /// An unknown part has wear 0, so it is never a defect and counts as repaired.
    /// </summary>
    public static double WearOf(WearSnapshot wear, string part) => part switch
    {
        "engine" => wear.Engine,
        "transmission" => wear.Transmission,
        "cabin" => wear.Cabin,
        "chassis" => wear.Chassis,
        "wheels" => wear.Wheels,
        "trailer_body" => wear.TrailerBody,
        "trailer_chassis" => wear.TrailerChassis,
        "trailer_wheels" => wear.TrailerWheels,
        _ => 0,
    };

    /// <summary>Major always; minor once the days allowed for the repair have passed.</summary>
    public bool Forbids(Defect defect) =>
        defect.Severity == DefectSeverity.Major || State.DayNumber - defect.FoundDay >= Inspection.MinorRepairDays;

    /// <summary>One offence per forbidding defect per day.</summary>
    void ChargeDefects(DutyReading reading)
    {
        if (!IsFinesOn) return;
        foreach (var defect in State.Defects.Where(Forbids))
        {
            // ChargedDay makes the charge once per defect per day number, however many readings
            // the truck moves on.
            if (defect.ChargedDay == State.DayNumber) continue;
            defect.ChargedDay = State.DayNumber;
            State.DefectiveVehicleToday++;
            AddOffence(reading, "defective_vehicle", defect.Severity == DefectSeverity.Major ? DutyReason.MajorDefect : DutyReason.MinorDefectOverdue, defect.Part, defect.Wear, State.DefectiveVehicleToday);
        }
    }

    void FollowPause(DutyReading reading, double seconds, bool isMoving)
    {
        if (!isMoving && !reading.IsEngineOn)
        {
            // The pause counts only with the truck stopped and the engine off. A running engine
            // ends it.
            State.RestSeconds += seconds;
            if (!State.PauseCounted && State.RestSeconds >= Hours.PauseRealMinutes * 60) CountPause(reading);
            return;
        }

        // A pause already counted is kept when the truck leaves, and only one that was cut short
        // writes a line.
        if (!State.PauseCounted)
            AddLine(reading, DutyLineKind.PauseTooShort, isMoving ? DutyReason.Moved : DutyReason.EngineStarted, value: Math.Round(State.RestSeconds / 60d, 1));

        Resume(reading, isMoving);
    }

    /// <summary>A pause long enough extends the limits, up to the pauses allowed per break and only
    /// once the truck has rolled; otherwise it is written without extension.</summary>
    void CountPause(DutyReading reading, DutyReason reason = DutyReason.None)
    {
        State.PauseCounted = true;
        // Before the truck has rolled, a pause extends nothing, so resting at the start of the day
        // earns no extension.
        var earned = Hours.HasPauses && State.HasRolled && State.PausesTaken < Hours.PausesPerBreak;
        if (earned) State.PausesTaken++;
        var why = earned ? reason : !State.HasRolled ? DutyReason.NotRolledYet : DutyReason.NoPauseLeft;
        AddLine(reading, DutyLineKind.PauseCounted, why, value: earned ? Hours.PauseExtendsMinutes : 0);
    }

    void FollowSleeper(DutyReading reading, double seconds, bool isMoving)
    {
        // The sleeper counts only with the truck stopped, the engine off and the parking brake set.
        if (!isMoving && !reading.IsEngineOn && reading.IsParkingBrakeOn)
        {
            State.RestSeconds += seconds;
            // A full break in the sleeper ends the day itself, with a reason of its own.
            if (State.RestSeconds >= Hours.BreakRealMinutes * 60) EndDay(reading, DutyReason.SleeperReset);
            return;
        }

        AddLine(reading, DutyLineKind.SleeperTooShort, isMoving ? DutyReason.Moved : reading.IsEngineOn ? DutyReason.EngineStarted : DutyReason.ParkingBrakeOff, value: Math.Round(State.RestSeconds / 60d, 1));
        Resume(reading, isMoving);
    }

    /// <summary>Returns to the phase before the rest; a moving truck is followed there at once.</summary>
    void Resume(DutyReading reading, bool isMoving)
    {
        State.RestSeconds = 0;
        State.PauseCounted = false;
        // The phase goes back to where the rest was declared.
        State.Phase = State.ReturnPhase;
        // A moving truck is followed again with zero seconds, so a phase such as Ready departs on
        // this same reading. Driving needs no second pass.
        if (isMoving && State.Phase != DayPhase.Driving) Follow(reading, reading, 0);
    }

    void FollowYard(DutyReading reading)
    {
        // Speed is checked before distance, so a line gives the speed as the reason when both
        // limits are passed.
        var reason = reading.AbsoluteKmh > Hours.YardMaxKmh ? DutyReason.Speed
                   : reading.OdometerKm - State.YardStartKm > Hours.YardMaxKm ? DutyReason.Distance
                   : DutyReason.None;
        if (reason == DutyReason.None) return;

        AddLine(reading, DutyLineKind.YardEnded, reason, value: Math.Round(reading.OdometerKm - State.YardStartKm, 2));
        State.Phase = State.ReturnPhase;
        // Leaving the yard from a phase before departure counts as a departure, with the
        // inspection check that goes with it.
        if (State.Phase is DayPhase.Arrived or DayPhase.Mechanical or DayPhase.Visual or DayPhase.Ready) { Depart(reading); return; }
        State.Phase = DayPhase.Driving;
    }

    /// <summary>Personal use ends with a trailer or a job, or past the daily distance; ended while
    /// moving, it is charged as off-duty driving.</summary>
    void FollowPersonalUse(DutyReading previous, DutyReading reading, bool isMoving)
    {
        // The personal-use distance is counted per calendar day in the community zone, not per
        // duty day.
        var day = LocalDay(reading.Wall);
        if (State.PersonalUseDay != day) { State.PersonalUseDay = day; State.PersonalUseKm = 0; }
        // A negative odometer step is counted as zero, so a reset odometer never reduces the
        // distance.
        if (isMoving) State.PersonalUseKm += Math.Max(0, reading.OdometerKm - previous.OdometerKm);

        var reason = reading.IsTrailerConnected || reading.HasJob ? DutyReason.PersonalUseLaden
                   : State.PersonalUseKm > Hours.PersonalUseKmPerDay ? DutyReason.PersonalUseOverKm
                   : DutyReason.None;
        if (reason == DutyReason.None) return;

        State.Phase = DayPhase.OffDuty;
        AddLine(reading, DutyLineKind.PersonalUseEnded, reason, value: Math.Round(State.PersonalUseKm, 1));
        // Off-duty driving is charged only if personal use ends while the truck is moving.
        if (isMoving) ChargeOffDutyDriving(reading, reason, Math.Round(State.PersonalUseKm, 1));
    }

    void ChargeOffDutyDriving(DutyReading reading, DutyReason reason, double value)
    {
        // OffDutyDrivingCharged allows one charge until EndDay or a new personal use clears it.
        if (State.OffDutyDrivingCharged || !IsFinesOn) return;
        State.OffDutyDrivingCharged = true;
        AddOffence(reading, "off_duty_driving", reason, value: value);
    }

    void EndDay(DutyReading reading, DutyReason reason)
    {
        // The summary is built before anything is reset, so it carries the day's counters.
        var summary = Summary(reading.Wall, reading.GameMinutes, reason);
        if (summary is not null)
        {
            State.Days.Add(summary);
            Trim(State.Days, MaxDays);
        }

        State.Phase = DayPhase.OffDuty;
        State.ReturnPhase = DayPhase.OffDuty;
        State.DayStartedAt = null;
        State.RestAfterDaySeconds = 0;
        State.RestSeconds = 0;
        State.PauseCounted = false;
        State.OffDutyDrivingCharged = false;

        // A day ended by the driver waits for its break and can still be resumed; otherwise the day is new.
        State.AwaitingRest = reason == DutyReason.Driver;
        // Any other reason resets the counters at once. The driver's reason keeps them so
        // ResumeDay can go on from them.
        if (!State.AwaitingRest) ResetDay();

        AddLine(reading, DutyLineKind.DayEnded, reason);
    }

    void RestAfterDay(DutyReading reading, double seconds)
    {
        State.RestAfterDaySeconds += seconds;
        if (State.RestAfterDaySeconds < Hours.BreakRealMinutes * 60) return;

        State.AwaitingRest = false;
        State.RestAfterDaySeconds = 0;
        ResetDay();
        AddLine(reading, DutyLineKind.RestDone, value: Hours.BreakRealMinutes);
    }

    /// <summary>
    /// The driver started the day again before the break finished. The day is the same: the summary
    /// written when it ended is taken back and its start restored, and the hours go on from there.
    /// </summary>
    void ResumeDay(DutyReading reading)
    {
        // Only a summary ended by the driver is taken back. If trimming or another ending removed
        // it, the day restarts from this reading.
        var last = State.Days.Count > 0 && State.Days[^1].EndReason == DutyReason.Driver ? State.Days[^1] : null;
        if (last is null)
        {
            State.DayStartedAt = reading.Wall;
            State.DayStartGameMinutes = reading.GameMinutes;
        }
        else
        {
            State.Days.RemoveAt(State.Days.Count - 1);
            State.DayStartedAt = last.Start;
            State.DayStartGameMinutes = last.StartGameMinutes;
        }

        var restMinutes = Math.Round(State.RestAfterDaySeconds / 60d, 1);
        State.AwaitingRest = false;
        State.RestAfterDaySeconds = 0;
        // The counters were kept since EndDay, so a finished inspection still stands.
        State.Phase = State.InspectionDone ? DayPhase.Ready : DayPhase.Arrived;
        State.ReturnPhase = State.Phase;
        AddLine(reading, DutyLineKind.DayResumed, DutyReason.RestTooShort, value: restMinutes);
    }

    /// <summary>A truck stopped long enough while driving is on duty, no longer driving.</summary>
    void FollowIdle(DutyReading reading, double seconds, bool isMoving)
    {
        if (isMoving) { State.StoppedSeconds = 0; State.IdleOnDuty = false; return; }

        State.StoppedSeconds += seconds;
        // An IdleOnDutyMinutes of zero or less turns the idle rule off.
        if (State.IdleOnDuty || Hours.IdleOnDutyMinutes <= 0 || State.StoppedSeconds < Hours.IdleOnDutyMinutes * 60) return;

        State.IdleOnDuty = true;
        // The status changes even with the engine off, but a line is written only with the engine
        // running.
        if (reading.IsEngineOn) AddLine(reading, DutyLineKind.IdleOnDuty, DutyReason.Stopped, value: Hours.IdleOnDutyMinutes);
    }

    /// <summary>
    /// The open day, without ending it: the summary it would have if it ended now, or null before the
    /// day started. Pure: nothing is written.
    /// </summary>
    public DutyDaySummary? OpenSummary(DateTimeOffset now) => Summary(now, null, null);

    /// <summary>The day's summary up to <paramref name="end"/>; the state is untouched.</summary>
    DutyDaySummary? Summary(DateTimeOffset end, uint? endGameMinutes, DutyReason? endReason) =>
        State.DayStartedAt is not { } start ? null : new DutyDaySummary(
            start, end,
            // Once the truck has rolled, what counts is whether the inspection came before it.
            State.HasRolled ? State.InspectedBeforeRolling : State.InspectionDone,
            State.DrivingSeconds, State.OnDutySeconds,
            State.HoursExceededToday, State.DefectiveVehicleToday,
            State.InspectionMissingCharged ? 1 : 0, endReason == DutyReason.ModeOff,
            State.SleeperSeconds, State.OffDutySeconds, State.InspectionsToday,
            State.DayStartGameMinutes, endGameMinutes, endReason ?? DutyReason.None, State.DayNumber, State.FinesOffToday);

    /// <summary>
    /// What the export writes: the days kept, followed by the open day so far, if there is one.
    /// </summary>
    public IReadOnlyList<DutyDaySummary> Summaries(DateTimeOffset now)
    {
        var open = OpenSummary(now);
        // Without an open day the stored list itself is returned, not a copy.
        if (open is null) return State.Days;

        var list = new List<DutyDaySummary>(1 + State.Days.Count);
        // SetCount sizes the list before it is filled through its span. The kept days come first
        // and the open day goes in the last slot.
        CollectionsMarshal.SetCount(list, 1 + State.Days.Count);
        var span = CollectionsMarshal.AsSpan(list);
        var copied = 0;
        var days = CollectionsMarshal.AsSpan(State.Days);
        days.CopyTo(span[copied..(copied += days.Length)]);
        span[copied] = open;
        return list;
    }

    /// <summary>Zeroes the counters of the day; the defects carry over.</summary>
    void ResetDay()
    {
        State.DrivingSeconds = 0;
        State.OnDutySeconds = 0;
        State.SleeperSeconds = 0;
        State.OffDutySeconds = 0;
        State.InspectionsToday = 0;
        State.DayStartGameMinutes = null;
        State.OverSeconds = 0;
        State.OvertimeOffences = 0;
        State.PausesTaken = 0;
        State.HasRolled = false;
        State.InspectedBeforeRolling = false;
        State.InspectionDone = false;
        State.InspectionMissingCharged = false;
        State.HoursExceededToday = 0;
        State.DefectiveVehicleToday = 0;
        State.OffDutyDrivingCharged = false;
        State.TrailerPending = false;
        State.WeighAt = null;
        ResetInspection();
        State.RestSeconds = 0;
        State.PauseCounted = false;
        State.StoppedSeconds = 0;
        State.IdleOnDuty = false;
        State.FinesOffToday = false;
    }

    /// <summary>The inspection's progress alone; the rest of the day stands.</summary>
    void ResetInspection()
    {
        State.EngineOffSeconds = 0;
        State.EngineOffDone = false;
        State.AirOk = false;
        State.LightsSeen = TruckSwitches.None;
    }

    /// <summary>
    /// A declaration of the driver. The reading is taken first; a refused declaration changes nothing
    /// and returns why.
    /// </summary>
    public DutyRefusal Act(DutyAction action, DutyReading reading)
    {
        Take(reading);

        // The reading was already taken before the check, so a refused declaration still counts
        // its hours.
        if (Check(action, reading) is { } refusal and not DutyRefusal.None) return refusal;

        static void EndYard(DutyDay day, DutyDayState state, DutyReading reading)
        {
            day.AddLine(reading, DutyLineKind.YardEnded, DutyReason.Driver, value: Math.Round(reading.OdometerKm - state.YardStartKm, 2));
            state.Phase = state.ReturnPhase;
        }

        switch (action)
        {
            case DutyAction.StartDay:
                if (State.Phase == DayPhase.PersonalUse)
                    AddLine(reading, DutyLineKind.PersonalUseEnded, DutyReason.Driver, value: Math.Round(State.PersonalUseKm, 1));

                // Starting again while a rest is pending continues the same day and keeps its
                // number.
                if (State.AwaitingRest) ResumeDay(reading);
                else
                {
                    // The day number only grows and is kept all day.
                    State.DayNumber++;
                    State.DayStartedAt = reading.Wall;
                    // ResetDay clears DayStartGameMinutes, so it is set again right after.
                    ResetDay();
                    State.DayStartGameMinutes = reading.GameMinutes;
                    State.Phase = DayPhase.Arrived;
                    State.ReturnPhase = DayPhase.Arrived;
                    AddLine(reading, DutyLineKind.DayStarted, value: State.DayNumber);
                }

                break;

            case DutyAction.StartInspection:
                // The inspection can be started over from the beginning.
                ResetInspection();
                State.Phase = DayPhase.Mechanical;
                AddLine(reading, DutyLineKind.MechanicalStarted);
                // With the same reading as both previous and current and zero seconds, the step
                // can be done at once if the engine is already off and the brake set.
                FollowMechanical(reading, reading, 0, false);
                break;

            case DutyAction.WeighStation:
                State.WeighAt = reading.Wall;
                State.Phase = DayPhase.WeighStation;
                AddLine(reading, DutyLineKind.WeighStation);
                break;

            case DutyAction.Pause:
            case DutyAction.Sleeper:
                // Pause and sleeper return to the phase where they were declared.
                State.ReturnPhase = State.Phase;
                State.RestSeconds = 0;
                State.PauseCounted = false;
                State.Phase = action == DutyAction.Pause ? DayPhase.Pause : DayPhase.Sleeper;
                AddLine(reading, action == DutyAction.Pause ? DutyLineKind.PauseStarted : DutyLineKind.SleeperStarted);
                break;

            case DutyAction.Yard:
                if (State.Phase == DayPhase.Yard) EndYard(this, State, reading);
                else
                {
                    State.ReturnPhase = State.Phase;
                    State.YardStartKm = reading.OdometerKm;
                    State.Phase = DayPhase.Yard;
                    AddLine(reading, DutyLineKind.YardStarted);
                }
                break;

            case DutyAction.PersonalUse:
                if (State.Phase == DayPhase.PersonalUse) { State.Phase = DayPhase.OffDuty; AddLine(reading, DutyLineKind.PersonalUseEnded, DutyReason.Driver, value: Math.Round(State.PersonalUseKm, 1)); break; }
                var day = LocalDay(reading.Wall);
                if (State.PersonalUseDay != day) { State.PersonalUseDay = day; State.PersonalUseKm = 0; }
                // A new personal use may charge off-duty driving once again.
                State.OffDutyDrivingCharged = false;
                State.Phase = DayPhase.PersonalUse;
                AddLine(reading, DutyLineKind.PersonalUseStarted, value: Math.Round(State.PersonalUseKm, 1));
                break;

            case DutyAction.EndDay:
                EndDay(reading, DutyReason.Driver);
                break;
        }

        // A line is written at the end, after the phase has changed.
        NoteFines(reading);
        NoteStatus(reading);
        return DutyRefusal.None;
    }

    /// <summary>The verdict of <see cref="Act"/> without acting.</summary>
    public DutyRefusal Can(DutyAction action, DutyReading reading) => Check(action, reading);

    /// <summary>The logbook switched on or off. On: the clock starts from the next reading.
    /// Off: the day ends (<see cref="EndForModeOff"/>) and a pending rest is dropped.</summary>
    public void SetMode(bool isOn, DateTimeOffset now)
    {
        if (State.IsModeOn == isOn) return;

        if (isOn)
        {
            State.IsModeOn = true;
            State.ModeOnSince = now;
            // Clearing Last makes the next reading only a baseline, so the time the mode was off
            // is never charged.
            State.Last = null;
            State.WasMoving = false;
        }
        else
        {
            EndForModeOff(now);
            State.IsModeOn = false;
            State.ModeOnSince = null;
            // The day being rested for is wiped, so it cannot be resumed later; the counted rest starts over too.
            if (State.AwaitingRest) { State.AwaitingRest = false; State.RestAfterDaySeconds = 0; ResetDay(); }
        }
    }

    /// <summary>
    /// The logbook switched off: the open day or personal use ends, the reason is in the file.
    /// </summary>
    public void EndForModeOff(DateTimeOffset now)
    {
        if (State.Last is not { } last) { State.Phase = DayPhase.OffDuty; return; }
        // The end never goes back before the last reading, so lines and summaries keep wall time
        // in order.
        var stopped = last with { Wall = now > last.Wall ? now : last.Wall };

        if (IsDayStarted) EndDay(stopped, DutyReason.ModeOff);
        else if (State.Phase == DayPhase.PersonalUse)
        {
            State.Phase = DayPhase.OffDuty;
            AddLine(stopped, DutyLineKind.PersonalUseEnded, DutyReason.ModeOff, value: Math.Round(State.PersonalUseKm, 1));
        }

        NoteStatus(stopped);
    }

    /// <summary>Whether a declaration is allowed now: not too fast, within a day where one is needed,
    /// and from a fitting phase.</summary>
    DutyRefusal Check(DutyAction action, DutyReading reading)
    {
        // Only the weigh station is judged against its own speed limit. Every other action uses
        // the general one.
        var driving = action is DutyAction.WeighStation ? Hours.WeighMaxKmh : Hours.ActionMaxKmh;
        if (reading.AbsoluteKmh > driving) return DutyRefusal.TooFast;

        var phase = State.Phase;
        return action switch
        {
            DutyAction.StartDay => IsDayStarted ? DutyRefusal.DayUnderWay : DutyRefusal.None,
            DutyAction.PersonalUse when phase is DayPhase.PersonalUse => DutyRefusal.None,
            DutyAction.PersonalUse when IsDayStarted => DutyRefusal.DayUnderWay,
            DutyAction.PersonalUse when reading.IsTrailerConnected || reading.HasJob => DutyRefusal.Laden,
            DutyAction.PersonalUse => phase is DayPhase.OffDuty ? DutyRefusal.None : DutyRefusal.NotNow,
            _ when !IsDayStarted => DutyRefusal.NoDay,
            DutyAction.StartInspection => phase is DayPhase.Arrived or DayPhase.Mechanical or DayPhase.Visual or DayPhase.Ready ? DutyRefusal.None : DutyRefusal.NotNow,
            DutyAction.WeighStation => phase is DayPhase.Ready or DayPhase.Driving ? DutyRefusal.None : DutyRefusal.NotNow,
            DutyAction.Pause or DutyAction.Sleeper => phase is not (DayPhase.Pause or DayPhase.Sleeper or DayPhase.Yard) ? DutyRefusal.None : DutyRefusal.NotNow,
            DutyAction.Yard => phase is not (DayPhase.WeighStation or DayPhase.Pause or DayPhase.Sleeper) ? DutyRefusal.None : DutyRefusal.NotNow,
            _ => DutyRefusal.None,
        };
    }

    /// <summary>A job taken; after the inspection, its trailer is still to be checked.</summary>
    public void TakeJob(DutyReading reading, string cargo, string sourceCity, string destinationCity)
    {
        Take(reading);
        AddLine(reading, DutyLineKind.JobTaken, DutyReason.None, detail: sourceCity.Length > 0 && destinationCity.Length > 0 ? $"{cargo} : {sourceCity} → {destinationCity}" : cargo);
        if (IsDayStarted && State.InspectionDone && !State.TrailerPending && !reading.IsTrailerConnected)
        { State.TrailerPending = true; AddLine(reading, DutyLineKind.TrailerPending); }
    }

    /// <summary>A fine from the game. A weighing fine shortly after a weigh station declaration is
    /// linked to it.</summary>
    public void TakeFine(DutyReading reading, string offence, long amount)
    {
        Take(reading);
        AddLine(reading, DutyLineKind.GameFine, detail: offence, value: amount);

        if (offence == WeighFine)
        {
            // The link needs the fine within the window after the declaration, and not before it.
            // A linked declaration is cleared so it links only once.
            if (State.WeighAt is { } requestedAt && reading.Wall - requestedAt <= TimeSpan.FromMinutes(Hours.WeighFineWindowMinutes) && reading.Wall >= requestedAt)
            {
                AddLine(reading, DutyLineKind.WeighFineLinked, detail: offence, value: (reading.Wall - requestedAt).TotalMinutes);
                State.WeighAt = null;
            }
        }
    }

    /// <summary>Id from the instant and session — the game's clock and game_time can both be rolled over.</summary>
    void AddOffence(DutyReading reading, string type, DutyReason reason, string detail = "", double value = 0, int count = 0)
    {
        if (!IsFinesOn) return;
        const string prefix = "duty-";
        // The id is built from the session and the wall time in milliseconds, so a repeated call
        // for the same reading adds nothing. Interval and defect offences add their count so they
        // stay apart.
        var id = $"{prefix}{type}-{reading.Session}-{reading.Wall.ToUnixTimeMilliseconds()}" + (count > 0 ? $"-{count}" : string.Empty);
        if (State.Offences.Any(offence => offence.Id == id)) return;

        State.Offences.Add(new DutyOffence { Id = id, At = reading.Wall, Type = type, Reason = reason, Detail = detail, Value = value });
        // Trimming drops the oldest offences, so the duplicate check above can only see the ones
        // kept.
        Trim(State.Offences, MaxOffences);
        AddLine(reading, DutyLineKind.Offence, reason, detail: type, value: value);
    }

    void AddLine(DutyReading reading, DutyLineKind kind, DutyReason reason = DutyReason.None, string detail = "", double value = 0)
    {
        State.Lines.Add(new DutyLine
        {
            Wall = reading.Wall,
            GameMinutes = reading.GameMinutes,
            OdometerKm = reading.OdometerKm,
            X = reading.X, Y = reading.Y, Z = reading.Z,
            SpeedKmh = Math.Round(reading.SpeedKmh, 1),
            Kind = kind, Status = StatusOf(State.Phase, reading), Reason = reason, Detail = detail, Value = value,
        });
        Trim(State.Lines, MaxLines);
    }

    static void Trim<T>(List<T> list, int maximum)
    {
        // Removes from the front, keeping the newest maximum entries.
        if (list.Count > maximum) list.RemoveRange(0, list.Count - maximum);
    }

    /// <summary>The community's calendar date of an instant, whatever the zone where the snapshot was
    /// written.</summary>
    string LocalDay(DateTimeOffset wall) => TimeZoneInfo.ConvertTime(wall, DayZone).ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>
    /// Parts looked at during the inspection; the trailer ones only once it is coupled.
    /// </summary>
    public static readonly IReadOnlyList<string> TruckParts = ["engine", "transmission", "cabin", "chassis", "wheels"];

    public static readonly IReadOnlyList<string> TrailerParts = ["trailer_body", "trailer_chassis", "trailer_wheels"];

    /// <summary>The lights to be seen during the visual inspection: low beam, left, right, hazard, brake.</summary>
    public static readonly IReadOnlyList<TruckSwitches> InspectionLights =
    [
        TruckSwitches.LowBeam, TruckSwitches.LeftBlinker, TruckSwitches.RightBlinker, TruckSwitches.Hazard, TruckSwitches.BrakeLight,
    ];
}
