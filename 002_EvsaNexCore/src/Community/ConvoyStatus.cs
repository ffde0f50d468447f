namespace EvsaNex.Core.Community;

/// <summary>
/// A convoy's state as the website owns it: the values the API accepts, named once rather than
/// matched as strings at every call site.
/// </summary>
public static class ConvoyStatus
{
	/// <summary>Announced, not yet under way.</summary>
	public const string Scheduled = "scheduled";

	/// <summary>Planned.</summary>
	public const string Planned = "planned";

	/// <summary>Called off.</summary>
	public const string Cancelled = "cancelled";
}
