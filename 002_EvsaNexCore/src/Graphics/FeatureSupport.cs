namespace EvsaNex.Core.Graphics;

/// <summary>What the probe (or the fixed build facts when no probe exists) says about a feature.</summary>
public enum FeatureSupport
{
	/// <summary>Supported.</summary>
	Yes,

	/// <summary>Not supported.</summary>
	No,

	/// <summary>The adapter could not be read, or the feature is decided by the game rather than the graphics stack: nothing said either way.</summary>
	Unknown,
}
