namespace EvsaNex.Core.Community.Rankings;

/// <summary>The permit badge keys the API sends.</summary>
public static class PermitBadges
{
	/// <summary>The permit is held.</summary>
	public const string Held = "ok";

	/// <summary>The permit is suspended.</summary>
	public const string Suspended = "suspended";
}
