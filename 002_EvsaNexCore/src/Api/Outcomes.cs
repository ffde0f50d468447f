/*
 * Defines immutable API report records: journal offences, delivery and offence listings, permit
 * state with its offences on record, and report totals paired with that permit.
 */
using EvsaNex.Core.Journal;

namespace EvsaNex.Core.Api;

public sealed record OffenceReport(string Id, DateTimeOffset At, string Type, string Detail)
{
    /// <summary>
    /// Copies the four fields one to one.
    /// </summary>
    public static OffenceReport From(Offence offence) =>
        new(offence.Id, offence.At, offence.Type, offence.Detail);
}

public sealed record JournalReport(
    IReadOnlyList<DeliveryReport> Deliveries,
    IReadOnlyList<OffenceReport> Offences);

public sealed record ApiOffence(
    string Type,
    string Label,
    int Points,
    long Fine,
    DateTimeOffset At,
    string Detail,
    long? FineMax = null,
    DateTimeOffset? ExpiresAt = null);

public sealed record ApiPermit(
    int Points,
    int MaxPoints,
    bool Suspended,
    IReadOnlyList<ApiOffence> OnRecord,
    int? Held = null,
    bool? Inactive = null,
    DateTimeOffset? SuspendedUntil = null);

public sealed record ReportResult(
    int Deliveries,
    int Offences,
    int Refused,
    ApiPermit Permit);
