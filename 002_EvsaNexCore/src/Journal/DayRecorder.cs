using EvsaNex.Core.Game;
using EvsaNex.Core.Telemetry;

namespace EvsaNex.Core.Journal;

/// <summary>Collects what the driver’s EMCC day pages need from telemetry: duty status sampled every tick, trips, remarks, daily figures and trucks driven.</summary>
internal sealed class DayRecorder
{
    /// <summary>
    /// The remark cap bounds the saved file even when DaysKept keeps many busy days.
    /// </summary>
    private const int MaxRemarks = 3000;
    private const int MaxTrucks = 50;

    private DayLogState? _log;

    private JournalState _state;
    private JournalRules _rules;

    /// <summary>Pages being written: those of the current profile, else the unnamed pages <see cref="JournalState.DayLog"/>.</summary>
    private DayLogState Log => this._log ?? this._state.DayLog;

    public DayRecorder(JournalRules rules, JournalState state)
    {
        this._rules = rules;
        this._state = state;
    }

    /// <summary>Day pages of the given <paramref name="profile"/>, created if necessary. <c>null</c> (or <c>?</c>) = unnamed pages (file that needs migration).</summary>
    private static DayLogState WritablePagesOf(JournalState state, string? profile)
    {
        // Unlike the named profiles, unnamed pages are not created here, so a missing DayLog gives
        // a throwaway set.
        if (profile is null or "?")
        {
            return state.DayLog ?? new DayLogState();
        }

        var key = ProfileLocator.KeyOf(profile);
        // Named pages are stored under ProfileLocator.KeyOf so later lookups find the same entry.
        if (!state.ProfileDays.TryGetValue(key, out var pages))
        {
            state.ProfileDays[key] = pages = new DayLogState();
        }

        return pages;
    }

    /// <summary>Moves the unnamed pages into those of <paramref name="profile"/>. <returns><c>false</c> when there was nothing to move.</returns></summary>
    internal static bool MoveUnnamedPages(JournalState state, string? profile)
    {
        var unnamed = state.DayLog;
        if (unnamed is null
            || (unnamed.Duty.Count == 0 && unnamed.Remarks.Count == 0 && unnamed.Days.Count == 0 && unnamed.Trucks.Count == 0))
        {
            return false;
        }

        var pages = WritablePagesOf(state, profile);
        // The merged lists are sorted again because unnamed and named entries can interleave in
        // time.
        pages.Duty.AddRange(unnamed.Duty);
        pages.Duty.Sort((left, right) => left.Start.CompareTo(right.Start));
        pages.Remarks.AddRange(unnamed.Remarks);
        pages.Remarks.Sort((left, right) => left.GameMinute.CompareTo(right.GameMinute));
        pages.Trucks.InsertRange(0, unnamed.Trucks);
        pages.Trucks.Sort((left, right) => left.GameMinute.CompareTo(right.GameMinute));
        // If both sets hold figures for a day, the named profile's figures win and the unnamed
        // ones are dropped.
        foreach (var day in unnamed.Days.Where(day
                     => !pages.Days.Any(known => known.Day == day.Day)))
        {
            pages.Days.Add(day);
        }

        pages.Days.Sort((left, right) => left.Day.CompareTo(right.Day));
        // An existing last sample or open trip of the profile is kept; the unnamed one only fills
        // an empty slot.
        pages.Last ??= unnamed.Last;
        pages.Trip ??= unnamed.Trip;

        // The unnamed pages are emptied rather than removed, so DayLog stays non-null and Prepare
        // does not run again.
        unnamed.Duty = [];
        unnamed.Remarks = [];
        unnamed.Trucks = [];
        unnamed.Days = [];
        unnamed.Trip = null;
        unnamed.Last = null;
        return true;
    }

