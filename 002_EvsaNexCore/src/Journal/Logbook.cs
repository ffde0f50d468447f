using EvsaNex.Core.Game;
using EvsaNex.Core.Localization;
using EvsaNex.Core.Manifest;
using EvsaNex.Core.Saves;
using EvsaNex.Core.Telemetry;

namespace EvsaNex.Core.Journal;

/// <summary>The enforced logbook and hours of service.</summary>
public sealed partial class Logbook
{
    /// <summary>Trips kept before the oldest are dropped.</summary>
    internal const int MaxTrips = 500;

    /// <summary>Offences that are not game fines kept before the oldest are dropped.</summary>
    internal const int MaxUncountedOffences = 400;

    /// <summary>Money moves kept before the oldest are dropped.</summary>
    internal const int MaxMoves = 600;

    /// <summary>Bank readings kept before the oldest are dropped.</summary>
    private const int MaxBankReadings = 60;

    /// <summary>Whole days of duty segments kept.</summary>
    private const int DutyDaysKept = 4;

    /// <summary>Minutes in one day.</summary>
    public const int MinutesPerDay = 1440;

    /// <summary>Odometer change below which the vehicle is taken not to have moved.</summary>
    internal const double ParkedOdometerKm = 0.05;

    /// <summary>Largest separation between two samples that still counts as one continuous drive.</summary>
    internal static readonly TimeSpan MaxWheelGap = TimeSpan.FromSeconds(40);

    private readonly DayRecorder _days;
    private Logbook.SpeedEpisode? _speeding;
    private DateTimeOffset _lastGameSpeedingFine = DateTimeOffset.MinValue;
    private DateTimeOffset _lastHarshBraking = DateTimeOffset.MinValue;
    private TimeZoneInfo? _dayZone;
    private string? _profile;
    private DutyDay? _duty;
    private string? _clockProfile;

    /// <summary>Which of the permit rules is in force.</summary>
    public const int PermitModel = 3;

    public Logbook(JournalRules rules, JournalState state)
    {
        // The day recorder is built from the state before Prepare upgrades it, so it receives the
        // loaded state as DayRecorder.Prepare leaves it.
        _days = new DayRecorder(rules, DayRecorder.Prepare(state));
        Rules = rules;
        // Prepare also recharges offences once under the current permit model, so a loaded file
        // always comes out at PermitModel.
        State = Prepare(state, rules);
    }

    /// <summary>The rules in use.</summary>
    public JournalRules Rules { get; }

    /// <summary>The accumulated state.</summary>
    public JournalState State { get; }

    /// <summary>The driver's hours of service.</summary>
    public HoursStatus Hours
    {
        get
        {
            var hours = Rules.HoursOfService;
            var stored = State.Hours.Basis;
            // A basis that was never stored counts as current; a stored basis that differs from
            // the rules reports zero driven minutes and no pauses until AdvanceDuty starts the
            // count over.
            var current = stored is null || string.Equals(stored, Basis, StringComparison.Ordinal);
            // Pauses are capped at the number one break allows, so a stored count above it cannot
            // stretch the limit further.
            var pausesTaken = current && hours.HasPauses ? Math.Min(State.Hours.PausesTaken, hours.PausesPerBreak) : 0;
            var realBasis = current && hours.IsRealTime;

            // The park clock only shows on the real-time basis, with the truck idling unpaused
            // after having moved, and the last duty segment on duty for at least two minutes.
            var parkClockRunning = realBasis && State.Hours.HasMovedSinceBreak
                && State.LastSample is { IsPaused: false, IsEngineOn: true } last
                && !hours.IsMoving(last.SpeedMs) && State.Duty is [.., { Status: DutyStatus.OnDuty } lingered]
                && lingered.End - lingered.Start >= 2;
            return new(current ? DrivenMinutes : 0, hours.LimitAfter(pausesTaken), hours.WarnBeforeMinutes,
                hours.OvertimeIntervalMinutes, hours.Enabled, hours.IsRealTime, pausesTaken,
                hours.HasPauses ? hours.PausesPerBreak : 0,
                realBasis ? (long)(State.Hours.RestRealSeconds / 60) : 0, hours.BreakRealMinutes, parkClockRunning);
        }
    }

    /// <summary>The driver's duty day.</summary>
    public DutyDay Duty => _duty ??= new(Rules, State.DutyDay ??= new())
    {
        Fines = () => GameFines.Shown(State.Fines, LatestProfile),
    };

