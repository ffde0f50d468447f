using System.Globalization;
using System.IO;
using EvsaNex.Core.Game;
using EvsaNex.Core.Localization;

namespace EvsaNex.Core.Graphics;

/// <summary>
/// Which upscaling and frame-generation approach fits a player's graphics card.
///
/// An NVIDIA RTX card has the real DLSS, and Snowy Moon turns it on with no
/// OptiScaler at all. Every other card takes the OptiScaler route, and what it
/// offers depends on the brand and the generation: FSR 4 on an AMD RX 9000,
/// FSR 3.1 plus AFMF 2 on an RX 6000 or 7000, FSR 3.1 on an RX 5000, XeSS on an
/// Intel Arc, or FSR 3.1 or XeSS on a GTX 10/16 (which has no Tensor cores for DLSS).
///
/// Everything here tells what a card can do and which step to run; nothing here
/// changes a file, the driver or the Steam client.
/// </summary>
public sealed record UpscalingStep(
    UpscalingStepKind Kind,
    string Title,
    string Impact,
    string Lead,
    IReadOnlyList<string> Steps,
    string? Note = null,
    bool NoteIsWarning = false);

/// <summary>
/// Everything the upscaling guide knows, kept in upscaling-guide.json.
/// Which tools exist and which files they install, which presets go with
/// which card family, which websites to point a player at: all of it is there.
/// The preset files ship with the build too, as plain text.
/// </summary>
public sealed record UpscalingFacts(
    IReadOnlyList<UpscalingTool> Tools,
    IReadOnlyList<UpscalingPreset> Presets,
    IReadOnlyList<string> GameFiles,
    IReadOnlyList<UpscalingLink> Links)
{
    const string ResourceName = "EvsaNex.Core.upscaling-guide.json";
    const string PresetPrefix = "EvsaNex.Core.Presets.";

    static readonly System.Text.Json.JsonSerializerOptions JsonOptions = new()
    {
        PropertyNameCaseInsensitive = true,
        Converters = { new System.Text.Json.Serialization.JsonStringEnumConverter() },
    };

    /// <summary>The facts embedded in the build.</summary>
    public static UpscalingFacts Load()
    {
        // A missing resource means the build did not embed the file, which is a build fault, so it
        // throws instead of returning an empty set of facts.
        using var stream = typeof(UpscalingFacts).Assembly.GetManifestResourceStream(ResourceName)
            ?? throw new InvalidOperationException("upscaling-guide.json is missing from the build.");
        // Deserialize returns null only for a JSON literal null; property names match
        // case-insensitively, and enums are read by name through the string converter.
        return System.Text.Json.JsonSerializer.Deserialize<UpscalingFacts>(stream, JsonOptions)
            ?? throw new InvalidOperationException("upscaling-guide.json is empty.");
    }

    /// <summary>
    /// Throws when no tool has that id, so every id asked for must exist in the JSON.
    /// </summary>
    public UpscalingTool Tool(string id) => Tools.First(tool => tool.Id == id);

    /// <summary>The preset recommended for a family, or none.</summary>
    public UpscalingPreset? PresetFor(GpuFamily family)
        => Presets.FirstOrDefault(preset => preset.Family == family);

    /// <summary>What a preset file shipped with the build contains.</summary>
    public static string PresetText(string file)
    {
        // Preset files are looked up by the resource prefix plus the file name, so the name must
        // match the embedded resource exactly, with no folder part.
        using var stream = typeof(UpscalingFacts).Assembly.GetManifestResourceStream(PresetPrefix + file)
            ?? throw new InvalidOperationException($"Preset {file} is missing from the build.");
        using var reader = new System.IO.StreamReader(stream);
        return reader.ReadToEnd();
    }

    /// <summary>Every file any of the guide's tools installs, once each.</summary>
    public IReadOnlyList<string> FilesToRemove
        => Tools.SelectMany(tool => tool.Files).Distinct(StringComparer.OrdinalIgnoreCase).ToList();

    /// <summary>
    /// Throws when no link has that id; the id must be present in the JSON.
    /// </summary>
    public string Link(string id) => Links.First(link => link.Id == id).Url;

    /// <summary>The tools one path installs: Snowy Moon with NVIDIA's DLSS on
    /// an RTX card, Snowy Moon with OptiScaler and fakenvapi on every other.</summary>
    public IReadOnlyList<UpscalingTool> ToolsFor(UpscalingPath path)
        => (path == UpscalingPath.NvidiaRtx
            ? new[] { "snowymoon", "dlss" }
            : new[] { "snowymoon", "optiscaler", "fakenvapi" })
            .Select(Tool).ToList();

    /// <summary>Every file the chosen path installs: the list the remove step
    /// deletes, so one route's files never leak into another's.</summary>
    public IReadOnlyList<string> FilesToRemoveFor(UpscalingPath path)
        => ToolsFor(path).SelectMany(tool => tool.Files)
            .Distinct(StringComparer.OrdinalIgnoreCase).ToList();
}

