using EvsaNex.Core.Saves;

namespace EvsaNex.Core.Journal;

public static class Accounts
{
    /// <summary>How many cargo rows the breakdowns show before grouping the rest into “Other”.</summary>
    public const int TopCargoes = 6;
    /// <summary>Identifies the merged remainder line.</summary>
    public const string OtherKey = "";

    /// <summary>The charges row's estimate of the fuel a driver ran through.</summary>
    public const string FuelKey = "Fuel";

    /// <summary>Rounds a monetary value to whole cents: profit arithmetic must not drift.</summary>
    public static double Cents(double value) =>
        Math.Round(value, 2, MidpointRounding.AwayFromZero);

    /// <summary>A journal period's span, on the week rules' clock.</summary>
    public static LedgerRange RangeOf(LedgerPeriod period, DateTimeOffset now, WeekRules week)
    {
        switch (period)
        {
            case LedgerPeriod.Week:
                DateTimeOffset start = week.StartOf(now);
                // The end is exactly seven days after the week's start.
                return new LedgerRange(period, start, start.AddDays(7));
            case LedgerPeriod.Month:
                DateTimeOffset local = now.ToOffset(week.Offset);
                // The month begins at midnight on the first, in the week rules' offset, so a
                // moment near midnight UTC lands in the local month.
                var first = new DateTimeOffset(local.Year, local.Month, 1, 0, 0, 0, week.Offset);
                return new LedgerRange(period, first, first.AddMonths(1));
            default:
                // Career has no bounds: both ends are null.
                return new LedgerRange(period, null, null);
        }
    }

    /// <summary>The ledger days a profile's periods comprise: other profiles' days never mix in.</summary>
    public static IEnumerable<LedgerDay> Rows(JournalState state, string profile, LedgerRange range, WeekRules week)
    {
        return (state.Ledger ?? []).Where(row => Logbook.Shows(profile, row.Profile) && range.Contains(row.Day, week));
    }

    /// <summary>A profile's days of one period, summed.</summary>
    public static LedgerTotals Totals(JournalState state, string profile, LedgerRange range, WeekRules week)
    {
        return LedgerTotals.Sum(Rows(state, profile, range, week));
    }

    /// <summary>The recent window, oldest first (empty for Career: a window of a lifetime is no window at all).</summary>
    public static IReadOnlyList<PeriodPoint> History(JournalState state, string profile,
        LedgerPeriod period, int count, DateTimeOffset now, WeekRules week)
    {
        if (period == LedgerPeriod.Career || count <= 0)
        {
            return Array.Empty<PeriodPoint>();
        }
        LedgerRange current = RangeOf(period, now, week);
        var points = new List<PeriodPoint>(count);
        // Counts back from the oldest window so the list runs oldest first, and only the last
        // point (back 0) is flagged as the current one. For three weeks the starts are 14, 7 and 0
        // days before the current week's start.
        for (int back = count - 1; back >= 0; back--)
        {
            // Month windows step by calendar months from the first of the month, so their lengths
            // vary.
            DateTimeOffset start = period == LedgerPeriod.Week
                ? current.Start!.Value.AddDays(-7 * back)
                : current.Start!.Value.AddMonths(-back);
            DateTimeOffset end = period == LedgerPeriod.Week ? start.AddDays(7) : start.AddMonths(1);
            points.Add(new PeriodPoint(start,
                Totals(state, profile, new LedgerRange(period, start, end), week), back == 0));
        }
        return points;
    }

    /// <summary>A period's outflows by category (zero categories absent).</summary>
    public static IReadOnlyList<Share> Expenses(LedgerTotals totals)
    {
        // Lines follow the enum's declaration order, not the size of the amounts.
        var lines = ((ExpenseKind[])Enum.GetValues(typeof(ExpenseKind)))
            .Where(kind => totals.Expense(kind) > 0)
            .Select(kind => (kind.ToString(), totals.Expense(kind), 0))
            .ToList();
        return Shares(lines);
    }

