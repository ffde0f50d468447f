/*
 * Builds the preview duty days for Diagnostics by running a simulated truck through the real
 * DutyDay code. Parse turns a sample name into a kind, and small predicates describe each kind.
 * Create first runs that kind's story once to measure how long it takes. It then runs the story
 * again from a start time moved back so that it finishes at now. Inside a Rig, Wait sends a
 * reading every 5 simulated seconds to DutyDay.Take, and the story's button presses go through
 * DutyDay.Act using the same current reading.
 */
using System;
using System.Linq;
using EvsaNex.Core.Telemetry;

namespace EvsaNex.Core.Journal;

/// <summary>Diagnostics's preview days: driven by the same duty code that reads a player's game.</summary>
public enum SampleDutyKind
{
    /// <summary>
    /// Parse falls back to this kind for any unrecognised name.
    /// </summary>
    Road,
    Amber,
    Inspection,
    NextDay,
    StartNoGame,
    StartStopped,
    StartWithJob,
    ClosedDay,
    ArrivedNoJob,
    InspectedNoJob
}

public static class SampleDuty
{
    /// <summary>
    /// These fixed air pressures go into every simulated reading and into Details.
    /// </summary>
    private const double AirPsi = 118;
    private const double AirWarningPsi = 65;

    /// <summary>
    /// Names must match exactly, including case. Any other value, null included, falls to the
    /// discard pattern and becomes Road.
    /// </summary>
    public static SampleDutyKind Parse(string sample) => sample switch
    {
        "amber" => SampleDutyKind.Amber,
        "inspect" => SampleDutyKind.Inspection,
        "nextday" => SampleDutyKind.NextDay,
        "start-nogame" => SampleDutyKind.StartNoGame,
        "start" => SampleDutyKind.StartStopped,
        "start-job" => SampleDutyKind.StartWithJob,
        "closed" => SampleDutyKind.ClosedDay,
        "arrived" => SampleDutyKind.ArrivedNoJob,
        "inspected-nojob" => SampleDutyKind.InspectedNoJob,
        _ => SampleDutyKind.Road
    };

    /// <summary>
    /// These are the two kinds whose story starts the day without a job, and Start then clears the
    /// Trailer switch.
    /// </summary>
    public static bool IsBobtail(SampleDutyKind kind) => kind is SampleDutyKind.ArrivedNoJob or SampleDutyKind.InspectedNoJob;

    /// <summary>A fresh sample day has no game story at all: every surface must say so.</summary>
    public static bool HasGame(SampleDutyKind kind) =>
        kind is not (SampleDutyKind.StartNoGame or SampleDutyKind.ClosedDay);

    public static bool IsStopped(SampleDutyKind kind) => kind is
        SampleDutyKind.Inspection or SampleDutyKind.NextDay or SampleDutyKind.StartStopped
            or SampleDutyKind.StartWithJob or SampleDutyKind.ArrivedNoJob or SampleDutyKind.InspectedNoJob;

    /// <summary>
    /// StartNoGame, ClosedDay and the driving kinds all count as having a job here.
    /// </summary>
    public static bool HasJob(SampleDutyKind kind) => kind is not (SampleDutyKind.StartStopped or SampleDutyKind.ArrivedNoJob or SampleDutyKind.InspectedNoJob);

    /// What the instruments show for these days: lit, parked, pressurised.
    public static TruckDetails Details() => new("automatic", 0, 0, 0, AirPsi, AirWarningPsi, 35, null,
        "kenworth", "w900", null, "us");

