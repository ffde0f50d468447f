namespace EvsaNex.Core.Community.Rankings;

/// <summary>
/// The colour the card's border and the detail panel's emblem share, decided in one place.
/// </summary>
public enum BookState
{
	/// <summary>No rule decided it: no breach, no band.</summary>
	None,

	/// <summary>Green.</summary>
	Green,

	/// <summary>Orange.</summary>
	Orange,

	/// <summary>Red.</summary>
	Red,
}
