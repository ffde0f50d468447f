namespace EvsaNex.Core.Graphics;

/// <summary>What one pass of the game-log watch decided, for the caller to act on.</summary>
public enum Dx12WatchOutcome
{
	/// <summary>Neither line's deciding run has been logged yet.</summary>
	Waiting,

	/// <summary>Both lines in one run: the switch held.</summary>
	Started,

	/// <summary>A fatal error, an early exit, or nothing at all despite the attempt being on: the caller restarts under dx11.</summary>
	Failed,

	/// <summary>A launch option overrode the renderer this watch tried.</summary>
	LaunchOptionOverride,

	/// <summary>The platform has no way to know, or ATS has not logged a boot since this attempt began.</summary>
	Expired,
}
