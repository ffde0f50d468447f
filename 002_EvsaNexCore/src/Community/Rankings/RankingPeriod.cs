namespace EvsaNex.Core.Community.Rankings;

/// <summary>The window a ranking covers.</summary>
public enum RankingPeriod
{
	/// <summary>The current week.</summary>
	Week,

	/// <summary>The current month.</summary>
	Month,

	/// <summary>The previous period.</summary>
	Past,
}
