/*
 * Holds one company snapshot, whose derived totals sum each loan's remaining amount and count the
 * garages marked owned.
 */
using System.Linq;

namespace EvsaNex.Core.Saves;

public sealed record CompanySnapshot(DateTimeOffset At, string Profile, int? Trucks, int? Trailers, IReadOnlyList<SaveGarage> Garages, IReadOnlyList<SaveLoan> Loans, IReadOnlyList<SaveDriver> Drivers)
{
    public long LoansRemaining => Loans.Sum(loan => loan.Remaining);

    public int OwnedGarages => Garages.Count(garage => garage.IsOwned);
}
