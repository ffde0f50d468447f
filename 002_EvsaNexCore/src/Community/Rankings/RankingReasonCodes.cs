namespace EvsaNex.Core.Community.Rankings;

/// <summary>The codes the API gives for why a driver is not ranked.</summary>
public static class RankingReasonCodes
{
	/// <summary>Data sharing is off.</summary>
	public const string SharingOff = "sharing_off";

	/// <summary>No consent for the driving data.</summary>
	public const string DrivingConsent = "driving_consent";

	/// <summary>Fines are off.</summary>
	public const string FinesOff = "fines_off";

	/// <summary>The fines state is unknown.</summary>
	public const string FinesUnknown = "fines_unknown";

	/// <summary>The fines state is still being confirmed.</summary>
	public const string FinesWaiting = "fines_waiting";

	/// <summary>No main profile.</summary>
	public const string MainNone = "main_none";

	/// <summary>The main profile is still being confirmed.</summary>
	public const string MainWaiting = "main_waiting";
}
