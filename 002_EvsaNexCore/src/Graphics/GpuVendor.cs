namespace EvsaNex.Core.Graphics;

/// <summary>
/// Who makes the GPU, by the PCI vendor id DXGI reports - 0x10DE NVIDIA, 0x1002 AMD, 0x8086 Intel.
/// </summary>
public enum GpuVendor
{
	/// <summary>Advanced Micro Devices - 0x1002.</summary>
	Amd,

	/// <summary>NVIDIA Corporation - 0x10DE.</summary>
	Nvidia,

	/// <summary>Intel Corporation - 0x8086.</summary>
	Intel,

	/// <summary>Any other vendor id.</summary>
	Other,
}
