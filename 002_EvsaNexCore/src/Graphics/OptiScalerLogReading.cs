namespace EvsaNex.Core.Graphics;

using System.Globalization;
using System.Text.RegularExpressions;

/// <summary>
/// What OptiScaler says it did, read from its log.
/// </summary>
/// <param name="Render">The resolution the game renders.</param>
/// <param name="Display">The resolution it displays.</param>
/// <param name="Quality">The numeric profile it ran under.</param>
/// <param name="Backend">
/// The upscaler it settled on. <c>fsr22</c> always runs, when nothing better
/// is available, which is the fallback and not the choice.
/// </param>
public sealed partial record OptiScalerLogReading(
    PixelSize Render,
    PixelSize Display,
    int? Quality,
    string Backend,
    bool ContextError,
    bool? Rdna4,
    bool? Fsr4Update)
{
    public const string FileName = "OptiScaler.log";

    /// <summary>
    /// The backend OptiScaler always has, when nothing better is available.
    /// </summary>
    public const string FallbackBackend = "fsr22";

    public const string ContextErrorText = "_createContext error";

    /// <summary>
    /// The resolution lines repeat and the last one is the current state.
    /// OptiScaler opens with a standard 1920x1080 resolution before a tool sets
    /// the real one, so the first block is never the game.
    /// </summary>
    [GeneratedRegex(@"Render Resolution: (?<rw>\d+)x(?<rh>\d+), Display Resolution (?<dw>\d+)x(?<dh>\d+)(?:, Quality: (?<q>\d+))?", RegexOptions.CultureInvariant)]
    private static partial Regex ResolutionLine();

    [GeneratedRegex(@"changing backend to (?<backend>\w+)", RegexOptions.CultureInvariant)]
    private static partial Regex BackendLine();

    [GeneratedRegex(@"CheckForGPU RDNA4: (?<rdna4>true|false), RDNA3: (?:true|false), Fsr4Update: (?<fsr4>true|false)", RegexOptions.CultureInvariant)]
    private static partial Regex GpuLine();

    /// <summary>
    /// How many times wider the display is than what was rendered: 1.5 is a
    /// 720p image on a 1080p screen.
    /// </summary>
    public double? Ratio => Render is { Width: > 0 } render && Display is not null
        ? (double)Display.Width / render.Width
        : null;

    /// <summary>
    /// A context error counts as a fallback even when the named backend is not the fallback one.
    /// </summary>
    public bool FellBack => Backend == FallbackBackend || ContextError;

    public static OptiScalerLogReading Read(string text)
    {
        // Only the last resolution line is kept, because earlier lines are superseded; with none,
        // render, display and quality all stay null.
        Match? resolution = ResolutionLine().Matches(text) is { Count: > 0 } resolutions
            ? resolutions[^1]
            : null;
        // The last switch wins, so a log that changed backend twice reports the later one; with
        // none, Backend is null.
        Match? backendLine = BackendLine().Matches(text) is { Count: > 0 } backends
            ? backends[^1]
            : null;
        // Unlike the other lines, the first GPU check is used, and without one both flags stay
        // null rather than false.
        Match gpu = GpuLine().Match(text);

        // Ordinal search so the marker matches byte for byte under any culture.
        int contextError = text.LastIndexOf(ContextErrorText, StringComparison.Ordinal);
        // The backend counts as unmoved when the last context error comes after the last backend
        // switch, when there was no switch at all, or when the last switch was to the fallback.
        bool unmoved = contextError >= 0 && (backendLine is null
            // A context error may still be followed by a switch to something that works.
            || contextError > backendLine.Index || backendLine.Groups["backend"].Value == FallbackBackend);

        return new OptiScalerLogReading(
            resolution is null ? null : Pair(resolution, "rw", "rh"),
            resolution is null ? null : Pair(resolution, "dw", "dh"),
            resolution is not null && resolution.Groups["q"].Success
                ? int.Parse(resolution.Groups["q"].Value, CultureInfo.InvariantCulture)
                : null,
            backendLine?.Groups["backend"].Value,
            unmoved,
            gpu.Success ? gpu.Groups["rdna4"].Value == "true" : null,
            gpu.Success ? gpu.Groups["fsr4"].Value == "true" : null);
    }

    /// <summary>
    /// The groups only match digits, so parsing fails only on values too large for an int.
    /// </summary>
    private static PixelSize Pair(Match match, string width, string height) => new(
            int.Parse(match.Groups[width].Value, CultureInfo.InvariantCulture),
            int.Parse(match.Groups[height].Value, CultureInfo.InvariantCulture));
}

/// <summary>
/// OptiScaler's settings file.
/// </summary>
public static class OptiScalerIni
{
    public const string FileName = "OptiScaler.ini";

    /// <summary>
    /// The key of the upscaler chosen for DX11.
    /// </summary>
    public const string Dx11Upscaler = "Dx11Upscaler";

    /// <returns>
    /// The value, or null when the key is not in the file. A missing key is not
    /// "off", so the caller decides.
    /// </returns>
    public static string? ReadValue(string text, string key)
    {
        // Multiline anchors match per line; the lazy value stops before a semicolon comment,
        // trailing blanks or a CR, so "Dx11Upscaler = fsr22 ; note" yields "fsr22".
        Match match = Regex.Match(
            text,
            @"^[ \t]*" + Regex.Escape(key) + @"[ \t]*=[ \t]*(?<value>[^\r\n;]*?)[ \t]*(?:;[^\r\n]*)?\r?$",
            RegexOptions.Multiline | RegexOptions.CultureInvariant);
        // An empty value returns an empty string, not null, so "present but blank" stays distinct
        // from "missing".
        return match.Success ? match.Groups["value"].Value : null;
    }
}