    /// <summary>Whether duty mode has hours actually being counted rather than only status being read.</summary>
    private bool IsDutyCountingHours => State.DutyDay is { IsModeOn: true };

    #region Duty offences taken from the core's own observation

    /// <summary>Takes the duty day's offences into the driving offences, each one once.</summary>
    public bool TakeDutyOffences()
    {
        var offences = State.DutyDay?.Offences;
        if (offences is not { Count: > 0 })
        {
            return false;
        }

        // Only offences within the history window, counted back from the newest duty offence, are
        // taken; older ones would be trimmed by TrimOffences at once anyway.
        var horizon = offences.Max(offence => offence.At).AddMonths(-Rules.Saaq.HistoryMonths);
        var known = State.Offences.Select(offence => offence.Id).ToHashSet(StringComparer.Ordinal);
        var any = false;
        // Ids already present are skipped, so calling this again adds nothing twice; oldest first
        // keeps point charging in time order.
        foreach (var offence in offences.Where(offence => offence.At >= horizon && !known.Contains(offence.Id)).OrderBy(offence => offence.At))
        {
            // Duty offences carry no game fine, so zero is passed as the amount.
            AddOffence(offence.Id, offence.At, offence.Type, 0, Messages.DutyOffenceDetail(offence));
            any = true;
        }

        return any;
    }

    private string Basis => Rules.HoursOfService.IsRealTime ? "real" : "game";

    /// <summary>Minutes of driving counted in the current basis.</summary>
    private long DrivenMinutes => Rules.HoursOfService.IsRealTime
        ? (long)(State.Hours.DrivingRealSeconds / 60) : State.Hours.DrivingMinutes;
    #endregion

    #region Feeding

    /// <summary>Applies one telemetry event, skipping anything already applied.</summary>
    /// <returns>Whether anything changed, so the caller knows to persist.</returns>
    public bool Apply(TelemetryEvent telemetry)
    {
        _profile = ProfileTimeline.ProfileAt(State, telemetry.Session, telemetry.Wall);
        // The non-short-circuiting | makes sure the day recorder sees the event even when Take
        // rejects it as already applied.
        return Take(telemetry) | _days.Take(telemetry, _profile!);
    }

    /// <summary>Starts the telemetry cursor after an event without applying anything.</summary>
    public void StartAfter(TelemetryEvent last)
    {
        State.CursorSession = State.DayLog.CursorSession = last.Session;
        State.CursorNumber = State.DayLog.CursorNumber = last.Number;
    }

    /// <summary>The identifier under which a job left behind by a newly started one is kept.</summary>
    internal static string AbandonedTripId(TelemetryEvent newJob) => newJob.Id + "-a";

    private bool Take(TelemetryEvent telemetry)
    {
        // The cursor orders events by session and then by number; anything at or before it was
        // already applied and is dropped.
        if (telemetry.Session < State.CursorSession
            || telemetry.Session == State.CursorSession && telemetry.Number <= State.CursorNumber)
        {
            return false;
        }

        // The cursor moves before the event is handled, so an event with an unknown type is still
        // consumed and still reports a change.
        State.CursorSession = telemetry.Session;
        State.CursorNumber = telemetry.Number;

        // The job state must switch to the event's profile before anything is booked against
        // State.Active.
        FollowProfile(_profile);
        switch (telemetry.Type)
        {
            case "tick":
                // A tick is passed on to Apply(DriveSample), which sets _profile again from the
                // sample's own session and time.
                RealDays.Take(State.RealDays ??= new(), telemetry);
                Apply(DriveSample.FromTick(telemetry));
                break;
            case "job.started":
                StartJob(telemetry);
                break;
            case "job.delivered":
                Deliver(telemetry);
                break;
            case "job.cancelled":
                Cancel(telemetry);
                break;
            case "fined":
                Fine(telemetry);
                break;
            case "tollgate":
                // The amount is negated so that tolls and crossings come out as outflows; a zero
                // amount is not recorded by AddMove.
                AddMove(telemetry.Id, telemetry.Wall, MoneyKind.Tollgate, -telemetry.Whole("amount"), "Péage", null);
                break;
            case "ferry" or "train":
                var ferry = telemetry.Type == "ferry";
                AddMove(telemetry.Id, telemetry.Wall, ferry ? MoneyKind.Ferry : MoneyKind.Train,
                    -telemetry.Whole("amount"),
                    Messages.MoveCrossing(ferry, telemetry.Text("from"), telemetry.Text("to")));
                break;
            case "controls":
                // Remember the last shifter seen in this session for attaching to trips.
                var shifter = telemetry.Text("shifter");
                if (shifter is not null && shifter.Length > 0)
                {
                    State.Shifter = new()
                    {
                        Session = telemetry.Session,
                        Type = shifter,
                    };
                }

                break;
            case "trailer":
                // Remember the current trailer body for attaching to trips at delivery time.
                if (State.Active is { TrailerBody.Length: 0 } active)
                {
                    active.TrailerBody = telemetry.Text("body");
                }

                break;
            case "refuel":
                foreach (var totals in TotalsToCount())
                {
                    // Negative litres are clamped out of the totals, but the ledger receives the
                    // raw value.
                    totals.RefuelLitres += Math.Max(0, telemetry.Number64("litres"));
                }

                Ledger.BookRefuel(State, Rules.Week, telemetry.Wall, telemetry.Number64("litres"), _profile);
                break;
        }

        return true;
    }