    /// <summary>A period's fines by the offence that attracted them (fines recorded before the detail existed carry no line of their own).</summary>
    public static IReadOnlyList<Share> FinesByOffence(JournalState state, string profile, LedgerRange range, WeekRules week)
    {
        List<LedgerDay> rows = Rows(state, profile, range, week).ToList();
        var lines = rows
            .SelectMany(row => row.FinesByOffence)
            .GroupBy(pair => pair.Key)
            .Select(group => (group.Key, group.Sum(pair => pair.Value),
                rows.Sum(row => row.FineCountByOffence.GetValueOrDefault(group.Key))))
            .OrderByDescending(line => line.Item2).ThenBy(line => line.Item1, StringComparer.Ordinal)
            .ToList();
        // Fines without an offence on record appear as a line of their own,
        // so the rows always sum to the total.
        long unallocated = rows.Sum(row => row.Fines) - lines.Sum(line => line.Item2);
        // Only a positive remainder gets a line. Its count is 0 because those fines carry no
        // offence.
        if (unallocated > 0)
        {
            lines.Add((OtherKey, unallocated, 0));
        }
        return Shares(lines);
    }

    /// <summary>A profile's delivered trips inside a range.</summary>
    public static IEnumerable<Trip> Delivered(JournalState state, string profile, LedgerRange range)
    {
        return state.Trips.Where(trip => trip.Outcome == TripOutcome.Delivered
            && Logbook.Shows(profile, trip.Profile) && range.Contains(trip.At));
    }

    /// <summary>One group's economics: hours at the wheel from the trips' real time; ton-kilometres carry each trip's own mass.</summary>
    public static TripEconomics Economics(IEnumerable<Trip> trips)
    {
        List<Trip> group = trips.ToList();
        return new TripEconomics(group.Count, group.Sum(trip => trip.DistanceKm), group.Sum(trip => trip.Revenue),
            group.Sum(trip => trip.RealSeconds) / 3600, group.Sum(trip => trip.MassKg / 1000 * trip.DistanceKm));
    }

    /// <summary>Earnings grouped by a key, largest first, beyond the top groups merged into “Other”.</summary>
    public static IReadOnlyList<EarningLine> EarningsBy(IEnumerable<Trip> trips, Func<Trip, string> keyOf, int top = TopCargoes)
    {
        var groups = trips
            .GroupBy(keyOf)
            .Select(group => (group.Key, Eco: Economics(group)))
            .OrderByDescending(line => line.Eco.Revenue).ThenBy(line => line.Key, StringComparer.CurrentCulture)
            .ToList();
        // Merges only when at least two groups would fall outside, since a single leftover group
        // shown under "Other" would only hide its own name. With top 6, seven groups are shown as
        // they are, while eight become six plus "Other".
        if (groups.Count > top + 1)
        {
            var overflow = groups.Skip(top).ToList();
            var kept = groups.Take(top).ToList();
            kept.Add((OtherKey, new TripEconomics(overflow.Sum(line => line.Eco.Trips),
                overflow.Sum(line => line.Eco.DistanceKm), overflow.Sum(line => line.Eco.Revenue),
                overflow.Sum(line => line.Eco.WheelHours), overflow.Sum(line => line.Eco.TonneKm))));
            groups = kept;
        }
        long total = groups.Sum(line => line.Eco.Revenue);
        int[] percents = Percentages(groups.Select(line => line.Eco.Revenue).ToArray());
        return groups.Select((line, index) => new EarningLine(line.Key, line.Eco,
            total > 0 ? (double)line.Eco.Revenue / total : 0, percents[index])).ToList();
    }

