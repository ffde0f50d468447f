using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace EvsaNex.Core.Community.Cards;

/// <summary>A driver's single best delivery.</summary>
public sealed record DriverBestDelivery(
  double DistanceKm,
  string From,
  string To,
  string Cargo,
  long Revenue);

/// <summary>Company card payload: identity, roster, totals per period,
/// rankings and recent weeks.</summary>
public sealed record CompanyCard(
  long Id,
  string Name,
  string Tag,
  System.DateTimeOffset CreatedAt,
  int Members,
  IReadOnlyList<CompanyCardDriver> Drivers,
  CompanyTotals Week,
  CompanyTotals Month,
  CompanyTotals AllTime,
  IReadOnlyList<DriverRank> Ranks,
  IReadOnlyList<DriverWeek> RecentWeeks);

/// <summary>The card's own driver roster.</summary>
public sealed record CompanyCardDriver(
  string PublicId,
  string Name,
  bool IsManager,
  /// Optional classification; omitted from JSON when null.
  [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
  string? Category = null);

/// <summary>Whole-card totals bucket. Week / Month / AllTime share
/// the same shape.</summary>
public sealed record CompanyTotals(
  int Deliveries,
  double DistanceKm,
  long Revenue,
  int Offences,
  double? RevenuePerKm);