    /// <summary>Prepares a journal without day pages. A journal with history starts its pages at its first recorded event (<see cref="DayLogState.NotBefore"/>) ; an empty one starts at the current telemetry cursor.</summary>
    public static JournalState Prepare(JournalState state)
    {
        if (state.DayLog is not null)
        {
            return state;
        }

        var beginning = state.Trips.Select(trip => trip.At)
            .Concat(state.Offences.Select(offence => offence.At))
            .Concat(state.Moves.Select(move => move.At))
            .ToList();
        // With history, events older than its earliest one are skipped; without it, the cursor
        // starts at the current event so old ones are not replayed.
        state.DayLog = beginning.Count > 0
            ? new DayLogState { NotBefore = beginning.Min() }
            : new DayLogState { CursorSession = state.CursorSession, CursorNumber = state.CursorNumber };
        return state;
    }

    /// <summary>Sum up one event taken by the driver, if not already done. <returns><c>false</c> when the event was already taken.</returns></summary>
    public bool Take(TelemetryEvent telemetry, string? profile = null)
    {
        var log = this._state.DayLog;
        // The cursor orders by session, then by number; an event at or before it has already been
        // counted, which keeps replays from adding twice.
        if (telemetry.Session < log.CursorSession || (telemetry.Session == log.CursorSession && telemetry.Number <= log.CursorNumber))
        {
            return false;
        }

        // The cursor moves even for events dropped as too old, so they are not looked at again.
        log.CursorSession = telemetry.Session;
        log.CursorNumber = telemetry.Number;
        if (log.NotBefore is { } birthday && telemetry.Wall < birthday)
        {
            return true;
        }

        // The cursor always stays on the unnamed DayLog while the content goes to the profile's
        // own pages.
        this._log = profile is null ? null : WritablePagesOf(_state, profile);
        var page = this.Log;

        switch (telemetry.Type)
        {
            case "tick":
                this.TakeTick(DriveSample.FromTick(telemetry));
                break;
            case "job.started":
                this.StartTrip(telemetry);
                break;
            case "job.delivered":
                this.EndTrip(telemetry, RemarkKind.Delivered, telemetry.Whole("revenue"));
                break;
            case "job.cancelled":
                this.EndTrip(telemetry, RemarkKind.Cancelled, telemetry.Whole("penalty"));
                break;
            case "fined":
                var offence = telemetry.Text("offence") is { Length: > 0 } code ? code : "generic";
                this.AddRemark(telemetry, RemarkKind.Fine, telemetry.Whole("amount"), this._rules.OffenceFor(offence).Label, offence);
                break;
            case "tollgate":
                this.AddRemark(telemetry, RemarkKind.Toll, telemetry.Whole("amount"));
                // The flag keeps the next stationary tick on duty even with the engine off;
                // TakeTick clears it after one tick.
                page.IsStopOnDuty = true;
                break;
            case "ferry" or "train":
                var crossing = this.AddRemark(telemetry, telemetry.Type == "ferry" ? RemarkKind.Ferry : RemarkKind.Train, telemetry.Whole("amount"));
                (crossing.From, crossing.To) = (telemetry.Text("from"), telemetry.Text("to"));
                break;
            case "refuel":
                this.AddRemark(telemetry, RemarkKind.Refuel).Quantity = Math.Max(0, telemetry.Number64("litres"));
                page.IsStopOnDuty = true;
                break;
            case "truck":
                this.TakeTruck(telemetry);
                break;
        }

        return true;
    }

    /// <summary>Adds the time between two samples to the <see cref="DutySegment"/> list and to the figures of the day and of the open trip.</summary>
    private void TakeTick(DriveSample sample)
    {
        var page = this.Log;
        var previous = page.Last;
        page.Last = sample;
        if (previous is null)
        {
            return;
        }

        // Game minutes are unsigned: subtract them as long so a clock set back gives a negative gap.
        long delta = (long)sample.GameMinutes - (long)previous.GameMinutes;
        if (delta < 0)
        {
            // Game clock set back (save loaded): forget what came after it, unless the jump is longer than the longest rest.
            if (-delta <= this._rules.DayPage.LongestRestMinutes)
            {
                // A short jump back is a reloaded save, so the duty after that minute is erased; a
                // longer jump keeps everything.
                Forget(sample.GameMinutes);
            }

            return;
        }

        if (Classify(previous, sample, delta) is { } status)
        {
            DutySegment.Append(page.Duty, previous.GameMinutes, sample.GameMinutes, status);
            if (status == DutyStatus.Sleeper)
            {
                // The sleep remark sits at the start of the gap and holds its length in minutes.
                page.Remarks.Add(new DayRemark { GameMinute = previous.GameMinutes, Kind = RemarkKind.Sleep, Quantity = delta });
            }
        }

        // A stop marked on duty (toll, refuel) only lasts until the next tick.
        page.IsStopOnDuty = false;

        var day = sample.GameMinutes / Logbook.MinutesPerDay;
        this.FiguresOf(day).Add(previous, sample, this._rules);
        page.Trip?.Figures.Add(previous, sample, this._rules);

        // Old days are only trimmed when the game day changes, not on every tick.
        if (day != previous.GameMinutes / Logbook.MinutesPerDay)
        {
            Trim(day);
        }
    }