public static partial class UpscalingGuide
{
    /// <summary>The guide's steps for one path, without their translations.</summary>
    public static IReadOnlyList<UpscalingStepKind> StepsOf(UpscalingPath path) => path switch
    {
        // RTX already has the real DLSS: Snowy Moon switches it on, and OptiScaler
        // would replace it with something worse, so that step is left out.
        UpscalingPath.NvidiaRtx => new[]
        {
            UpscalingStepKind.Pieces, UpscalingStepKind.Table, UpscalingStepKind.Sources,
            UpscalingStepKind.Install, UpscalingStepKind.SnowyMoon, UpscalingStepKind.Scale,
            UpscalingStepKind.DlssModel, UpscalingStepKind.Verify, UpscalingStepKind.FrameGeneration,
            UpscalingStepKind.CpuOrGpu, UpscalingStepKind.Trouble,
        },
        _ => new[]
        {
            UpscalingStepKind.Pieces, UpscalingStepKind.Table, UpscalingStepKind.Sources,
            UpscalingStepKind.Install, UpscalingStepKind.Preset, UpscalingStepKind.SnowyMoon,
            UpscalingStepKind.Scale, UpscalingStepKind.OptiScaler, UpscalingStepKind.Verify,
            UpscalingStepKind.FrameGeneration, UpscalingStepKind.CpuOrGpu, UpscalingStepKind.Trouble,
        },
    };

    /// <summary>The steps that apply to a graphics path, translated, in order.</summary>
    public static IReadOnlyList<UpscalingStep> Steps(UpscalingPath path)
        => StepsOf(path).Select(kind => Messages.UpscalingStepFor(kind, path)).ToList();

    /// <summary>The graphics path for a card, as the installer guides it: RTX
    /// keeps its own DLSS, a GTX 10/16 or an older NVIDIA card takes OptiScaler,
    /// an NVIDIA card whose model gives no clue is treated as RTX, Intel cards
    /// take the Intel path and every other card the AMD one.</summary>
    public static UpscalingPath PathFor(GpuInfo? gpu) => gpu?.Vendor switch
    {
        GpuVendor.Nvidia => FamilyOf(gpu) is GpuFamily.Gtx10To16 or GpuFamily.Older
            ? UpscalingPath.NvidiaGtx : UpscalingPath.NvidiaRtx,
        GpuVendor.Intel => UpscalingPath.Intel,
        _ => UpscalingPath.Amd,
    };

    /// <summary>The family a card belongs to, or none when its model gives no
    /// clue. Vendors Core does not know (Qualcomm, VMware) have no family.</summary>
    public static GpuFamily? FamilyOf(GpuInfo? gpu)
    {
        // A card that was not detected gets no family; PathFor then sends it down the AMD route.
        if (gpu is null)
        {
            return null;
        }

        switch (gpu.Vendor)
        {
            case GpuVendor.Nvidia:
                if (GpuDrivers.RtxGeneration(gpu.Model) is { } rtx)
                {
                    // RtxGeneration yields a series number, so 40 and up, such as 40 or 50, is the
                    // newer family and anything below, such as 20 or 30, the older one.
                    return rtx >= 40 ? GpuFamily.Rtx40To50 : GpuFamily.Rtx20To30;
                }

                // Any GTX model numbered 1000 or more counts as a 10/16 card: "GTX 1660" gives
                // 1660 and "GTX 1080" gives 1080, while "GTX 970" gives 970 and falls to Older. A
                // model with no RTX or GTX number gives no clue, so it has no family.
                var gtx = GtxPattern().Match(gpu.Model);
                if (!gtx.Success)
                    return null;
                return int.Parse(gtx.Groups["number"].Value, CultureInfo.InvariantCulture) >= 1000
                    ? GpuFamily.Gtx10To16 : GpuFamily.Older;

            case GpuVendor.Amd:
                switch (GpuDrivers.RadeonSeries(gpu.Model))
                {
                    case 9000:
                        return GpuFamily.Rx9000;
                    case 7000:
                    case 6000:
                        return GpuFamily.Rx6000To7000;
                    case 5000:
                        return GpuFamily.Rx5000;
                    // A Radeon series that was read but is not 5000, 6000, 7000 or 9000 counts as
                    // Older; only a model whose series could not be read at all gets no family.
                    case var series when series is not null:
                        return GpuFamily.Older;
                    default:
                        return null;
                }

            case GpuVendor.Intel:
                // An Intel model without "Arc" in its name, such as integrated graphics, falls to
                // Older rather than to no family.
                return gpu.Model.Contains("Arc", StringComparison.OrdinalIgnoreCase)
                    ? GpuFamily.Arc : GpuFamily.Older;

            default:
                return null;
        }
    }

