namespace EvsaNex.Core.Graphics;

/// <summary>The GPU generation a card belongs to.</summary>
public enum GpuFamily
{
	/// <summary>GTX 10-16.</summary>
	Gtx10To16,

	/// <summary>RTX 20-30.</summary>
	Rtx20To30,

	/// <summary>RTX 40-50.</summary>
	Rtx40To50,

	/// <summary>RX 5000.</summary>
	Rx5000,

	/// <summary>RX 6000-7000.</summary>
	Rx6000To7000,

	/// <summary>RX 9000.</summary>
	Rx9000,

	/// <summary>Intel Arc.</summary>
	Arc,

	/// <summary>Older than every listed generation.</summary>
	Older,
}
