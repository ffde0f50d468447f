namespace EvsaNex.Core.Game;

/// <summary>
/// The state the text box's border speaks for the convoy size setting.
/// </summary>
public enum ConvoySizeState
{
	/// <summary>The configuration is missing.</summary>
	ConfigMissing,

	/// <summary>Absent from the file.</summary>
	NotSet,

	/// <summary>Set to something else deliberately, nothing to say.</summary>
	Different,

	/// <summary>As expected.</summary>
	Ok,
}
