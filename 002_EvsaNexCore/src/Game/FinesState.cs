namespace EvsaNex.Core.Game;

/// <summary>
/// The state the game files show for the collision/fines game rule. Tracked beside the driving
/// preset; never auto-applied.
/// </summary>
public enum FinesState
{
	/// <summary>The option is absent or a value this build does not know.</summary>
	Unknown,

	/// <summary>Fines on.</summary>
	On,

	/// <summary>Fines off.</summary>
	Off,
}
