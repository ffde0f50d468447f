namespace EvsaNex.Core.Community.Rankings;

/// <summary>
/// Where the main profile leaves the permit row, decided in one place.
/// </summary>
public static class MainProfileStates
{
	/// <summary>No journal on the main profile: the row says to start one.</summary>
	public const string None = "none";

	/// <summary>Recognised and waiting: the row holds until the figures are real.</summary>
	public const string Waiting = "waiting";

	/// <summary>Counted: the rows describe the main profile's journal.</summary>
	public const string Counts = "counts";
}
