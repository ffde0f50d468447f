using System.Text.RegularExpressions;

namespace EvsaNex.Core.Graphics;

public static partial class RendererLogPatterns
{
    /// The game's line once the DX12 renderer is running.
    public const string Dx12Started = "[dx12] Using SM";
    /// <summary>
    /// Lines the game writes when a renderer could not start. The gfx entries are not specific to
    /// DX12, so they also cover the case where no rendering device initialised at all.
    /// </summary>
    public static readonly IReadOnlyList<string> Failures =
    [
        "[dx12] Unable to create",
        "[dx12] Failed to create a Direct3D12 device",
        "[gfx] Ignoring uninitialized rendering device 'dx12'",
        "[gfx] Failed to initialize any rendering devices",
        "[gfx] failed to initialize device",
        "[gfx] There are no rendering devices",
    ];

    /// The game's line for the rendering device it selected; the name between the quotes decides the renderer.
    [GeneratedRegex(@"\[gfx\] Selected rendering device '(?<device>[^']*)'", RegexOptions.CultureInvariant)]
    public static partial Regex SelectedDevice();

    /// The game's line for a launch option ("-rdevice" / "-r_device") that asked for a device.
    [GeneratedRegex(@"\[gfx\] Detected -rdevice / -r_device request for override of rendering device '(?<device>[^']*)'", RegexOptions.CultureInvariant)]
    public static partial Regex LaunchOptionDevice();

    /// The "h:mm:ss.mmm :" time at the start of a log line: hours, minutes, seconds, milliseconds.
    [GeneratedRegex(@"^\s*(?<h>\d{1,3}):(?<m>\d{2}):(?<s>\d{2})\.(?<ms>\d{3})\s*:", RegexOptions.Multiline | RegexOptions.CultureInvariant)]
    public static partial Regex Timestamp();

    /// The game writes this when it closes normally.
    public const string CleanShutdown = "[sys] Process manager shutdown.";
}
