namespace EvsaNex.Core.Game;

/// <summary>
/// The bad weather chance a convoy shares is meant for the winter weather mod: with the mod in
/// the mod folder the convoy imposes it, without the mod the game keeps its own.
/// </summary>
public static class WinterWeather
{
    public const string Cvar = "g_bad_weather_factor";

    private static readonly string[] ArchiveExtensions = [".scs", ".zip"];

    /// <summary>The settings to sync, without the bad weather chance unless the mod is installed.</summary>
    public static IReadOnlyList<ConvoySetting> Apply(IReadOnlyList<ConvoySetting> sync, string? modFolder) =>
        IsInstalled(modFolder) ? sync : [.. sync.Where(setting => setting.Cvar != Cvar)];

    /// <summary>Whether a mod archive with "winter" in its name sits in the mod folder.</summary>
    public static bool IsInstalled(string? modFolder)
    {
        if (modFolder is null || !Directory.Exists(modFolder))
            return false;

        try
        {
            return Directory.EnumerateFiles(modFolder).Any(file =>
                ArchiveExtensions.Contains(Path.GetExtension(file), StringComparer.OrdinalIgnoreCase) &&
                Path.GetFileNameWithoutExtension(file).Contains("winter", StringComparison.OrdinalIgnoreCase));
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            // An unreadable folder is read as no mod: the game keeps its own weather.
            return false;
        }
    }
}
