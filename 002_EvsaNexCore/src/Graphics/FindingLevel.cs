namespace EvsaNex.Core.Graphics;

/// <summary>How sure the advice is that acting on it helps the player.</summary>
public enum FindingLevel
{
	/// <summary>Nothing to do: something is already as it should be.</summary>
	Ok,

	/// <summary>A fact worth knowing, not a problem.</summary>
	Info,

	/// <summary>Worth a look, not a certainty on its own.</summary>
	Warning,

	/// <summary>A visible problem.</summary>
	Problem,
}