    /// <summary>
    /// A duty day built by feeding the duty code the readings a driver's truck produces, five real seconds
    /// apart. Nothing here is a hand-written conclusion.
    /// </summary>
    public static DutyDayState Create(
        JournalRules rules, DateTimeOffset now, ulong session, WearSnapshot wear, SampleDutyKind kind)
    {
        Action<Rig> story = StoryOf(kind);
        // The story's own length, computed by running it, tells the seed where "now" falls inside it.
        TimeSpan end = new Rig(rules, session, wear).Run(now, story) - now;
        Rig rig = new(rules, session, wear);
        // The second run starts one duration before now, so its last reading lands at now. For
        // example, a 40-minute story starts 40 minutes ago. ClosedDay is moved back three more
        // hours.
        rig.Run((kind == SampleDutyKind.ClosedDay ? now.AddHours(-3) : now) - end, story);
        rig.Day.State.IsModeOn = true;
        // Duty mode is marked as switched on 30 days before now.
        rig.Day.State.ModeOnSince = now.AddDays(-30);
        if (kind == SampleDutyKind.ClosedDay)
        {
            // A shift that ended long ago, shown only because they asked for it.
            rig.Day.FollowNoGame(now, static () => true);
        }
        return rig.Day.State;
    }

    /// <summary>
    /// Road drives 70 and then 73 minutes with a pause between. Amber drives three stretches of 80,
    /// 85 and 85 minutes.
    /// </summary>
    private static Action<Rig> StoryOf(SampleDutyKind kind) => kind switch
    {
        SampleDutyKind.NextDay => Previous,
        SampleDutyKind.Inspection => Inspecting,
        SampleDutyKind.StartNoGame or SampleDutyKind.StartStopped or SampleDutyKind.StartWithJob => rig => rig.Parked(),
        SampleDutyKind.ClosedDay => rig =>
        {
            rig.Start();
            rig.Inspect();
            rig.Drive(40);
        }
        ,
        SampleDutyKind.ArrivedNoJob => rig => rig.Start(withJob: false),
        SampleDutyKind.InspectedNoJob => rig =>
        {
            rig.Start(withJob: false);
            rig.Inspect();
        }
        ,
        SampleDutyKind.Amber => rig => Day(rig, 80, 85, 85),
        _ => rig => Day(rig, 70, 73)
    };

    /// <summary>
    /// A short day that ends in a sleeper break lasting one minute past BreakRealMinutes.
    /// </summary>
    private static void Previous(Rig rig)
    {
        rig.Start();
        rig.Inspect();
        rig.Drive(10);
        rig.Sleep();
    }

    /// <summary>The walk-around *happening* (ENGINE lit, dash flashed lights), not merely being promised.</summary>
    private static void Inspecting(Rig rig)
    {
        rig.Start();
        rig.Press(DutyAction.StartInspection);
        rig.WalkAround();
        // Only the first three inspection lights are flashed, so the walk-around is left
        // part-done.
        foreach (TruckSwitches light in DutyDay.InspectionLights.Take(3))
        {
            rig.Flash(light);
        }
    }

    /// <summary>
    /// A pause follows every stretch except the last, so the day ends driving rather than on a
    /// break.
    /// </summary>
    private static void Day(Rig rig, params int[] stretches)
    {
        rig.Start();
        rig.Inspect();
        for (int i = 0; i < stretches.Length; i++)
        {
            rig.Drive(stretches[i]);
            if (i < stretches.Length - 1)
            {
                rig.Pause();
            }
        }
    }

    private sealed class Rig
    {
        private JournalRules _rules;
        private ulong _session;
        private WearSnapshot _wear;
        private const double Step = 5;
        private DateTimeOffset _now;
        private double _speedKmh;
        private double _odometer = 184000;
        private uint _gameMinutes = 600;
        /// <summary>
        /// The truck starts with the engine running, electrics on, the parking brake set and a
        /// trailer coupled.
        /// </summary>
        private TruckSwitches _switches = TruckSwitches.Engine | TruckSwitches.Electric
            | TruckSwitches.ParkingBrake | TruckSwitches.Trailer;
        private bool _hasJob;

        public Rig(JournalRules rules, ulong session, WearSnapshot wear)
        {
            _rules = rules;
            _session = session;
            _wear = wear;
            Day = new DutyDay(_rules, new DutyDayState());
        }

