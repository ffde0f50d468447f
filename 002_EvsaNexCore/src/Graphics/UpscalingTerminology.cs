namespace EvsaNex.Core.Graphics;

/// <summary>
/// The GPU families the upscaling page tells apart.
///
/// An NVIDIA GTX 10 (Pascal) card cannot take DLSS at all, so it gets FSR 3.1.
/// </summary>
public enum GpuFamily
{
    /// <summary>
    /// Radeon RX 9000: the only family expected on fsr31_12, which the driver can upgrade to FSR 4.
    /// </summary>
    Rx9000,
    /// <summary>RX 5000 and RX 6000/7000: FSR 3.1.</summary>
    Rx5000,
    Rx6000To7000,
    /// <summary>GTX 10 (Pascal) up to GTX 16: FSR 3.1.</summary>
    Gtx10To16,
    /// <summary>
    /// Intel Arc: expected on xess.
    /// </summary>
    Arc,
    /// <summary>
    /// Gets no expected OptiScaler backend, so any ini choice passes without warning.
    /// </summary>
    NvidiaRtx,
    /// <summary>
    /// Anything unrecognised: no backend is expected.
    /// </summary>
    Other,
}

/// <summary>How an add-on can be obtained.</summary>
public enum UpscalingAvailability
{
    Download,
    ManualUnzip,
    BundledWithOs,
    /// <summary>
    /// The card lacks the hardware the add-on needs.
    /// </summary>
    NoHardware,
    Unavailable,
}

/// <summary>One row of the compatibility table.</summary>
public sealed record UpscalingRow(
    GpuFamily Family,
    string Cards,
    UpscalingAvailability Availability,
    string What,
    string Why);

/// <summary>One mod shown on the page.</summary>
public sealed record UpscalingTool(
    string Id,
    string Name,
    string Author,
    string Licence,
    string OfficialPage,
    string ReleasePage,
    IReadOnlyList<string> Files);

/// <summary>A Snowy Moon preset matched to a GPU family.</summary>
public sealed record UpscalingPreset(GpuFamily Family, string File);

/// <summary>A link to a third-party tool.</summary>
public sealed record UpscalingLink(string Id, string Name, string Url);
