namespace EvsaNex.Core.Game;

/// <summary>
/// What writing one variable to <c>config_local.cfg</c> did.
/// </summary>
public enum CvarEditKind
{
	/// <summary>Already set: nothing written.</summary>
	AlreadySet,

	/// <summary>A live line for that variable held another value and was rewritten on its own line.</summary>
	Replaced,

	/// <summary>No live line for that variable existed and one was appended.</summary>
	Appended,
}
