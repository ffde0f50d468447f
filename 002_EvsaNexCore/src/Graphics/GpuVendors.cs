/*
 * Maps PCI vendor IDs to GPU vendors and their display names, and picks the main adapter by
 * preferring a discrete AMD or NVIDIA card and then the most dedicated memory.
 */
namespace EvsaNex.Core.Graphics;

public static class GpuVendors
{
    public const uint AmdPciId = 0x1002;
    public const uint AmdCpuPciId = 0x1022;
    public const uint NvidiaPciId = 0x10DE;
    public const uint IntelPciId = 0x8086;

    /// <summary>
    /// Both AMD IDs give Amd, and any unlisted ID gives Other.
    /// </summary>
    public static GpuVendor FromPciId(uint vendorId) => vendorId switch
    {
        AmdPciId or AmdCpuPciId => GpuVendor.Amd,
        NvidiaPciId => GpuVendor.Nvidia,
        IntelPciId => GpuVendor.Intel,
        _ => GpuVendor.Other,
    };

    /// <summary>
    /// Other, or any unlisted vendor, shows as "?".
    /// </summary>
    public static string Name(GpuVendor vendor) => vendor switch
    {
        GpuVendor.Amd => "AMD",
        GpuVendor.Nvidia => "NVIDIA",
        GpuVendor.Intel => "Intel",
        _ => "?",
    };

    /// <summary>An AMD or NVIDIA card first, then the one with the most dedicated memory.</summary>
    public static GpuInfo? Main(IEnumerable<GpuInfo> adapters)
        => adapters
            .OrderByDescending(gpu => gpu.Vendor is GpuVendor.Amd or GpuVendor.Nvidia)
            .ThenByDescending(gpu => gpu.DedicatedMemoryMb)
            .FirstOrDefault();
}
