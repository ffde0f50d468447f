namespace EvsaNex.Core.Graphics;

/// <summary>Which renderer gave the higher frame rate in a measurement.</summary>
public enum FpsWinner
{
	/// <summary>No clear difference.</summary>
	Tie,

	/// <summary>DirectX 11 was faster.</summary>
	DirectX11,

	/// <summary>DirectX 12 was faster.</summary>
	DirectX12,
}
