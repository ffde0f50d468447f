/*
 * Finds the machine's main graphics adapter from two sources. Detect first reads the display
 * driver entries from the registry, then enumerates hardware adapters through DXGI COM interfaces,
 * matching each to a driver entry by vendor and device id to borrow its driver and Radeon
 * versions. When DXGI yields no adapter, the driver entries alone form the list, with zero memory.
 * GpuVendors.Main picks the result from that list. The listed COM, loading and registry exceptions
 * are swallowed, leaving a partial or empty list instead of an exception.
 */
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using EvsaNex.Core.Graphics;

namespace EvsaNex.App.Services;

/// <summary>
/// The local graphics adapter, without touching the state of any application: the driver keys
/// (`RadeonSoftwareVersion` is Adrenalin's number) together with user-mode DXGI enumeration, which
/// skips software adapters. No GPU library or WMI query, so it runs on a clean Windows install.
/// </summary>
public sealed partial class WindowsGpuDetector : IGpuDetector
{
    /// <summary>
    /// Registry key under HKLM whose numbered subkeys each describe one installed display driver
    /// instance; ReadDriverKeys walks it.
    /// </summary>
    private const string DisplayClassKey = @"SYSTEM\CurrentControlSet\Control\Class\{4d36e968-e325-11ce-bfc1-08002be10318}";

    public GpuInfo Detect()
    {
        var drivers = ReadDriverKeys();
        // The driver entries are passed in so each DXGI adapter can take its version strings from
        // the registry.
        var adapters = ReadDxgiAdapters(drivers);

        // Reached when DXGI failed to load, threw, or reported only software adapters.
        if (adapters.Count == 0)
        {
            adapters = drivers
                .Select(driver => new GpuInfo(GpuVendors.FromPciId(driver.VendorId), driver.Name, driver.Version,
                    VendorVersion(driver), 0))
                .ToList();
        }

        return GpuVendors.Main(adapters);
    }

    /// <summary>
    /// Only AMD drivers get a vendor version, taken from RadeonSoftwareVersion; others get null.
    /// </summary>
    private static string? VendorVersion(DriverKey driver) =>
        GpuVendors.FromPciId(driver.VendorId) == GpuVendor.Amd ? driver.RadeonVersion : null;

    private static List<GpuInfo> ReadDxgiAdapters(IReadOnlyList<DriverKey> drivers)
    {
        var found = new List<GpuInfo>();
        IDXGIFactory1? factory = null;
        try
        {
            var factoryId = typeof(IDXGIFactory1).GUID;
            // A nonzero HRESULT is a failure; the finally block still runs and releases nothing,
            // since factory is null or set.
            if (CreateDXGIFactory1(ref factoryId, out factory) != 0 || factory is null)
            {
                return found;
            }

            // EnumAdapters1 returns nonzero once index passes the last adapter, which ends the
            // loop.
            for (uint index = 0; factory.EnumAdapters1(index, out var adapter) == 0; index++)
            {
                try
                {
                    // Adapters whose description can't be read, or that carry the software flag,
                    // are skipped.
                    if (adapter.GetDesc1(out var description) != 0 || (description.Flags & SoftwareAdapterFlag) != 0)
                    {
                        continue;
                    }

                    // Asking about IDXGIDevice makes DXGI report the user-mode driver version as a
                    // packed 64-bit value, which GpuDrivers.FromPacked turns into text.
                    var driverId = typeof(IDXGIDevice).GUID;
                    string? driverVersion = adapter.CheckInterfaceSupport(ref driverId, out var packed) == 0
                        ? GpuDrivers.FromPacked(packed)
                        : null;

                    // The first registry entry with the same vendor and device id wins, so two
                    // identical cards share one entry.
                    var match = drivers.FirstOrDefault(key =>
                        key.VendorId == description.VendorId && key.DeviceId == description.DeviceId);

                    // The registry version takes priority over the DXGI one; memory is converted
                    // from bytes to MiB, e.g. 8589934592 / 1048576 = 8192.
                    found.Add(new GpuInfo(
                        GpuVendors.FromPciId(description.VendorId),
                        description.Description.Trim(),
                        match?.Version ?? driverVersion,
                        match is null ? null : VendorVersion(match),
                        (long)(description.DedicatedVideoMemory / (nuint)1048576)));
                }
                finally
                {
                    // Runs even on continue, so every enumerated adapter is released.
                    Marshal.ReleaseComObject(adapter);
                }
            }
        }
        catch (Exception exception) when (exception is COMException or DllNotFoundException
            or EntryPointNotFoundException or InvalidCastException)
        {
        }
        finally
        {
            if (factory is not null)
            {
                Marshal.ReleaseComObject(factory);
            }
        }

        return found;
    }

