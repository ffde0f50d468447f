using EvsaNex.Core.Graphics;

namespace EvsaNex.App.Services;

/// <summary>A fixed graphics card, for the screenshots and the demos.</summary>
public sealed class SampleGpuDetector : IGpuDetector
{
    private readonly GpuInfo _gpu;

    /// <summary>
    /// Every call to Detect returns this same card.
    /// </summary>
    public SampleGpuDetector(GpuInfo gpu) => _gpu = gpu;

    public GpuInfo Detect() => _gpu;
}