    /// <summary>Makes the given profile's job current, parking the one that had been active.</summary>
    private void FollowProfile(string? profile)
    {
        // A null profile leaves the current job where it is.
        if (profile is null || ProfileTimeline.Same(profile, State.ActiveProfile))
        {
            return;
        }

        // Files written before profiles were told apart have an active job with no owner; it is
        // adopted by the first profile seen rather than parked under nothing.
        if (State.ActiveProfile is null && State.Active is not null)
        {
            // Nothing had been telling profiles apart; files written before attribution keep their active job.
            State.ActiveProfile = profile;
            return;
        }

        if (State.ActiveProfile is { } parked && State.Active is { } job)
        {
            // The outgoing profile's job is parked under that profile, and the incoming profile
            // gets back its own parked job or none.
            State.ParkedJobs[parked] = job;
        }

        State.Active = State.ParkedJobs.Remove(profile, out var returned) ? returned : null;
        State.ActiveProfile = profile;
    }

    /// <summary>Both of the profile's totals: the one that is kept forever and the one a rule sees.</summary>
    private IEnumerable<LifetimeTotals> TotalsToCount()
    {
        yield return State.Totals;
        // Data with no known profile is totalled under "?", the same key AssignUnattributed later
        // folds into a named profile.
        yield return TotalsOfKey(_profile ?? "?");
    }

    /// <summary>Brings a loaded state up to date without ever losing what the files held.</summary>
    private static JournalState Prepare(JournalState state, JournalRules rules)
    {
        state.Upgrade();

        // A file that never had per-profile totals starts with all of its lifetime totals credited
        // to "?".
        state.ProfileTotals ??= new() { ["?"] = state.Totals.Copy() };

        Ledger.Prepare(state, rules, MaxTrips, MaxMoves);
        ChargeUnderRealisticPermit(state, rules);
        return state;
    }

    /// <summary>Starts a job, closing out the previous one as abandoned if it had not ended.</summary>
    private void StartJob(TelemetryEvent telemetry)
    {
        var job = ActiveJob.From(telemetry);
        if (State.Active is { } previous)
        {
            // The same job being started again, for example after a reload, must not close itself
            // out as abandoned.
            if (previous.Key == job.Key)
            {
                return;
            }

            // The abandoned trip's id comes from the new job's event id plus a suffix, so
            // replaying that event produces the same id.
            AddTrip(TripFrom(previous, AbandonedTripId(telemetry), telemetry.Wall, TripOutcome.Abandoned));
        }

        State.Active = job;
    }

