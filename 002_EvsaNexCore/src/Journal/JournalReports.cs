/*
 * Assembles the report objects sent to the server from a JournalState. These cover delivered trips
 * and offences since the start of the previous week, recent days and offences of Work, and a
 * driving part with per-day totals, runs, fines and an optional main profile. Profile names in the
 * driving part pass through a PseudonymKey. Ranking-profile details such as clock-backs and the
 * main profile appear only when consent or the caller allows. WeekRules separately maps a moment
 * to the Monday midnight, in a fixed UTC offset, that begins its week.
 */
using EvsaNex.Core.Api;
using EvsaNex.Core.Community;
using EvsaNex.Core.Game;
using EvsaNex.Core.IO;

namespace EvsaNex.Core.Journal;

/// <summary>Builds the journal reports sent to the server.</summary>
public static class JournalReports
{
    /// <summary>Driving days sent.</summary>
    public const int DrivingDaysSent = 14;

    /// <summary>Driving history kept.</summary>
    public const int DrivingRunsKeptDays = 90;

    /// <summary>Work days sent.</summary>
    public const int DutyDaysSentMax = 60;

    /// <summary>Work infractions sent.</summary>
    public const int DutyOffencesSentMax = 400;

    /// <summary>The journal report for the server, from the start of the previous week.</summary>
    public static JournalReport ForServer(JournalState state, JournalRules rules, DateTimeOffset now,
        int consentVersion, bool withDrivingData = false)
    {
        // Going back seven days from the current week's start takes in the whole previous week
        // plus the current week so far.
        var since        = rules.WeekStart(now).AddDays(-7);
        var withTruck    = SharingConsent.CoversTruck(consentVersion);
        // Only delivered trips count. With driving data, each trip also carries the driving level
        // and fine state at its delivery time. Offences that are duty copies are left out of this
        // report.
        return new JournalReport([.. state.Trips
            .Where(trip => trip.Outcome == TripOutcome.Delivered && trip.At >= since)
            .Select(trip => withDrivingData
                ? DeliveryReport.From(trip, withTruck,
                    DrivingLevel.OfDelivery(state.DrivingRuns, trip.At, trip.Profile, trip.Shifter),
                    GameFines.AtDelivery(state.Fines, trip.Profile, trip.At))
                : DeliveryReport.From(trip, withTruck))],
            [.. PermitReset.ReportableOffences(state)
                .Where(offence => offence.At >= since && !DutyOffences.IsDutyCopy(offence))
                .Select(OffenceReport.From)]);
    }

    /// <summary>The days and infractions of Work.</summary>
    public static DutyDaysReport DutyDaysFor(JournalState state, DateTimeOffset now, string wording)
    {
        // A missing Work state yields empty lists and mode off rather than a null report.
        var duty  = state.DutyDay ?? new DutyDayState();
        var since = now.AddDays(-14);
        // Only days lying wholly inside the last 14 days are sent. Sorting before TakeLast keeps
        // the newest 60 days and newest 400 offences when there are more. ModeOnSince is sent only
        // while the mode is on.
        return new DutyDaysReport(wording, duty.IsModeOn,
            [.. duty.Days.Where(day => day.Start >= since && day.End <= now)
                .OrderBy(day => day.Start).TakeLast(DutyDaysSentMax).Select(DutyDayReport.From)],
            [.. duty.Offences.Where(offence => offence.At >= since && offence.At <= now)
                .OrderBy(offence => offence.At).TakeLast(DutyOffencesSentMax)
                .Select(DutyOffenceReport.From)],
            duty.IsModeOn ? duty.ModeOnSince : null);
    }

