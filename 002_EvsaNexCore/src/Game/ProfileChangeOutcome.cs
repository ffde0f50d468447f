namespace EvsaNex.Core.Game;

/// <summary>
/// What a profile change reports back.
/// </summary>
public enum ProfileChangeOutcome
{
	/// <summary>The switch ran.</summary>
	Applied,

	/// <summary>Already in place: nothing to do at all.</summary>
	AlreadyInPlace,

	/// <summary>The game is open: nothing was written, the change is pending.</summary>
	Pending,
}