    private static List<DriverKey> ReadDriverKeys()
    {
        var found = new List<DriverKey>();
        try
        {
            using var display = Registry.LocalMachine.OpenSubKey(DisplayClassKey);
            // Only all-digit subkey names (such as "0000") are adapter instances; a missing class
            // key yields an empty loop.
            foreach (var subKeyName in display?.GetSubKeyNames().Where(name => name.All(char.IsAsciiDigit)) ?? [])
            {
                try
                {
                    using var key = display!.OpenSubKey(subKeyName);
                    // Entries lacking either string value, or whose device id can't be parsed, are
                    // skipped.
                    if (key?.GetValue("MatchingDeviceId") is not string matchingDeviceId
                        || key.GetValue("DriverDesc") is not string name
                        || ParseIds(matchingDeviceId) is not { } ids)
                    {
                        continue;
                    }

                    // Both versions are optional and become null when absent or not stored as
                    // strings.
                    found.Add(new DriverKey(ids.VendorId, ids.DeviceId, name,
                        key.GetValue("DriverVersion") as string,
                        key.GetValue("RadeonSoftwareVersion") as string));
                }
                catch (Exception exception) when (exception is System.Security.SecurityException
                    or UnauthorizedAccessException or IOException)
                {
                }
            }
        }
        catch (Exception exception) when (exception is System.Security.SecurityException
            or UnauthorizedAccessException or IOException)
        {
        }

        return found;
    }

    /// <summary>
    /// Example: "pci\ven_1234&amp;dev_abcd" is uppercased, VEN_ is found at 4 and DEV_ at 13, and
    /// the four hex digits after each parse to (4660, 43981); the length checks ensure four
    /// characters follow each marker.
    /// </summary>
    internal static (uint VendorId, uint DeviceId)? ParseIds(string matchingDeviceId)
    {
        var value = matchingDeviceId.ToUpperInvariant();
        var venIndex = value.IndexOf("VEN_", StringComparison.Ordinal);
        var devIndex = value.IndexOf("DEV_", StringComparison.Ordinal);
        return venIndex >= 0 && devIndex >= 0
            && value.Length >= devIndex + 8
            && value.Length >= venIndex + 8
            && uint.TryParse(value.AsSpan(venIndex + 4, 4), System.Globalization.NumberStyles.HexNumber,
                null, out var vendorId)
            && uint.TryParse(value.AsSpan(devIndex + 4, 4), System.Globalization.NumberStyles.HexNumber,
                null, out var deviceId)
            ? (vendorId, deviceId)
            : null;
    }

    private sealed record DriverKey(uint VendorId, uint DeviceId, string Name, string? Version, string? RadeonVersion);

    /// <summary>DXGI_ADAPTER_DESC1.</summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct AdapterDescription1
    {
        /// <summary>
        /// An inline buffer of 128 UTF-16 characters; ReadDxgiAdapters trims the decoded text.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string Description;

        public uint VendorId;
        public uint DeviceId;
        public uint SubSysId;
        public uint Revision;
        /// <summary>
        /// nuint matches the native pointer-sized width of these fields, so the layout holds on
        /// both 32- and 64-bit processes.
        /// </summary>
        public nuint DedicatedVideoMemory;
        public nuint DedicatedSystemMemory;
        public nuint SharedSystemMemory;
        public uint LuidLow;
        public int LuidHigh;
        public uint Flags;
    }

    [ComImport]
    [Guid("29038f61-3839-4626-91fd-086879011a05")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IDXGIAdapter1
    {
        /// <summary>
        /// These uncalled placeholders fill vtable slots in declaration order so the two real
        /// methods land at the right offsets; reordering them would call the wrong function.
        /// </summary>
        void SetPrivateData();
        void SetPrivateDataInterface();
        void GetPrivateData();
        void GetParent();

        void EnumOutputs();
        void GetDesc();

        /// <summary>
        /// PreserveSig returns the HRESULT instead of throwing, so callers compare it with 0.
        /// </summary>
        [PreserveSig]
        int CheckInterfaceSupport(ref Guid interfaceName, out long userModeDriverVersion);

        [PreserveSig]
        int GetDesc1(out AdapterDescription1 description);
    }

    [ComImport]
    [Guid("770aae78-f26f-4dba-a829-253c83d1b387")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IDXGIFactory1
    {
        /// <summary>
        /// Placeholders again, keeping EnumAdapters1 at its vtable position after the IDXGIFactory
        /// methods.
        /// </summary>
        void SetPrivateData();
        void SetPrivateDataInterface();
        void GetPrivateData();
        void GetParent();

        void EnumAdapters();
        void MakeWindowAssociation();
        void GetWindowAssociation();

        void CreateSwapChain();
        void CreateSoftwareAdapter();

        [PreserveSig]
        int EnumAdapters1(uint index, [MarshalAs(UnmanagedType.Interface)] out IDXGIAdapter1? adapter);
    }

    /// <summary>
    /// A missing dxgi.dll or export surfaces as DllNotFoundException or
    /// EntryPointNotFoundException, both caught in ReadDxgiAdapters.
    /// </summary>
    [DllImport("dxgi.dll")]
    private static extern int CreateDXGIFactory1(ref Guid riid, [MarshalAs(UnmanagedType.Interface)] out IDXGIFactory1? factory);

    /// <summary>
    /// The bit tested in AdapterDescription1.Flags to drop software adapters.
    /// </summary>
    private const uint SoftwareAdapterFlag = 2;
}
