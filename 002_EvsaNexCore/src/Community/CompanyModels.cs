using System.Text.Json.Serialization;

namespace EvsaNex.Core.Community;

/// <summary>Public view of one company row.</summary>
public sealed record CompanySummary(
    long Id,
    string Name,
    string Tag,
    int Members,
    int MaxMembers,
    DateTimeOffset CreatedAt,
    bool IsInactive = false,
    [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] string? Colour = null,
    [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] string? Emblem = null);

/// <summary>Full view of one company.</summary>
public sealed partial record CompanyView(
    long Id,
    string Name,
    string Tag,
    string CreatorPublicId,
    DateTimeOffset CreatedAt,
    int MaxMembers,
    IReadOnlyList<CompanyMemberView> Members,
    IReadOnlyList<InvitationView> PendingInvitations,
    IReadOnlyList<JoinRequestView>? PendingRequests = null,
    bool ManagerInactive = false,
    [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] string? Colour = null,
    [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] string? Emblem = null,
    [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] bool? RenameRequired = null,
    [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] int? MaxDeputies = null);

/// <summary>One join request to a company.</summary>
public sealed record JoinRequestView(
    long Id,
    long CompanyId,
    string CompanyName,
    string CompanyTag,
    string PublicId,
    string DisplayName,
    string? Message,
    string Status,
    DateTimeOffset CreatedAt,
    DateTimeOffset ExpiresAt);
