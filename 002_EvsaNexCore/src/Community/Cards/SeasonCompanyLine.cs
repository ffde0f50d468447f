using System.Text.Json.Serialization;

namespace EvsaNex.Core.Community.Cards;

/// <summary>
/// A snapshot of season statistics for a single company.
/// </summary>
/// <param name="Place">1-based rank within the season's standing.</param>
/// <param name="CompanyId">Company identifier; null when it is not known.</param>
/// <param name="Name">Display name of the company.</param>
/// <param name="Tag">Short company tag; may be null when the company never set one.</param>
/// <param name="Colour">Colour associated with the company.</param>
/// <param name="Emblem">Emblem payload when the company has one; null otherwise.</param>
/// <param name="Members">Member count.</param>
/// <param name="Deliveries">Completed deliveries inside the season window.</param>
/// <param name="DistanceKm">Kilometres driven inside the season window.</param>
/// <param name="Revenue">Revenue inside the season window.</param>
/// <param name="Offences">Offences attributed to drivers in the company, inside the season window.</param>
/// <param name="OffencesPer1000Km">Offences per 1000 km driven.</param>
/// <param name="Disbanded">True when this row represents a company that has been disbanded.</param>
public sealed record SeasonCompanyLine(
    int Place,
    long? CompanyId,
    string? Name,
    string? Tag,
    string? Colour,
    string? Emblem,
    int Members,
    int Deliveries,
    double DistanceKm,
    long Revenue,
    int Offences,
    double OffencesPer1000Km,
    bool Disbanded = false);
