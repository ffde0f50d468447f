namespace EvsaNex.Core.Graphics;

/// <summary>How much of the panel this card reaches: everything, writing without the capture's measurement reach, or none of it.</summary>
public enum UpscalingAvailability
{
	/// <summary>The check and the write both apply.</summary>
	Available,

	/// <summary>The switch writes, but the capture's measurement does not start.</summary>
	Partial,

	/// <summary>None of it applies.</summary>
	Unavailable,
}
