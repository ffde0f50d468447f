namespace EvsaNex.Core.Community;

using System.Text.Json.Serialization;
using EvsaNex.Core.Community.Cards;

/// <summary>
/// Driver card, with .NET <c>record</c> syntax, <c>PascalCase</c> properties,
/// <see cref="DateTimeOffset"/> dates, and
/// <see cref="JsonIgnoreCondition.WhenWritingNull"/> suppression for
/// optional fields.
/// </summary>
public sealed record DriverCard(
    string PublicId,
    string DisplayName,
    [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] DateTimeOffset? MemberSince,
    DriverCompany? Company,
    DriverPermit? Permit,
    DriverTotals Week,
    DriverTotals AllTime,
    IReadOnlyList<DriverBadge> Badges,
    DriverHabits? Habits = null,
    IReadOnlyList<DriverWeek>? RecentWeeks = null,
    IReadOnlyList<DriverRank>? Ranks = null,
    DriverTruck? Truck = null,
    [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] DriverStanding? Standing = null,
    [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] IReadOnlyList<DriverBestDelivery>? BestDeliveries = null,
    [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] bool? Minimal = null,
    [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] DriverTotals? Month = null,
    [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] IReadOnlyList<DriverSeasonPlace>? Seasons = null,
    [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] bool? Streamer = null);
