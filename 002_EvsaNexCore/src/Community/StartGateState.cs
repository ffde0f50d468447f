namespace EvsaNex.Core.Community;

/// <summary>The state of the start gate as the home button shows it.</summary>
public enum StartGateState
{
	/// <summary>Driving is allowed.</summary>
	Open,

	/// <summary>The check is in flight; the button holds its place until the answer comes.</summary>
	Checking,

	/// <summary>Driving is not allowed, and the button says this and points at who to ask.</summary>
	Blocked,

	/// <summary>
	/// The API did not answer: driving goes ahead, but the driver is told, once, that the check could
	/// not be made this time around.
	/// </summary>
	OpenOffline,

	/// <summary>
	/// This version of the app is behind what the server asks for: the driver is told once, and
	/// driving goes ahead untouched.
	/// </summary>
	OpenNeedsUpdate,
}