    /// <summary>One period's cash flow: opening from the balances the game reported, never reconstructed; closing from the latest report inside the range (absent if the periods saw no save).</summary>
    public static CashFlow Cash(JournalState state, string profile, LedgerRange range, WeekRules week)
    {
        var rows = (state.Ledger ?? []).Where(row => row.ClosingBalance.HasValue && Logbook.Shows(profile, row.Profile)).ToList();
        // The balance at an edge is each profile's latest closing balance before it, summed.
        long? StartingAt(Func<LedgerDay, bool> isIn)
        {
            // Day strings are compared ordinally, so the latest row is the last in string order.
            // The closing balances are already filtered to non-null, so the sum is null only when
            // no profile has a row before the edge.
            return rows.Where(isIn).GroupBy(row => row.Profile).Select(group => group.OrderBy(row => row.Day, StringComparer.Ordinal).Last().ClosingBalance)
            .Aggregate((long?)null, (sum, balance) => balance is { } b ? (sum ?? 0) + b : null);
        }
        // Only rows strictly before the start day count: the opening is the balance at the end of
        // the previous day. An open-start range has no opening.
        long? opening = range.Start is { } start ? StartingAt(row => string.CompareOrdinal(row.Day, Ledger.DayOf(start, week)) < 0) : null;
        // An open-ended range closes on the latest balance on record.
        long? closing = StartingAt(row => range.End is not { } end || string.CompareOrdinal(row.Day, Ledger.DayOf(end, week)) < 0);
        LedgerTotals totals = Totals(state, profile, range, week);
        // Outflows here are the charges the ledger records; any fuel estimate is not part of them.
        return new CashFlow(opening, closing, totals.Revenue, totals.Fines + totals.Tolls + totals.Crossings + totals.Penalties);
    }

    /// <summary>An estimated fuel cost: the litres at the configured price per litre (a setting, never a saved fact); zero when either is unset.</summary>
    public static long FuelEstimate(double litres, FuelRules fuel)
    {
        return fuel.EstimatedPricePerLitre > 0 && litres > 0
            ? (long)Math.Round(litres * fuel.EstimatedPricePerLitre, MidpointRounding.AwayFromZero)
            : 0;
    }

    /// <summary>A charges distribution with a fuel estimate's line added (unchanged when there is no estimate).</summary>
    public static IReadOnlyList<Share> WithFuelEstimate(IReadOnlyList<Share> charges, long estimate)
    {
        // Percentages are recomputed across all lines, so every existing share shrinks once fuel
        // is added. The fuel line carries a count of 0.
        return estimate > 0 ? Shares(charges.Select(share => (share.Key, share.Amount, share.Count)).Append((FuelKey, estimate, 0)).ToList()) : charges;
    }

    /// <summary>A loan account's projected balances over the coming days, today first (each line the balance after that many days): each day every loan accrues its daily rate and is reduced by its daily payment, never past zero; a single zero line when there is no loan on file.</summary>
    public static IReadOnlyList<long> LoanBalances(IReadOnlyList<SaveLoan> loans, int maxDays = 400)
    {
        double[] open = loans.Select(loan => (double)Math.Max(0, loan.Remaining)).ToArray();
        var balances = new List<long> { (long)Math.Round(open.Sum(), MidpointRounding.AwayFromZero) };
        // Stops early once every loan is at or under half a unit, so the list can be shorter than
        // maxDays + 1.
        for (int day = 1; day <= maxDays && open.Any(amount => amount > .5); day++)
        {
            // One day per loan: interest at its daily rate, then the day's payment.
            for (int index = 0; index < loans.Count; index++)
            {
                // A loan with no reported payment is assumed to clear its whole balance in one
                // day.
                long daily = loans[index].DailyPayment ?? (long)Math.Ceiling(open[index]);
                // A balance at or under half a unit is treated as settled, matching the loop's
                // stop condition.
                open[index] = open[index] <= .5 ? 0 : Math.Max(0, open[index] * (1 + loans[index].DailyRate) - daily);
            }
            balances.Add((long)Math.Round(open.Sum(), MidpointRounding.AwayFromZero));
        }
        return balances;
    }

