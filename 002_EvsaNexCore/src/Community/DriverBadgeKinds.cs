namespace EvsaNex.Core.Community;

/// <summary>Known badge keys. The server sends the display strings; these compare the key only.</summary>
public static class DriverBadgeKinds
{
	/// <summary>Company manager marker rendered before the name.</summary>
	public const string Manager = "manager";

	/// <summary>Clean-streak award.</summary>
	public const string CleanStreak = "clean_streak";

	/// <summary>Monthly top-three podium badge.</summary>
	public const string TopThree = "top3";

	/// <summary>Past-month deliveries category badge.</summary>
	public const string Deliveries = "deliveries";

	/// <summary>Past-month distance category badge.</summary>
	public const string Distance = "distance";

	/// <summary>Past-month best-habits category badge.</summary>
	public const string BestHabits = "best_habits";

	/// <summary>Past-month top earners badge.</summary>
	public const string TopEarners = "top_earners";

	/// <summary>Total-distance awards.</summary>
	public const string TopDistance = "top_distance";

	/// <summary>One-trip awards.</summary>
	public const string LongestHauls = "longest_hauls";
}
