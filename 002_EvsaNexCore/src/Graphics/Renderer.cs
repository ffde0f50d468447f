namespace EvsaNex.Core.Graphics;

/// <summary>
/// The game's own rendering engine choice: DirectX 11, DirectX 12 and OpenGL.
/// </summary>
public enum Renderer
{
	/// <summary>The stock <c>dx11</c> setting.</summary>
	DirectX11,

	/// <summary>The <c>dx12</c> setting.</summary>
	DirectX12,

	/// <summary>The <c>gl</c> setting.</summary>
	OpenGl,
}
