namespace EvsaNex.Core.Community.Cards;

/// <summary>The driver's standing on the public site: the category, the verification flag, the
///  permit, the logbook share (null until one exists), and the ranks on the weekly and the
///  monthly boards.</summary>
public sealed record DriverStanding(
    string Category,
    bool Verified,
    string Permit,
    string? Logbook,
    IReadOnlyList<PeriodRank> Week,
    IReadOnlyList<PeriodRank> Month);

/// <summary>One driver's rank on one board of a period, with the board's own value.</summary>
public sealed record PeriodRank(string Board, int Rank, decimal Value);

/// <summary>The driver's place on the board of a season, per category.</summary>
public sealed record DriverSeasonPlace(string Season, string Category, bool Verified, int Place);
