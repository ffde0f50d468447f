namespace EvsaNex.Core.Community;

/// <summary>One company on the company boards &mdash; its book totals <i>and</i> how much of that book went wrong.</summary>
/// <remarks>
/// A driver needs two rows to rank on fairly: the headline number (<see cref="BoardEntry.Jobs"/>, <see cref="BoardEntry.DistanceKm"/>, <see cref="BoardEntry.Revenue"/>)
/// and the offences caught while that number was being earned. A company is no different.
/// </remarks>
/// <param name="CompanyId">The community-wide company id.</param>
/// <param name="Name">The company's display name.</param>
/// <param name="Tag">The company's short tag.</param>
/// <param name="Members">Distinct drivers with at least one row in the window.</param>
/// <param name="Deliveries">Deliveries the window saw for this company, summed across every member.</param>
/// <param name="DistanceKm">Kilometres logged on those deliveries.</param>
/// <param name="Revenue">Money those deliveries were worth.</param>
/// <param name="Offences">All graded offences by this company's drivers over the window.</param>
/// <param name="PointsLost">Points set against those offences &mdash; the <i>penalty</i>, not the severity.</param>
/// <param name="OffencesPer1000Km">
/// Offences per 1000 km &mdash; the figure that lets a small company rank fairly against a large one, which the raw counts above cannot.
/// </param>
public sealed record CompanyBoardEntry(
	long CompanyId,
	string Name,
	string Tag,
	int Members,
	int Deliveries,
	double DistanceKm,
	long Revenue,
	int Offences,
	int PointsLost,
	double OffencesPer1000Km);
