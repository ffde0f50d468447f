using System.Text.Json.Serialization;

namespace EvsaNex.Core.Community;

/// <summary>The only things a staff endpoint takes (spec §2.3).</summary>
public sealed record StaffReasonRequest([property: JsonPropertyName("reason")] string Reason);
