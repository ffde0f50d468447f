namespace EvsaNex.Core.Game;

/// <summary>Where a game setting lives.</summary>
public enum SettingScope
{
	/// <summary>In the profile.</summary>
	Profile,

	/// <summary>In the global configuration.</summary>
	Global,

	/// <summary>In the local configuration.</summary>
	Local,
}