    /// <summary>Duty status a tick represents, subject to the rules. <c>null</c>: jump too big to know what was going on (pause, menu, telemetry disabled...).</summary>
    private DutyStatus? Classify(DriveSample previous, DriveSample sample, long delta)
    {
        var hos = this._rules.HoursOfService;
        // A gap longer than the longest rest is left blank instead of being guessed.
        if (delta > this._rules.DayPage.LongestRestMinutes)
        {
            return null;
        }

        // New session: the time between sessions counts as rest.
        if (sample.Session != previous.Session)
        {
            return DutyStatus.Rest;
        }

        // Time skip within a session: sleeper berth if enough rest was gained, otherwise off duty.
        if (delta > hos.TimeSkipMinutes)
        {
            // A skip is sleeper time only when the game's rest counter rose by at least the set
            // gain over the gap.
            return sample.RestMinutes - previous.RestMinutes >= this._rules.DayPage.SleepRestGainMinutes
                ? DutyStatus.Sleeper
                : DutyStatus.Rest;
        }

        if (hos.IsMoving(sample.SpeedMs))
        {
            return DutyStatus.Driving;
        }

        // Stopped: off duty with the engine off, no trip and no on-duty stop ; otherwise on duty.
        return !sample.IsEngineOn && this.Log.Trip is null && !this.Log.IsStopOnDuty
            ? DutyStatus.Rest
            : DutyStatus.OnDuty;
    }

    /// <summary>Erase the duty recorded at or after <paramref name="fromMinute"/>, the game clock having been set back (see <see cref="TakeTick"/>).</summary>
    private void Forget(long fromMinute)
    {
        var duty = this.Log.Duty;
        duty.RemoveAll(segment => segment.Start >= fromMinute);
        // A segment that runs past the forgotten minute is cut back to it.
        if (duty.Count > 0 && duty[^1].End > fromMinute)
        {
            duty[^1].End = fromMinute;
        }
    }

    private DriveFigures FiguresOf(long day)
    {
        var entry = this.Log.Days.LastOrDefault(entry => entry.Day == day);
        if (entry is not null)
        {
            return entry.Figures;
        }

        entry = new DayFigures { Day = day };
        this.Log.Days.Add(entry);
        return entry.Figures;
    }

    /// <summary>Erase the pages of the days which are out of reach.</summary>
    /// <param name="today">Current game day.</param>
    private void Trim(long today)
    {
        var log = this.Log;
        // Trimming keeps DaysKept days counting today: with 8 days kept on day 20, days 13 to 20
        // stay.
        var firstDay = today - this._rules.DayPage.DaysKept + 1;
        var firstMinute = firstDay * Logbook.MinutesPerDay;
        // Duty segments are dropped only when they end before the first kept minute, so one that
        // crosses it survives.
        log.Duty.RemoveAll(segment => segment.End < firstMinute);
        log.Remarks.RemoveAll(remark => remark.GameMinute < firstMinute);
        log.Days.RemoveAll(entry => entry.Day < firstDay);
        if (log.Remarks.Count > MaxRemarks)
        {
            // Beyond the cap the oldest remarks go first, assuming the list is sorted by game
            // minute.
            log.Remarks.RemoveRange(0, log.Remarks.Count - MaxRemarks);
        }
    }