    /// <summary>Repaid debt as a share of what was borrowed — 0..1, 0 when the loan is untouched.</summary>
    public static double RepaidFraction(SaveLoan loan)
    {
        // The share is clamped, so a balance grown above the original by interest reads as 0
        // rather than a negative share.
        return loan.Original > 0
            ? Math.Clamp((double)(loan.Original - loan.Remaining) / loan.Original, 0, 1)
            : 0;
    }

    /// <summary>Today's total repayment — null without a loan, or when one still shows no payment from a fresh save: guessing one from the outstanding balance would publish a number the profile never reported.</summary>
    public static long? DailyPaymentsTotal(IReadOnlyList<SaveLoan> loans)
    {
        // A single loan with no payment on record makes the whole total null, not a partial sum.
        return loans.Count > 0 && !loans.Any(loan => loan.DailyPayment is null) ? loans.Sum(loan => loan.DailyPayment!.Value) : null;
    }

    /// <summary>Each loan's ending, soonest first (loans with no payment are left out — their ending is unknowable).</summary>
    public static IReadOnlyList<LoanEnd> LoanEnds(IReadOnlyList<SaveLoan> loans)
    {
        var ends = new List<LoanEnd>();
        ends.AddRange(loans.Where(loan => loan.DailyPayment is > 0)
            .Select(loan => new LoanEnd(DaysLeft(loan)!.Value, loan.Original)).OrderBy(end => end.Day));
        return ends;
    }

    /// <summary>Days until one loan is repaid at its own payment: simulated day by day with future interest until the remaining balance crosses half a unit — null when there is no payment to measure by.</summary>
    public static int? DaysLeft(SaveLoan loan, int maxDays = 2000)
    {
        if (loan.DailyPayment is not > 0)
        {
            return null;
        }
        long daily = loan.DailyPayment.Value;
        double outstanding = Math.Max(0, loan.Remaining);
        int days = 0;
        while (outstanding > .5 && days < maxDays)
        {
            outstanding = Math.Max(0, outstanding * (1 + loan.DailyRate) - daily);
            days++;
        }
        return days;
    }

    /// <summary>Percentages of a total that always sum to exactly 100 (largest remainders over the whole-percent floors).</summary>
    public static int[] Percentages(IReadOnlyList<long> amounts)
    {
        long total = amounts.Where(amount => amount > 0).Sum();
        // With nothing positive there is nothing to divide by, so every share is zero rather than
        // summing to 100.
        if (total <= 0)
        {
            return new int[amounts.Count];
        }
        // Negative amounts count as zero, so they never take a point from the others.
        double[] exact = amounts.Select(amount => Math.Max(0L, amount) * 100.0 / total).ToArray();
        var whole = exact.Select(value => (int)Math.Floor(value)).ToArray();
        int deficit = 100 - whole.Sum();
        // Hands the points the floors lost to the largest fractional parts, ties to the earlier
        // index. For 1, 1, 1 the exact shares are 33.33 each, the floors 33 each and the deficit
        // 1, so the result is 34, 33, 33.
        foreach (int index in exact.Select((value, index) => (value - whole[index], index))
                     .OrderByDescending(item => item.Item1).ThenBy(item => item.index).Take(deficit).Select(item => item.index))
        {
            whole[index]++;
        }
        return whole;
    }

    /// <summary>Turns raw magnitudes into shares of their own total, in the given order (used for both cost categories and fine offences).</summary>
    static IReadOnlyList<Share> Shares(IReadOnlyList<(string Key, long Amount, int Count)> lines)
    {
        long total = lines.Sum(line => Math.Max(0L, line.Amount));
        int[] percents = Percentages(lines.Select(line => line.Amount).ToArray());
        return lines.Select((line, index) => new Share(line.Key, line.Amount,
            total > 0 ? (double)line.Amount / total : 0, percents[index], line.Count)).ToList();
    }
}