    /// <summary>Books a delivery, from the value the game reported for it, or the contract when it reported none.</summary>
    private void Deliver(TelemetryEvent telemetry)
    {
        var job = State.Active;
        var trip = TripFrom(job, telemetry.Id, telemetry.Wall, TripOutcome.Delivered);
        var reportedDistance = telemetry.Number64("distanceKm");
        // The game's distance is preferred; otherwise the odometer difference since the job
        // started is used, never negative, and zero when there was no job.
        trip.DistanceKm = reportedDistance > 0 ? reportedDistance : Math.Max(0, job is null ? 0 : telemetry.OdometerKm - job.StartedOdometerKm);
        trip.Revenue = telemetry.Whole("revenue");
        trip.Xp = telemetry.Whole("xp");
        // Damage and wear are fractions and are clamped to the range 0 to 1.
        trip.CargoDamage = Math.Clamp(telemetry.Number64("cargoDamage"), 0, 1);
        trip.TruckWear = Math.Clamp(telemetry.Number64("truckWear"), 0, 1);
        trip.GameMinutes = Math.Max(0, telemetry.Whole("gameMinutes"));

        // Older mod versions did not send this field; default to false (unknown from such events).
        trip.UsedAutoPark = telemetry.Whole("autoPark") != 0;

        // Compare game times only.
        trip.IsLate = job is not null && job.DeadlineGameMinutes > 0 && telemetry.GameMinutes > job.DeadlineGameMinutes;
        // Null means the event carried no offer at all, which is different from an offer of zero.
        trip.OfferedIncome = telemetry.Has("offeredIncome")
            ? Math.Max(0, telemetry.Whole("offeredIncome")) : null;

        // Use the cargo ID from the event, falling back to the job object when the event omits it.
        trip.CargoId = telemetry.Text("cargoId") is { Length: > 0 } explicitCargo ? explicitCargo
            : job is { CargoId.Length: > 0 } currentCargo ? job.CargoId : null;

        // Fallback: capture the contract's distance from the event when the job start omitted it.
        if (trip.PlannedKm == 0 && telemetry.Has("plannedKm"))
        {
            // Clamped before the cast so a value out of int range cannot wrap around.
            trip.PlannedKm = (int)Math.Clamp(telemetry.Whole("plannedKm"), 0, int.MaxValue);
        }

        // Attach the market type from the job or the event.
        if (trip.Market.Length == 0 && telemetry.Text("market") is { Length: > 0 } eventMarket)
        {
            trip.Market = eventMarket;
        }

        // Attach the shifter from the last control config, if matching this session.
        trip.Shifter = State.Shifter is { } seenShifter && seenShifter.Session == telemetry.Session
            ? seenShifter.Type : null;

        AddTrip(trip);
        Ledger.BookDelivery(State, Rules.Week, trip);
        AddMove(telemetry.Id, telemetry.Wall, MoneyKind.Delivery, trip.Revenue, Messages.MoveDelivery(trip));
        foreach (var totals in TotalsToCount())
        {
            totals.Deliveries++;
            totals.DistanceKm += trip.DistanceKm;
            // Mass is in kilograms; for example 18000 kg over 500 km adds 18 tonnes and 9000
            // tonne-km, assuming MassKg and DistanceKm are floating point as the division implies.
            totals.Tonnes += trip.MassKg / 1000;
            totals.TonnesKm += trip.MassKg / 1000 * trip.DistanceKm;
            totals.Revenue += trip.Revenue;
            totals.GameMinutes += trip.GameMinutes;
            totals.RealSeconds += trip.RealSeconds;
        }

        // The job is cleared even when none was known, so the next start does not write an
        // abandoned trip.
        State.Active = null;
    }

    /// <summary>Books a cancelled job and its penalty.</summary>
    private void Cancel(TelemetryEvent telemetry)
    {
        var penalty = telemetry.Whole("penalty");
        var trip = TripFrom(State.Active, telemetry.Id, telemetry.Wall, TripOutcome.Cancelled);
        // The penalty is stored as negative revenue on the trip.
        trip.Revenue = -penalty;
        AddTrip(trip);
        Ledger.BookCancelled(State, Rules.Week, trip);
        AddMove(telemetry.Id, telemetry.Wall, MoneyKind.CancelPenalty, -penalty, "Contrat annulé (pénalité)");
        State.Active = null;
    }

