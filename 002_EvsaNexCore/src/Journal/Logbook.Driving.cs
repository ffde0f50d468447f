namespace EvsaNex.Core.Journal;

public sealed partial class Logbook
{
    /// <summary>The duty segments of one day.</summary>
    public IReadOnlyList<DutySegment> Day(long gameDay) => DutySegment.OfDay(State.Duty, gameDay);

    /// <summary>The current minute in the basis in force, or zero before any sample.</summary>
    public long NowMinute => State.LastSample is { } last
        ? Rules.HoursOfService.IsRealTime ? LocalMinute(last.Wall) : last.GameMinutes
        : 0;

    /// <summary>The current day in the basis in force.</summary>
    public long CurrentDay => NowMinute / MinutesPerDay;

    /// <summary>How far through the current day it is, from zero to one.</summary>
    public double NowFractionOfDay => NowMinute % MinutesPerDay / (double)MinutesPerDay;
}
