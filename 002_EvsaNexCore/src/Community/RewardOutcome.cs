namespace EvsaNex.Core.Community;

/// <summary>
/// The draw's result as the site stores it: a prize, a loss, or a stock of zero.
/// </summary>
public static class RewardOutcome
{
	/// <summary>Won: a prize for this delivery.</summary>
	public const string Win = "win";

	/// <summary>Lost.</summary>
	public const string Lose = "lose";

	/// <summary>The stock was at zero: the delivery still completes.</summary>
	public const string NoStock = "no_stock";
}
