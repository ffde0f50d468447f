namespace EvsaNex.Core.Graphics;

/// <summary>
/// The name matches in any case. The NVIDIA sample has no vendor version, so its display version
/// comes from NvidiaVersion: "581.15".
/// </summary>
public static class SampleGpus
{
    /// A sample adapter of the named vendor; null for any other name.
    public static GpuInfo? Parse(string? kind) => kind?.ToLowerInvariant() switch
    {
        "amd" => new GpuInfo(GpuVendor.Amd, "AMD Radeon RX 9070 XT", "32.0.21025.10016", "25.9.1", 16304),
        "nvidia" => new GpuInfo(GpuVendor.Nvidia, "NVIDIA GeForce RTX 4070", "32.0.15.8115", DedicatedMemoryMb: 12282),
        "intel" => new GpuInfo(GpuVendor.Intel, "Intel(R) Arc(TM) B580 Graphics", "32.0.101.8136", DedicatedMemoryMb: 12216),
        _ => null,
    };
}
