namespace EvsaNex.Core.Community;

/// <summary>The states a scheduled event moves through in the community channel.</summary>
public static class EventPhases
{
	/// <summary>Announced ahead of the departure.</summary>
	public const string Announce = "announce";

	/// <summary>The departure word going out.</summary>
	public const string Live = "live";

	/// <summary>The final-approach word.</summary>
	public const string Closing = "closing";

	/// <summary>The departure window closed.</summary>
	public const string Final = "final";
}
