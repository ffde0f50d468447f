namespace EvsaNex.Core.Game;

/// <summary>Where the game keeps a profile.</summary>
public enum ProfileStorage
{
	/// <summary>In the local Documents folder.</summary>
	Local,

	/// <summary>In Steam Cloud.</summary>
	SteamCloud,
}
