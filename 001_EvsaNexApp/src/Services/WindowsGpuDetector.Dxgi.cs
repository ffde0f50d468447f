using System.Runtime.InteropServices;

namespace EvsaNex.App.Services;

public sealed partial class WindowsGpuDetector
{
    /// <summary>
    /// IDXGIDevice: only its interface id is used, to ask an adapter for its user-mode driver
    /// version through CheckInterfaceSupport.
    /// </summary>
    [ComImport]
    [Guid("54ec77fa-1377-44e6-8c32-88fd5f44c84c")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IDXGIDevice
    {
    }
}
