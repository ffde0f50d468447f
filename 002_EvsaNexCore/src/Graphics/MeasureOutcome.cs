namespace EvsaNex.Core.Graphics;

/// <summary>How a frame-rate measurement ended.</summary>
public enum MeasureOutcome
{
	/// <summary>Measured.</summary>
	Ok,

	/// <summary>The capture was not allowed.</summary>
	AccessDenied,

	/// <summary>No frames were captured.</summary>
	NoFrames,

	/// <summary>The capture failed.</summary>
	Failed,

	/// <summary>The measurement was cancelled.</summary>
	Cancelled,
}
