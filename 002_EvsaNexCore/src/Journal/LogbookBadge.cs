using EvsaNex.Core.Community.Rankings;
using EvsaNex.Core.Game;

namespace EvsaNex.Core.Journal;

/// <summary>
/// Computes the green badge as a pure function over timestamps, day summaries, marks, and pinned rules.
/// It reads no UI, never calls DateTimeOffset.UtcNow, and localises no enum value.
/// </summary>
public static class LogbookBadge
{
    /// <summary>Computes the badge from an explicit time window.</summary>
    /// <param name="modeOnSince">When continuous Dorlavan or novice mode began. Null is off.</param>
    /// <param name="finesCountFrom">Start of the continuous observation window, or null when unobserved.</param>
    /// <param name="days">Local summaries for the last 30 local dates, newest inclusive.</param>
    /// <param name="offences">Chronological marks for the same window and later.</param>
    /// <param name="now">Injected evaluation time. The decision never reads environment time.</param>
    /// <param name="rules">Pinned thresholds. Badge length is rules.HoursOfService.BadgeDays.</param>
    /// <param name="historyFrom">Start of the window already inside a stored history.</param>
    /// <returns>Green result plus reasons and the displayed driving-day count.</returns>
    public static BadgeResult Compute(
        DateTimeOffset? modeOnSince,
        DateTimeOffset? finesCountFrom,
        IEnumerable<DutyDaySummary> days,
        IEnumerable<DutyMark> offences,
        DateTimeOffset now,
        JournalRules rules,
        DateTimeOffset? historyFrom = null)
    {
        // The nominal window is BadgeDays back from now; with BadgeDays 30 and now at noon on the
        // 31st, it opens at noon on the 1st.
        var nominalFrom = now.AddDays(-rules.HoursOfService.BadgeDays);
        // A stored history start only narrows the window, and only when it lies between the
        // nominal start and now; a later or earlier value is ignored.
        var from = historyFrom is { } start && start > nominalFrom && start <= now
            ? start
            : nominalFrom;
        var marks = offences.ToList();
        // Days count when they overlap the window at all, so a day that began before the start
        // still counts if it ends after it.
        var window = Lift(days.Where(day => day.End > from && day.Start <= now), marks).ToList();
        // Despite the name, this set holds the types of marks that were not voided in the window;
        // voided marks are handled by Lift instead.
        var voided = marks.Where(offence => !offence.IsVoided && offence.At > from && offence.At <= now)
            .Select(offence => offence.Type)
            .ToHashSet(StringComparer.Ordinal);
        var reasons = new List<BadgeReason>();

        // A mode start in the future counts as off, as does any day in the window flagged ModeOff;
        // only a mode running since before the window start passes.
        if (modeOnSince is not { } mode || mode > now || window.Any(day => day.ModeOff))
            reasons.Add(BadgeReason.ModeOff);
        else if (mode > from)
            reasons.Add(BadgeReason.ModeTooRecent);

        // Missing, late-starting and per-day fines gaps are separate reasons, and at most one of
        // them is added.
        if (finesCountFrom is not { } finesFrom)
        {
            reasons.Add(BadgeReason.FinesOff);
        }
        else if (finesFrom > from)
        {
            reasons.Add(BadgeReason.FinesTooRecent);
        }
        else
        {
            if (window.Any(day => day.FinesOff)) reasons.Add(BadgeReason.FinesOffDay);
        }

        // Each check fails on either a day total left after Lift or a live mark of the same type
        // in the window.
        if (window.Any(day => day.Drove && !day.Inspected) || voided.Contains("inspection_missing"))
            reasons.Add(BadgeReason.DayWithoutInspection);
        if (window.Any(day => day.HoursExceeded > 0) || voided.Contains("hours_exceeded"))
            reasons.Add(BadgeReason.HoursExceeded);
        if (window.Any(day => day.DefectiveVehicle > 0) || voided.Contains("defective_vehicle"))
            reasons.Add(BadgeReason.DefectiveVehicle);
        if (voided.Contains("off_duty_driving")) reasons.Add(BadgeReason.OffDutyDriving);

        // The driving-day count is returned even when the badge is not green.
        return new BadgeResult(reasons.Count == 0, reasons, window.Count(day => day.Drove));
    }

    /// <summary>Cancels voided offence marks against the matching day totals.</summary>
    /// <param name="days">File-derived day summaries.</param>
    /// <param name="offences">Driver annotations, including voided marks.</param>
    /// <returns>Day summaries with voided offences cancelled. No logbook write is implied.</returns>
    public static IEnumerable<DutyDaySummary> Lift(
        IEnumerable<DutyDaySummary> days,
        IReadOnlyCollection<DutyMark> offences)
    {
        // Only voided marks cancel day totals; live marks pass through unchanged here.
        var voided = offences.Where(offence => offence.IsVoided).ToList();
        foreach (var day in days)
        {
            // Both day bounds are inclusive, so a mark exactly on a shared boundary cancels in
            // both adjacent days.
            var inDay = voided.Where(offence => offence.At >= day.Start && offence.At <= day.End).ToList();
            if (inDay.Count == 0)
            {
                yield return day;
                continue;
            }

            int Count(string type) => inDay.Count(offence => offence.Type == type);
            var inspectionLifted = Count("inspection_missing");
            var hoursLifted = Count("hours_exceeded");
            var defectLifted = Count("defective_vehicle");
            // Totals are clamped at zero, so three voided marks against two recorded offences
            // leave zero rather than minus one.
            yield return day with
            {
                Inspected = day.Inspected || inspectionLifted > 0,
                InspectionMissing = Math.Max(0, day.InspectionMissing - inspectionLifted),
                HoursExceeded = Math.Max(0, day.HoursExceeded - hoursLifted),
                DefectiveVehicle = Math.Max(0, day.DefectiveVehicle - defectLifted)
            };
        }
    }

    /// <summary>Computes the badge for a day, taking the mode start from its stored state.</summary>
    public static BadgeResult Of(DutyDay day, DateTimeOffset now) =>
        Of(day, day.State.IsModeOn ? day.State.ModeOnSince ?? now : null, now);

    /// <summary>Adapts a realized day and injected mode/state facts to <see cref="Compute"/>.</summary>
    /// <param name="day">Macro-advanced day aggregate and stored facts.</param>
    /// <param name="modeOnSince">Injected authoritative continuous mode start.</param>
    /// <param name="now">Injected evaluation time.</param>
    /// <returns>The same badge contract as <see cref="Compute"/>, with no sink of its own.</returns>
    public static BadgeResult Of(DutyDay day, DateTimeOffset? modeOnSince, DateTimeOffset now) =>
        Compute(
            modeOnSince,
            FinesCountFrom(day.FinesNow),
            day.Summaries(now),
            day.State.Offences.Select(offence => new DutyMark(offence.Type, offence.At, offence.IsVoided)),
            now,
            day.Rules);

    /// <summary>Adapts a ledger fines record to the pinned fines-observation decision.</summary>
    /// <param name="record">Current record with an SDK word and optional status first-observed instant.</param>
    /// <returns>Null for Off or an indeterminate word, otherwise the Since instant.</returns>
    public static DateTimeOffset? FinesCountFrom(FinesRecord? record) =>
        FinesRule.ShownFrom(record is null ? FinesRule.Off : GameFines.Word(record.State), record?.Since,
            stateChangedAt: null, launchAt: null, delay: TimeSpan.Zero);
}