    /// <summary>The driving part of the report. <paramref name="keys" /> defaults to the process key.</summary>
    public static DrivingReport DrivingFor(JournalState state, DateTimeOffset now, string wording,
        PseudonymKey? keys = null, bool? withRankingProfile = null)
    {
        keys ??= PseudonymKey.Process;
        var withProfile = withRankingProfile ?? DrivingConsent.CoversRankingProfileFor(wording);
        // With DrivingDaysSent at 14, the first day is 13 days before today, so today plus 13
        // earlier days make 14. Days are then picked by ordinal string comparison against this
        // formatted date.
        var first = RewardRules.Format(RewardRules.DayOf(now).AddDays(-(DrivingDaysSent - 1)));
        // Play seconds become whole minutes with Math.Round's default to-even rounding, so 150
        // seconds is 2.5 minutes and reports as 2.
        var days = (state.RealDays?.Days ?? [])
            .Where(day => string.CompareOrdinal(day.Day, first) >= 0)
            .Select(day => new DrivingDayReport(day.Day,
                Math.Round(day.DrivenKm, 2), (int)Math.Round(day.PlaySeconds / 60)))
            .ToList();
        var since         = now.AddDays(-DrivingDaysSent);
        var firstSeenSince = now.AddDays(-DrivingRunsKeptDays);
        var runs           = state.DrivingRuns ?? [];
        // Ids must be ensured here, before any run.Id is read below.
        GameRunWatch.EnsureIds(runs, now);
        var withClock      = withProfile ? SaveSwitch.ClockBacks(state, runs) : new();
        // A run is sent only if it was first seen within 90 days. It must also have ended, or else
        // started, within the last 14 days, or still be open with its end not marked unseen; a run
        // with neither time counts as now. Its profiles are the case-insensitive, sorted union of
        // those in start and exit readings, fine readings and this run's clock-back keys.
        var sessions = runs
            .Where(run => run.FirstSeenAt is { } firstSeen && firstSeen >= firstSeenSince)
            .Where(run => (run.EndedAt ?? run.StartedAt ?? now) >= since || run is { EndedAt: null, IsEndUnseen: false })
            .Select(run => new DrivingSessionReport(run.Id, run.StartedAt, run.EndedAt, run.IsEndUnseen,
                [.. run.AtStart.Keys.Union(run.AfterExit.Keys, StringComparer.OrdinalIgnoreCase)
                    .Union(run.FinesDuring.Select(reading => reading.Profile), StringComparer.OrdinalIgnoreCase)
                    .Union(withClock.Keys.Where(key => ReferenceEquals(key.Run, run)).Select(key => key.Prefix),
                        StringComparer.OrdinalIgnoreCase).Order(StringComparer.OrdinalIgnoreCase)
                    .Select(profile => withClock.TryGetValue((run, ProfileLocator.KeyOf(profile)), out var clock)
                        ? Profile(run, profile, keys) with
                        {
                            ClockBackMinutes = clock.Minutes, ClockBackAt = clock.At,
                        }
                        : Profile(run, profile, keys))],
                ProfileTimeline.DrivenIn(state, runs, run, now) is { } prefix ? keys.Profile(prefix) : null)).ToList();
        // Since is withheld when the fine state is Unknown.
        var fines = (state.Fines ?? []).OrderBy(pair => pair.Key, StringComparer.OrdinalIgnoreCase)
            .Select(pair => new FinesReport(keys.Profile(pair.Key), GameFines.Word(pair.Value.State),
                pair.Value.State == FinesState.Unknown ? null : pair.Value.Since)).ToList();
        // A main profile of "?" is treated as none.
        MainProfileReport? main = withProfile && state.MainProfile is { } mainProfile && mainProfile != "?"
            ? new MainProfileReport(keys.Profile(mainProfile), state.MainProfileSince) : null;
        return new DrivingReport(wording, days, sessions, fines, main);
    }

    /// <summary>
    /// Pseudonymizes the profile and pairs its readings at start and after exit with the fine state
    /// it held throughout the run.
    /// </summary>
    private static ProfileSettingsReport Profile(DrivingRun run, string profile, PseudonymKey keys) => new(
        keys.Profile(profile), Reading(run.AtStart, profile), Reading(run.AfterExit, profile),
        GameFines.Word(GameFines.Throughout(run, profile)));

    private static SettingsReading? Reading(Dictionary<string, DrivingFingerprint> readings, string profile)
    {
        // When no key matches, FirstOrDefault yields a pair with a null Value, which maps to null.
        // Missing fines read as Unknown.
        var pair = readings.FirstOrDefault(pair => string.Equals(pair.Key, profile, StringComparison.OrdinalIgnoreCase));
        return pair.Value is null ? null :
            new SettingsReading(pair.Value.Hash, DrivingLevel.OfFiles(pair.Value),
                pair.Value.IsNonSynchronized, GameFines.Word(pair.Value.Fines ?? FinesState.Unknown));
    }
}

/// <param name="UtcOffsetHours">The offset from UTC, in hours.</param>
/// <summary>Where the weeks of the board begin.</summary>
public sealed record WeekRules(int UtcOffsetHours)
{
    /// <summary>The week boundary's difference from UTC as `TimeSpan`.</summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public TimeSpan Offset => TimeSpan.FromHours(UtcOffsetHours);

    /// <summary>The date of the Monday that this <paramref name="moment" /> is assigned to, at 00:00 in Offset.</summary>
    public DateTimeOffset StartOf(DateTimeOffset moment)
    {
        var local = moment.ToOffset(Offset);
        // Wednesday (3) gives 2, so the result is the Monday two days earlier.
        var days  = ((int)local.DayOfWeek + 6) % 7;      // monday=0 ... sunday=6
        // Taking Date drops the time of day, giving 00:00 in the board's offset.
        return new DateTimeOffset(local.Date.AddDays(-days), Offset);
    }
}
