namespace EvsaNex.Core.Graphics;

/// <summary>Which step list applies to the card.</summary>
public enum UpscalingPath
{
	/// <summary>AMD.</summary>
	Amd,

	/// <summary>NVIDIA RTX.</summary>
	NvidiaRtx,

	/// <summary>NVIDIA GTX: no DLSS.</summary>
	NvidiaGtx,

	/// <summary>Intel Arc.</summary>
	Intel,
}
