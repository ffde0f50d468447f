namespace EvsaNex.Core.Crash;

/// <summary>
/// What to do about a crash, and nothing else.
/// </summary>
public enum RenderFailureAction
{
	/// <summary>Not a render failure: nothing to do here.</summary>
	NotRenderFailure,

	/// <summary>The game was already shutting down: whatever failed on its way out is not acted on.</summary>
	IgnoreAfterShutdown,

	/// <summary>One more launch under a fallback renderer.</summary>
	RestartInSoftwareRendering,

	/// <summary>The cause is not one a rendering setting will answer.</summary>
	NotRecoverable,
}
