namespace EvsaNex.Core.Community;

/// <summary>The states of a prize held back for staff review.</summary>
public static class RewardReview
{
	/// <summary>Held for review.</summary>
	public const string Held = "held";

	/// <summary>The staff team gave it by hand.</summary>
	public const string Approved = "approved";

	/// <summary>Resolved without a prize.</summary>
	public const string Void = "void";
}
