namespace EvsaNex.Core.Graphics;

/// <summary>What it gave up over, for the save-aside file's own name and for the next run to act on in code.</summary>
public enum Dx12FailureReason
{
	/// <summary>The renderer reported an error.</summary>
	RendererError,

	/// <summary>The process exited early.</summary>
	EarlyExit,

	/// <summary>The switch was never logged at all.</summary>
	NotUsed,
}
