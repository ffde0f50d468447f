using System;
using System.Collections.Generic;

namespace EvsaNex.Core.Community;

/// <summary>
/// A computed view of the community leaderboards' leaders and laggards &mdash; best and worst drivers by offences per 1000 km,
/// plus the boards for earnings, distance and longest hauls, and the company boards.
/// </summary>
/// <param name="Week">The window this board was computed over.</param>
/// <param name="GeneratedAt">When it was computed.</param>
/// <param name="BestHabits">Top drivers by offences per 1000 km.</param>
/// <param name="WorstHabits">Bottom drivers by the same.</param>
/// <param name="TopEarners">Top drivers by <see cref="BoardEntry.Revenue"/>.</param>
/// <param name="TopDistance">Top drivers by <see cref="BoardEntry.DistanceKm"/>.</param>
/// <param name="LongestHauls">Top drivers by longest hauls.</param>
/// <param name="CompanyBestHabits">Companies by offences per 1000 km.</param>
/// <param name="CompanyTopEarners">Companies by money.</param>
/// <param name="CompanyTopDistance">Companies by kilometres.</param>
public sealed record CommunityLeaderboard(
	string Week,
	DateTimeOffset GeneratedAt,
	IReadOnlyList<BoardEntry> BestHabits,
	IReadOnlyList<BoardEntry> WorstHabits,
	IReadOnlyList<BoardEntry> TopEarners,
	IReadOnlyList<BoardEntry> TopDistance,
	IReadOnlyList<BoardEntry> LongestHauls,
	IReadOnlyList<CompanyBoardEntry> CompanyBestHabits,
	IReadOnlyList<CompanyBoardEntry> CompanyTopEarners,
	IReadOnlyList<CompanyBoardEntry> CompanyTopDistance);
