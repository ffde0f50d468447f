namespace EvsaNex.Core.Community.Rankings;

/// <summary>
/// The same axis <see cref="Game.DrivingPreset"/> names on the game side, with its own name rather
/// than a reference.
/// </summary>
public enum Experience
{
	/// <summary>Arcade.</summary>
	Arcade,

	/// <summary>Normal.</summary>
	Normal,

	/// <summary>Semi realistic.</summary>
	Semi,

	/// <summary>Realistic.</summary>
	Realistic,
}
