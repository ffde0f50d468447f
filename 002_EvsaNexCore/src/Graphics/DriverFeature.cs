namespace EvsaNex.Core.Graphics;

/// <summary>The driver-level feature a card's vendor offers.</summary>
public enum DriverFeature
{
	/// <summary>AMD Fluid Motion Frames.</summary>
	Afmf,

	/// <summary>Radeon Super Resolution.</summary>
	Rsr,

	/// <summary>NVIDIA Smooth Motion.</summary>
	SmoothMotion,

	/// <summary>NVIDIA Image Scaling.</summary>
	Nis,

	/// <summary>Intel: no driver feature.</summary>
	IntelNone,

	/// <summary>The card is not known.</summary>
	UnknownCard,
}
