namespace EvsaNex.Core.Journal;

/// <summary>The day page, summed up from the day pages already kept.</summary>
public static class DayPages
{
    /// <summary>Number of days in a week in the EMCC.</summary>
    public const int DaysPerWeek = 7;

    /// <summary>Current minute of the game, from the latest sample kept in the pages or seen for this profile, or <c>0</c> if nothing observed. <paramref name="profile"/> targets the pages of this profile.</summary>
    public static long NowMinute(JournalState state, string? profile = null)
    {
        // Pages kept and the last sample seen can disagree; the newer one by wall-clock time wins,
        // and the kept page wins a tie.
        var kept = PagesOf(state, profile).Last;
        // The last sample counts only if the profile was logged in at its time, so another
        // profile's drive never moves this clock.
        var seen = state.LastSample is { } sample && IsDriving(state, sample, profile) ? sample : null;
        var latest = kept is null ? seen : seen is null || kept.Wall >= seen.Wall ? kept : seen;
        return latest?.GameMinutes ?? 0;
    }

    /// <summary>Current game day, or <c>0</c> if nothing observed. <paramref name="profile"/> targets the pages of this profile.</summary>
    public static long Today(JournalState state, string? profile = null) =>
        NowMinute(state, profile) / Logbook.MinutesPerDay;

    /// <summary>EMCC day pages of a profile. <c>null</c> (or <c>?</c>) = unnamed pages (the file which needs migration). A named profile only sees its own pages (empty if it has none), so the unnamed pages are not shared by every new game.</summary>
    public static DayLogState PagesOf(JournalState state, string? profile)
    {
        // Both null and "?" mean the unnamed pages; any other name is looked up with
        // ProfileTimeline.Same rather than plain string equality.
        if (profile is not (null or "?"))
        {
            var pages =
                state.ProfileDays.FirstOrDefault(pair => ProfileTimeline.Same(pair.Key, profile)).Value;
            // A fresh empty page set is returned but never stored, so reading a profile with no
            // pages adds nothing to the state.
            return pages ?? new DayLogState();
        }

        return state.DayLog ?? new DayLogState();
    }

    /// <summary>A page sample belongs to a profile when this profile was logged in <b>in the sample’s own session</b>, at the wall-clock time it was taken ; each session has its own profile switch-overs. <c>null</c> (or <c>?</c>) = the samples of the unnamed pages (profile not known at that time).</summary>
    private static bool IsDriving(JournalState state, DriveSample sample, string? profile)
    {
        var who = ProfileTimeline.ProfileAt(state, sample.Session, sample.Wall);
        // A named profile needs a matching login; the unnamed pages take only samples for which no
        // profile was logged in.
        return profile is not (null or "?") ? ProfileTimeline.Same(who, profile) : who is null;
    }

    /// <summary>Monday of the week containing <paramref name="day"/>.</summary>
    public static long WeekStart(long day) => day - day % DaysPerWeek;

    /// <summary>Day page of one day, summed up from what was kept.</summary>
    /// <param name="profile">Profile driving currently, to target the right pages ; unnamed pages if unknown.</param>
    public static DayPage Build(Logbook logbook, long day, string? profile = null)
    {
        var state = logbook.State;
        var log = PagesOf(state, profile);
        var start = day * Logbook.MinutesPerDay;
        var end = start + Logbook.MinutesPerDay;
        // Only today's page gets the elapsed minutes, the open trip and the current hours; past
        // days stay closed.
        var today = day == Today(state, profile);

        var duty = DutySegment.OfDay(log.Duty, day);
        var remarks = log.Remarks.Where(remark => remark.GameMinute >= start && remark.GameMinute < end)
            .OrderBy(remark => remark.GameMinute)
            .ToList();

        // Trips which ended on or after the start of the day and started before its end.
        var trips = state.Trips.Where(trip => Logbook.Shows(profile ?? "?", trip.Profile))
            .Where(trip => trip.EndGameMinute is { } finish && finish >= start && (trip.StartGameMinute ?? finish) < end)
            .OrderBy(trip => trip.EndGameMinute)
            .ToList();

        // A trip still being driven shows on today's page.
        var open = today && log.Trip is { } trip && trip.StartGameMinute < end ? trip : null;
        // Elapsed minutes use NowMinute for the same profile, so they match the Today
        // computed for this profile.
        return new DayPage(
            day,
            today,
            today ? NowMinute(state, profile) - start : null,
            duty,
            DutyTotals.Of(duty),
            remarks,
            TrucksOf(log, start, end),
            log.Days.LastOrDefault(entry => entry.Day == day)?.Figures,
            trips,
            open,
            today ? logbook.Hours : null);
    }

    /// <summary>The seven days of the week containing <paramref name="day"/>, with what each holds.</summary>
    /// <param name="profile">Profile driving currently, to target the right pages ; unnamed pages if unknown.</param>
    public static IReadOnlyList<WeekDay> Week(JournalState state, long day, string? profile = null)
    {
        var log = PagesOf(state, profile);
        var today = Today(state, profile);
        var monday = WeekStart(day);
        // Days are numbered from zero, so WeekStart assumes game day 0 is a Monday; day 10 gives a
        // week of days 7 to 13.
        return [.. Enumerable.Range(0, DaysPerWeek).Select(offset =>
        {
            var current = monday + offset;
            var duty = DutySegment.OfDay(log.Duty, current);
            var start = current * Logbook.MinutesPerDay;
            // The day's range is half-open: a remark at exactly midnight belongs to the next day.
            var remarked = log.Remarks.Any(remark => remark.GameMinute >= start && remark.GameMinute < start + Logbook.MinutesPerDay);
            return new WeekDay(
                current,
                DutyTotals.Of(duty).Driving,
                duty.Count > 0 || remarked,
                current == today,
                current > today);
        })];
    }

    /// <summary>Trucks driven on a day: truck in use before the day began, then the changes of the day.</summary>
    private static List<string> TrucksOf(DayLogState log, long start, long end)
    {
        // The truck in use before the day began still counts; Distinct keeps a return to the same
        // truck from being listed twice.
        var previous = log.Trucks.LastOrDefault(change => change.GameMinute < start);
        var during = log.Trucks.Where(change => change.GameMinute >= start && change.GameMinute < end);
        return (previous is null ? during : during.Prepend(previous))
            .Select(change => change.Name)
            .Distinct()
            .ToList();
    }
}
