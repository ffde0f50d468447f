namespace EvsaNex.Core.Community;

/// <summary>
/// The start gate's steps toward the contribution system, in the order they are checked: Steam,
/// Discord, terms.
/// </summary>
public enum StartGateStep
{
	/// <summary>The Steam session on this machine.</summary>
	Steam,

	/// <summary>The Steam to Discord bridge.</summary>
	Discord,

	/// <summary>The accepted terms version.</summary>
	Terms,
}