    /// <summary>
    /// The word boundaries keep "GTX" from matching inside a longer word, and the 3 to 4 digit
    /// limit takes both "GTX 970" and "GTX 1080"; the space between is optional, so "GTX1080"
    /// matches too.
    /// </summary>
    [System.Text.RegularExpressions.GeneratedRegex(@"\bGTX\s*(?<number>\d{3,4})\b",
        System.Text.RegularExpressions.RegexOptions.CultureInvariant
        | System.Text.RegularExpressions.RegexOptions.IgnoreCase)]
    private static partial System.Text.RegularExpressions.Regex GtxPattern();

    /// <summary>What each family gets, one row per family.</summary>
    public static IReadOnlyList<UpscalingRow> Table { get; } =
    [
        new(GpuFamily.Gtx10To16, "NVIDIA GeForce GTX 10 et GTX 16",
            UpscalingAvailability.Partial, "OptiScaler : FSR 3.1 ou XeSS",
            "Pas de DLSS sur ces cartes (pas de cœurs Tensor) : OptiScaler remplace l'appel DLSS de Snowy Moon par FSR 3.1 ou XeSS. Pas de génération d'images dans le pilote."),
        new(GpuFamily.Rtx20To30, "NVIDIA GeForce RTX 20 et RTX 30",
            UpscalingAvailability.Available, "Vrai DLSS (Super Resolution)",
            "Snowy Moon + le fichier DLSS de NVIDIA suffisent : OptiScaler est inutile. Pas de Smooth Motion sur ces cartes."),
        new(GpuFamily.Rtx40To50, "NVIDIA GeForce RTX 40 et RTX 50",
            UpscalingAvailability.Available, "DLSS Super Resolution + Smooth Motion",
            "Le vrai DLSS avec Snowy Moon. La génération d'images DLSS est impossible dans ATS (le jeu ne l'intègre pas) : utilise Smooth Motion, dans le pilote."),
        new(GpuFamily.Rx5000, "AMD Radeon RX 5000",
            UpscalingAvailability.Partial, "OptiScaler : FSR 3.1",
            "FSR 3.1 natif en DirectX 11. Pas d'AFMF sur les RX 5000 (il demande une RX 6000 ou plus récente)."),
        new(GpuFamily.Rx6000To7000, "AMD Radeon RX 6000 et RX 7000",
            UpscalingAvailability.Available, "OptiScaler : FSR 3.1 + AFMF",
            "FSR 3.1 natif en DirectX 11, et AFMF 2 dans le pilote pour la génération d'images. FSR 4 demande une RX 9000."),
        new(GpuFamily.Rx9000, "AMD Radeon RX 9000",
            UpscalingAvailability.Available, "OptiScaler : FSR 4 + AFMF",
            "OptiScaler en « fsr31_12 » : le pilote AMD remplace FSR 3.1 par FSR 4. AFMF 2 dans le pilote pour la génération d'images."),
        new(GpuFamily.Arc, "Intel Arc (A et B)",
            UpscalingAvailability.Available, "OptiScaler : XeSS",
            "XeSS natif en DirectX 11, réservé aux cartes Arc. Pas de génération d'images dans le pilote pour ATS."),
        new(GpuFamily.Older, "Plus anciennes (GTX 900, RX 500, Intel intégré)",
            UpscalingAvailability.Unavailable, "Rien de plus que le jeu",
            "Trop ancien ou trop peu puissant pour y gagner. Baisse plutôt l'option « Échelle » dans les réglages graphiques d'ATS."),
    ];
}

/// <summary>What is installed today.</summary>
public sealed record UpscalingInstall(bool HasSnowyMoon, bool HasOptiScaler)
{
    /// <summary>
    /// True when either tool is found, so a half-finished install still counts.
    /// </summary>
    public bool Any => HasSnowyMoon || HasOptiScaler;

    public static UpscalingInstall Detect(string? gameInstallPath)
    {
        // The folder is the one that holds the executable, bin/win_x64 under the install root,
        // since that is where both tools put their files.
        var folder = gameInstallPath is null
            ? null
            : Path.GetDirectoryName(Path.Combine(gameInstallPath, AtsConstants.ExeRelativePath));
        // The null-forgiving operator holds only because the guard below returns before Has is
        // ever called with a null folder.
        bool Has(string name) => File.Exists(Path.Combine(folder!, name));

        // A missing install path or a missing folder reports nothing installed rather than
        // throwing.
        if (folder is null || !Directory.Exists(folder))
        {
            return new UpscalingInstall(false, false);
        }

        // Snowy Moon is recognized by its snowymoon* files or its two proxy DLLs;
        // OptiScaler by its own dll, ini or log.
        var hasSnowyMoon = Directory.EnumerateFiles(folder, "snowymoon*").Any()
            || (Has("dxgi.dll") && Has("dinput8.dll"));
        // Any one of the three OptiScaler files is enough, so a leftover log alone still counts as
        // installed.
        var hasOptiScaler = Has("OptiScaler.ini") || Has("OptiScaler.log") || Has("OptiScaler.dll");
        return new UpscalingInstall(hasSnowyMoon, hasOptiScaler);
    }
}
