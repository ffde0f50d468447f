/*
 * Defines the records that report driving results and duty days, turning journal summaries into
 * report values. DutyDayReport.From converts fractional second counts to whole seconds and reports
 * on-duty time net of driving. Both day end reasons and offence reasons pass through
 * DutyReasonWords.Word. DutyDaysReport bundles the converted days and offences with the mode
 * state.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using EvsaNex.Core.Journal;
using EvsaNex.Core.Settings;
using EvsaNex.Core.Telemetry;
namespace EvsaNex.Core.Api;
public sealed record DrivingReportResult(int Days, int Sessions, int Refused, int Fines = 0);
public sealed record DutyDayReport(DateTimeOffset Start, DateTimeOffset End, long DrivingSeconds, long OnDutySeconds, long SleeperSeconds, long OffDutySeconds, int Inspections, bool Inspected, bool ModeOff, int HoursExceeded, int DefectiveVehicle, int InspectionMissing, uint? StartGameMinutes, uint? EndGameMinutes, string EndReason, bool FinesOff = false)
{
    public static DutyDayReport From(DutyDaySummary day)
    {
        // NaN, infinities, zero and negative values all become 0, and positive values are floored,
        // so 59.9 gives 59.
        static long Whole(double seconds) => double.IsFinite(seconds) && seconds > 0d ? (long)Math.Floor(seconds) : 0;
        // Driving is converted first so it can be subtracted from on-duty time: with 3600.7 on
        // duty and 1800.2 driving, on-duty reports 3600 - 1800 = 1800, clamped to 0 if driving is
        // larger.
        var driving = Whole(day.DrivingSeconds);
        return new DutyDayReport(
            day.Start,
            day.End,
            driving,
            Math.Max(0L, Whole(day.OnDutySeconds) - driving),
            Whole(day.SleeperSeconds),
            Whole(day.OffDutySeconds),
            day.Inspections,
            day.Inspected,
            day.ModeOff,
            day.HoursExceeded,
            day.DefectiveVehicle,
            day.InspectionMissing,
            day.StartGameMinutes,
            day.EndGameMinutes,
            DutyReasonWords.Word(day.EndReason),
            day.FinesOff);
    }
}
public sealed record DutyOffenceReport(string Id, DateTimeOffset At, string Type, string Reason)
{
    /// <summary>
    /// Id, time and type are copied as they stand.
    /// </summary>
    public static DutyOffenceReport From(DutyOffence offence) => new(offence.Id, offence.At, offence.Type, DutyReasonWords.Word(offence.Reason));
}
/// <summary>What the player volunteered as switched on: the methodology wording, whether it is on, and every duty day on record with any offences under it.</summary>
public sealed record DutyDaysReport(string Wording, bool IsModeOn, IReadOnlyList<DutyDayReport> Days, IReadOnlyList<DutyOffenceReport> Offences, DateTimeOffset? ModeOnSince = null);
