/*
 * Immutable record types that carry driver weekly totals, board ranks, badges, company member
 * listings and invitation details.
 */
using System.Text.Json.Serialization;

namespace EvsaNex.Core.Community;

public sealed record DriverWeek(string Week, int Deliveries, double DistanceKm, long Revenue);

public sealed record DriverRank(string Board, int Rank);

public sealed record DriverBadge(string Kind, long Value, string? Board = null);

/// <summary>
/// When Role is null, System.Text.Json leaves it out of the serialized output instead of writing
/// null. Callers may omit IsInactive and Role, which default to false and null.
/// </summary>
public sealed record CompanyMemberView(
    string PublicId,
    string DisplayName,
    DateTimeOffset JoinedAt,
    bool IsCreator,
    bool IsInactive = false,
    [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    string? Role = null);

public sealed record InvitationView(
    long Id,
    long CompanyId,
    string CompanyName,
    string CompanyTag,
    string FromDisplayName,
    string ToDisplayName,
    string Status,
    DateTimeOffset CreatedAt,
    DateTimeOffset ExpiresAt);
