namespace EvsaNex.Core.Graphics;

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
