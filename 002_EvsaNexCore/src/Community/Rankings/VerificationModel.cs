/*
 * Immutable records with value equality that carry delivery figures, per-day driven distance, and
 * verification failures or findings.
 */
using System;

namespace EvsaNex.Core.Community.Rankings;

/// <summary>
/// OfferedIncome, PlannedKm and Xp are nullable, so a missing value stays distinct from zero.
/// </summary>
public sealed record VerifiedDelivery(
    string Id,
    DateTimeOffset At,
    DateOnly Day,
    double DistanceKm,
    long Revenue,
    long? OfferedIncome,
    int? PlannedKm,
    long? Xp);

public sealed record DrivenDay(DateOnly Day,double DrivenKm);

public sealed record VerificationFailure(
    string Reason,
    DateTimeOffset At,
    string? DeliveryId,
    string? Detail = null);

public sealed record VerificationFinding(string Reason, string Detail);