        public DutyDay Day { get; }

        /// <summary>
        /// Each access builds a new reading from the current fields. Speed is converted from km/h
        /// to m/s.
        /// </summary>
        private DutyReading Reading => new(_now, _session, false, _gameMinutes, _speedKmh / 3.6, _odometer,
            100 + _odometer, 5, -200, _switches, AirPsi, AirWarningPsi, _wear, _hasJob);

        /// <summary>
        /// Returns the simulated time after the story, which Create uses to measure its length.
        /// </summary>
        public DateTimeOffset Run(DateTimeOffset start, Action<Rig> story)
        {
            _now = start;
            story(this);
            return _now;
        }

        /// <summary>
        /// The loop steps in 5-second increments and rounds up: 7 seconds gives two readings, at t
        /// = 0 and t = 5. The odometer moves forward before each reading.
        /// </summary>
        private void Wait(double seconds)
        {
            for (double t = 0; t < seconds; t += Step)
            {
                _now = _now.AddSeconds(Step);
                _odometer += _speedKmh * Step / 3600;
                Day.Take(Reading);
            }
        }

        public void Start(bool withJob = true)
        {
            _speedKmh = 0;
            _hasJob = withJob;
            if (!withJob)
            {
                _switches &= ~TruckSwitches.Trailer;
            }
            // Clearing the trailer before the first wait means DutyDay never sees a trailer on a
            // no-job day.
            Wait(5); // let the tick see the truck first
            Day.Act(DutyAction.StartDay, Reading);
            Wait(5); // and the day land
        }

        public void Press(DutyAction action) => Day.Act(action, Reading);

        public void Parked()
        {
            _speedKmh = 0;
            Wait(60);
        }

        public void WalkAround()
        {
            _switches = (_switches | TruckSwitches.ParkingBrake) & ~TruckSwitches.Engine;
            // The engine stays off 5 seconds longer than the rules' EngineOffSeconds requires,
            // then runs for 10 seconds.
            Wait(_rules.Inspection.EngineOffSeconds + 5);
            _switches |= TruckSwitches.Engine;
            Wait(10);
        }

        public void Flash(TruckSwitches light)
        {
            // Each light is on for one reading and off for the next.
            _switches |= light;
            Wait(5);
            _switches &= ~light;
            Wait(5);
        }

        public void Inspect()
        {
            Press(DutyAction.StartInspection);
            WalkAround();
            // Unlike Inspecting, this flashes every inspection light, completing the walk-around.
            foreach (TruckSwitches light in DutyDay.InspectionLights)
            {
                Flash(light);
            }
        }

        /// <summary>
        /// Runs at a steady 90 km/h with one reading every 5 seconds. For example, 70 minutes gives
        /// 840 readings and 105 km. A final 5-second reading at standstill follows.
        /// </summary>
        public void Drive(int minutes)
        {
            _switches &= ~TruckSwitches.ParkingBrake;
            _switches |= TruckSwitches.Engine;
            _speedKmh = 90;
            Wait(minutes * 60.0);
            _speedKmh = 0;
            Wait(5);
        }

        public void Pause()
        {
            // Pause is pressed while the engine is still running. The engine then stays off for
            // one minute past PauseRealMinutes.
            Press(DutyAction.Pause);
            _switches = (_switches | TruckSwitches.ParkingBrake) & ~TruckSwitches.Engine;
            Wait((_rules.HoursOfService.PauseRealMinutes + 1) * 60.0);
            _switches |= TruckSwitches.Engine;
            Wait(5);
        }

        public void Sleep()
        {
            Press(DutyAction.Sleeper);
            _switches = (_switches | TruckSwitches.ParkingBrake) & ~TruckSwitches.Engine;
            // The engine is left off, so the day ends still in the sleeper.
            Wait((_rules.HoursOfService.BreakRealMinutes + 1) * 60.0);
        }
    }
}
