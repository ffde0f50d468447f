namespace EvsaNex.Core.Journal;

/// <summary>One remark on the day's ledger: a delivery, a fine, a toll, a refuel and the like.</summary>
public sealed class DayRemark
{
    public long GameMinute { get; set; }
    public RemarkKind Kind { get; set; }
    /// <summary>
    /// Money figure that is summed for revenue, penalties, fines and tolls; the sums do not check
    /// its sign.
    /// </summary>
    public long Amount { get; set; }
    /// <summary>
    /// Litres for a refuel; RefuelLitres sums this, not Amount.
    /// </summary>
    public double Quantity { get; set; }
    public double? Damage { get; set; }
    public string Code { get; set; } = string.Empty;
    public string Text { get; set; } = string.Empty;
    public string From { get; set; } = string.Empty;
    public string FromPlace { get; set; } = string.Empty;
    public string To { get; set; } = string.Empty;
    public string ToPlace { get; set; } = string.Empty;
}

/// <summary>The game minute a truck was taken into use.</summary>
public sealed class TruckChange
{
    public long GameMinute { get; set; }
    public string Name { get; set; } = string.Empty;
}

/// <summary>One game day's drive figures.</summary>
public sealed class DayFigures
{
    public long Day { get; set; }
    public DriveFigures Figures { get; set; } = new();
}

/// <summary>The log's running state: the session cursor, the last sample and everything logged so far.</summary>
public sealed class DayLogState
{
    /// <summary>
    /// Session and number of the last sample read, so that reading can resume after it.
    /// </summary>
    public ulong CursorSession { get; set; }
    public ulong CursorNumber { get; set; }
    public DateTimeOffset? NotBefore { get; set; }
    /// <summary>
    /// The previous sample, the one the next sample is folded against.
    /// </summary>
    public DriveSample Last { get; set; }
    public bool IsStopOnDuty { get; set; }
    public OpenTrip? Trip { get; set; }
    public List<DutySegment> Duty { get; set; } = new();
    public List<DayRemark> Remarks { get; set; } = new();
    public List<TruckChange> Trucks { get; set; } = new();
    public List<DayFigures> Days { get; set; } = new();
}

/// <summary>One day of the week overview.</summary>
public sealed record WeekDay(
    long Day, long DrivingMinutes, bool HasData, bool IsToday, bool IsFuture);

/// <summary>Minutes per duty status.</summary>
public sealed record DutyTotals(
    long OffDuty, long Sleeper, long Driving, long OnDuty)
{
    /// <summary>One day's Duty collapsed into minutes per status.</summary>
    public static DutyTotals Of(IReadOnlyCollection<DutySegment> segments)
    {
        // Rest is counted as OffDuty; any other status not listed here is left out of every total.
        return new(
            Minutes(DutyStatus.Rest), Minutes(DutyStatus.Sleeper),
            Minutes(DutyStatus.Driving), Minutes(DutyStatus.OnDuty));

        // Segment lengths are End minus Start, in minutes, and they are summed without any check
        // for overlap.
        long Minutes(DutyStatus status) => segments
            .Where(segment => segment.Status == status)
            .Sum(segment => segment.End - segment.Start);
    }

    /// <summary>
    /// Any status not named here, Rest included, reads as OffDuty.
    /// </summary>
    public long Of(DutyStatus status) => status switch
    {
        DutyStatus.Sleeper => Sleeper,
        DutyStatus.Driving => Driving,
        DutyStatus.OnDuty => OnDuty,
        _ => OffDuty,
    };
}

/// <summary>
/// One game day's log sheet: duty segments and their totals, remarks, trucks,
/// drive figures, trips and the hours-of-service status.
/// </summary>
public sealed record DayPage(
    long Day, bool IsToday, long? NowMinuteOfDay,
    IReadOnlyList<DutySegment> Duty, DutyTotals Totals,
    IReadOnlyList<DayRemark> Remarks, IReadOnlyList<string> Trucks,
    DriveFigures Figures, IReadOnlyList<Trip> Trips, OpenTrip? TripUnderWay,
    HoursStatus Hours)
{
    /// <summary>True when the day holds anything to draw.</summary>
    public bool HasData => Duty.Count > 0 || Remarks.Count > 0 || Trips.Count > 0;

    /// <summary>
    /// Count of delivery remarks; a delivery paying zero still counts.
    /// </summary>
    public int Delivered => Count(RemarkKind.Delivered);

    /// <summary>
    /// Count of cancellation remarks; each one's Amount is summed into Penalties.
    /// </summary>
    public int Cancelled => Count(RemarkKind.Cancelled);

    /// <summary>Revenue earned across the day's ledger.</summary>
    public long Revenue => Sum(RemarkKind.Delivered);

    /// <summary>Cancellation penalties paid across the day's ledger.</summary>
    public long Penalties => Sum(RemarkKind.Cancelled);

    /// <summary>Revenue less penalties.</summary>
    public long Earned => Revenue - Penalties;

    /// <summary>
    /// Counts fine remarks, whatever their amount.
    /// </summary>
    public int FineCount => Count(RemarkKind.Fine);

    /// <summary>Fines paid in the day.</summary>
    public long Fines => Sum(RemarkKind.Fine);

    /// <summary>Toll-road, ferry and train tickets: everything the route cost to cross.</summary>
    public long Tolls => Sum(RemarkKind.Toll) + Sum(RemarkKind.Ferry) + Sum(RemarkKind.Train);

    /// <summary>
    /// Unlike the money sums, this adds Quantity and not Amount.
    /// </summary>
    public double RefuelLitres => Remarks
        .Where(remark => remark.Kind == RemarkKind.Refuel)
        .Sum(remark => remark.Quantity);

    private int Count(RemarkKind kind) => Remarks.Count(remark => remark.Kind == kind);

    private long Sum(RemarkKind kind) =>
        Remarks.Where(remark => remark.Kind == kind).Sum(remark => remark.Amount);
}
