namespace EvsaNex.Core.Journal;

/// <summary>
///     The ledger days of one period, summed: what came in, what went out, and the work behind
///     it.
/// </summary>
public sealed record LedgerTotals(
    int Deliveries,
    int Cancelled,
    double DistanceKm,
    double Tonnes,
    long Revenue,
    long Fines,
    long Tolls,
    long Crossings,
    long Penalties,
    long OtherIncome,
    long OtherExpenses,
    double RefuelLitres)
{
    /// <summary>Everything that came in: deliveries and the other income read off the save.</summary>
    public long Income => Revenue + OtherIncome;

    /// <summary>Everything that went out, every expense kind together.</summary>
    public long Expenses => Fines + Tolls + Crossings + Penalties + OtherExpenses;

    /// <summary>Income less expenses.</summary>
    public long Net => Income - Expenses;

    /// <summary>Delivery revenue per kilometre delivered; null without a kilometre.</summary>
    public double? RevenuePerKm => DistanceKm > 0 ? Revenue / DistanceKm : null;

    /// <summary>Whether the period saw nothing at all.</summary>
    public bool IsEmpty => Deliveries == 0 && Cancelled == 0 && DistanceKm == 0 && Tonnes == 0
        && Income == 0 && Expenses == 0 && RefuelLitres == 0;

    /// <summary>The amount of one expense kind.</summary>
    public long Expense(ExpenseKind kind) => kind switch
    {
        ExpenseKind.Fines => Fines,
        ExpenseKind.Tolls => Tolls,
        ExpenseKind.Crossings => Crossings,
        ExpenseKind.Penalties => Penalties,
        _ => OtherExpenses,
    };

    /// <summary>The rows summed; no rows give all zeros.</summary>
    public static LedgerTotals Sum(IEnumerable<LedgerDay> rows)
    {
        var sum = new LedgerDay();
        foreach (LedgerDay row in rows)
        {
            sum.Add(row);
        }

        return new LedgerTotals(sum.Deliveries, sum.Cancelled, sum.DistanceKm, sum.Tonnes, sum.Revenue,
            sum.Fines, sum.Tolls, sum.Crossings, sum.Penalties, sum.OtherIncome, sum.OtherExpenses,
            sum.RefuelLitres);
    }
}