    private DayRemark AddRemark(TelemetryEvent telemetry, RemarkKind kind, long amount = 0, string text = "", string code = "")
    {
        var remark = new DayRemark { GameMinute = telemetry.GameMinutes, Kind = kind, Amount = amount, Text = text, Code = code };
        this.Log.Remarks.Add(remark);
        return remark;
    }

    private void StartTrip(TelemetryEvent telemetry)
    {
        var job = ActiveJob.From(telemetry);
        if (this.Log.Trip is { } previous)
        {
            // Double start (saving/loading): not a new trip.
            if (previous.Job.Key == job.Key)
            {
                return;
            }

            // This trip was never finished or cancelled (crash, deletion, profile change): we store what was known of it rather than invent a trip.
            Attach(Logbook.AbandonedTripId(telemetry), previous, telemetry);
        }

        this.Log.Trip = new OpenTrip { Job = job, StartGameMinute = telemetry.GameMinutes };
        var remark = AddRemark(telemetry, RemarkKind.JobStarted, job.Income, job.Cargo);
        remark.Quantity = job.MassKg;
        SetRoute(remark, job.SourceCity, job.SourceCompany, job.DestinationCity, job.DestinationCompany);
    }

    private void EndTrip(TelemetryEvent telemetry, RemarkKind kind, long amount)
    {
        var start = this.Log.Trip;
        this.Log.Trip = null;
        // Attach runs with the open trip already cleared; it can return null when no trip with
        // that id was recorded.
        var trip = Attach(telemetry.Id, start, telemetry);
        var remark = AddRemark(telemetry, kind, amount, start?.Job.Cargo ?? trip?.Cargo ?? string.Empty);
        if (start?.Job is { } job)
        {
            // Route from the open job, else from the recorded trip.
            SetRoute(remark, job.SourceCity, job.SourceCompany, job.DestinationCity, job.DestinationCompany);
        }
        else if (trip is not null)
        {
            SetRoute(remark, trip.SourceCity, trip.SourceCompany, trip.DestinationCity, trip.DestinationCompany);
        }

        if (kind == RemarkKind.Delivered)
        {
            // The distance of the recorded trip is used first; the event's own value is clamped so
            // it is never negative.
            remark.Quantity = trip?.DistanceKm ?? Math.Max(0, telemetry.Number64("distanceKm"));
            remark.Damage = Math.Clamp(telemetry.Number64("cargoDamage"), 0, 1);
        }
    }

    /// <summary>Sets the cities and companies of a remark’s route.</summary>
    private static void SetRoute(DayRemark remark, string from, string fromPlace, string to, string toPlace)
    {
        (remark.From, remark.FromPlace, remark.To, remark.ToPlace) = (from, fromPlace, to, toPlace);
    }

    /// <summary>Completes the recorded trip which just ended with its game minutes, figures, truck and trailer wear.</summary>
    private Trip? Attach(string tripId, OpenTrip? start, TelemetryEvent end)
    {
        var trip = this._state.Trips.LastOrDefault(trip => trip.Id == tripId);
        if (trip is null)
        {
            return null;
        }

        trip.EndGameMinute = end.GameMinutes;
        trip.StartGameMinute = start?.StartGameMinute;
        trip.Figures = start?.Figures;
        // If several trucks are driven during the same delivery, the last one is kept.
        trip.Truck = this.Log.Trucks.LastOrDefault()?.Name;
        if (end.Has("trailerWear"))
        {
            trip.TrailerWear = Math.Clamp(end.Number64("trailerWear"), 0, 1);
        }

        return trip;
    }

    private void TakeTruck(TelemetryEvent telemetry)
    {
        var name = $"{telemetry.Text("brand")} {telemetry.Text("name")}".Trim();
        // A repeat of the current truck name is ignored, so reloads do not add changes.
        if (name.Length == 0 || this.Log.Trucks.LastOrDefault()?.Name == name)
        {
            return;
        }

        this.Log.Trucks.Add(new TruckChange { GameMinute = telemetry.GameMinutes, Name = name });
        // Only the last 50 changes are kept, so a day page may miss the truck in use before it.
        if (this.Log.Trucks.Count > MaxTrucks)
        {
            this.Log.Trucks.RemoveAt(0);
        }
    }
}
