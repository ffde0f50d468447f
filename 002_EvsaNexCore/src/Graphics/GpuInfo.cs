namespace EvsaNex.Core.Graphics;

/// <summary>
/// A DedicatedMemoryMb of zero ranks the adapter last within its tier in GpuVendors.Main.
/// </summary>
public sealed record GpuInfo(
    GpuVendor Vendor,
    string Model,
    string DriverVersion,
    /// The vendor's own version for the driver instead of the Windows one.
    string? VendorDriverVersion = null,
    long DedicatedMemoryMb = 0)
{
    /// What the screen shows: the vendor's own version when there is one, so that NVIDIA reads the
    /// same here as it does in its control panel.
    public string DisplayDriverVersion => VendorDriverVersion
        ?? (Vendor == GpuVendor.Nvidia ? GpuDrivers.NvidiaVersion(DriverVersion) : null)
        ?? DriverVersion;
}