    /// <summary>Books a speeding or overweight fine.</summary>
    private void Fine(TelemetryEvent telemetry)
    {
        var offenceText = telemetry.Text("offence");
        var type = offenceText is { Length: > 0 } fineOffence ? fineOffence : "generic";
        var amount = telemetry.Whole("amount");

        // The game states the actual road limit through the bridge, so it is believed when a speed is in it.
        var reportedSpeed = SpeedDetail.KmhOf(telemetry.Number64("speed"));
        var gameLimit = SpeedDetail.KmhOf(telemetry.Number64("limit"));
        // A speeding fine is only taken as detailed when the game also sent a positive limit;
        // other fine types skip the merge.
        var hasSpeedDetail = type.StartsWith("speeding", StringComparison.Ordinal) && gameLimit > 0;
        if (hasSpeedDetail)
        {
            // Remembered so that an episode of our own that ends soon after can merge with this
            // fine in WatchSpeed.
            _lastGameSpeedingFine = telemetry.Wall;
            if (_speeding is not null)
            {
                _speeding.WasFinedByGame = true;
            }

            var window = TimeSpan.FromSeconds(Rules.Speeding.MergeWithGameFineSeconds);

            // Speeding offences of our own recorded shortly before the game's fine give way to it.
            State.Offences.RemoveAll(offence =>
                !offence.IsFromGame && offence.Type.StartsWith("speeding", StringComparison.Ordinal)
                && telemetry.Wall - offence.At >= TimeSpan.Zero
                && telemetry.Wall - offence.At <= window);
        }

        var detail = hasSpeedDetail ? Messages.OffenceSpeedDetail(reportedSpeed, gameLimit) : string.Empty;
        AddOffence(telemetry.Id, telemetry.Wall, type, amount, detail);
        Ledger.BookFineType(State, Rules.Week, telemetry.Wall, type, amount, _profile);
        AddMove(telemetry.Id, telemetry.Wall, MoneyKind.GameFine, -amount,
            Messages.MoveGameFine(Rules.OffenceFor(type).Label));
    }

    /// <summary>A trip from the job it finishes, or an empty one when no job was known.</summary>
    private static Trip TripFrom(ActiveJob? job, string id, DateTimeOffset at, TripOutcome outcome) => new()
    {
        Id = id,
        At = at,
        Outcome = outcome,
        Cargo = job?.Cargo ?? string.Empty,
        MassKg = job?.MassKg ?? 0,
        SourceCity = job?.SourceCity ?? string.Empty,
        SourceCompany = job?.SourceCompany ?? string.Empty,
        DestinationCity = job?.DestinationCity ?? string.Empty,
        DestinationCompany = job?.DestinationCompany ?? string.Empty,
        PlannedKm = job?.PlannedKm ?? 0,
        RealSeconds = job?.RealSeconds ?? 0,
        Market = job?.Market ?? string.Empty,
        TrailerBody = job?.TrailerBody ?? string.Empty,
    };

    /// <summary>Records a trip under the current profile when it has none.</summary>
    private void AddTrip(Trip trip)
    {
        // A profile the trip already has is kept; otherwise the event's profile is used, then the
        // active one.
        trip.Profile ??= _profile ?? State.ActiveProfile;
        State.Trips.Add(trip);
        Trim(State.Trips, MaxTrips);
    }

    /// <summary>Records a money move and books it in the ledger; a move of nothing is not recorded.</summary>
    private void AddMove(string id, DateTimeOffset at, MoneyKind kind, long amount, string label, string? profile = null)
    {
        // A zero amount is dropped, which also means a bank reading that fully matches the moves
        // leaves no Unexplained move behind.
        if (amount == 0)
        {
            return;
        }

        State.Moves.Add(new MoneyMove
        {
            Id = id,
            At = at,
            Kind = kind,
            Amount = amount,
            Label = label,
            Profile = profile ?? _profile,
        });
        Trim(State.Moves, MaxMoves);
        // An explicit profile takes priority over the current one, so bank corrections land on the
        // reading's profile.
        Ledger.Book(State, Rules.Week, kind, at, amount, profile ?? _profile);
    }

    /// <summary>Drops the oldest items beyond the maximum.</summary>
    private static void Trim<T>(List<T> list, int maximum)
    {
        if (list.Count > maximum)
        {
            // The oldest entries are at the front because items are always appended; for example
            // 602 moves with a cap of 600 lose the first two.
            list.RemoveRange(0, list.Count - maximum);
        }
    }
    #endregion

    /// <summary>One stretch of driving above the limit.</summary>
    private sealed class SpeedEpisode
    {
        public SpeedEpisode(DateTimeOffset start)
        {
            Start = start;
            Last = start;
        }

        public DateTimeOffset Start { get; }

        public DateTimeOffset Last { get; set; }

        public double WorstOverKmh { get; set; }

        public double SpeedKmh { get; set; }

        public double LimitKmh { get; set; }

        public bool WasFinedByGame { get; set; }
    }
}
