namespace EvsaNex.Core.Graphics;

/// <summary>The five modes an upscaling control turns through, in its own order.</summary>
public enum UpscaleMode
{
	/// <summary>Render the most pixels: the most natural picture, the least extra speed.</summary>
	Quality,

	/// <summary>Between quality and performance.</summary>
	Balanced,

	/// <summary>Render fewer pixels: more frames per second.</summary>
	Performance,

	/// <summary>Render the fewest pixels.</summary>
	UltraPerformance,

	/// <summary>Render at native resolution: no real speedup, and no scaling ratio either.</summary>
	Dlaa,
}
