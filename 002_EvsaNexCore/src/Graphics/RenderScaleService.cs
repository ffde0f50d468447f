using System.Globalization;
using EvsaNex.Core.Game;

namespace EvsaNex.Core.Graphics;

/// <summary>
/// <c>r_scale_x</c> <c>r_scale_y</c> : l'échelle de la résolution interne du jeu.
/// </summary>
public static class RenderScaleCvars
{
    public const string ScaleX = "r_scale_x";
    public const string ScaleY = "r_scale_y";

    /// <summary>Largeur et hauteur de l'affichage du jeu.</summary>
    public const string ModeWidth = "r_mode_width";
    public const string ModeHeight = "r_mode_height";

    /// <summary>Les valeurs d'échelle que le menu propose.</summary>
    public static readonly IReadOnlyList<double> MenuSteps = [0.25, 0.5, 0.75, 1, 1.25, 1.5, 2, 3];
}

/// <summary>
/// Les crans d'upscaling et l'échelle qui correspond à chacun.
/// </summary>
public static class UpscaleModes
{
    public static IReadOnlyList<UpscaleMode> All { get; } = Enum.GetValues<UpscaleMode>();

    /// <summary>
    /// Unknown modes fall back to native, ratio 1.
    /// </summary>
    public static double Ratio(UpscaleMode mode) => mode switch
    {
        UpscaleMode.Dlaa => 1,
        UpscaleMode.Quality => 1.5,
        UpscaleMode.Balanced => 1.7,
        UpscaleMode.Performance => 2,
        UpscaleMode.UltraPerformance => 3,
        _ => 1,
    };

    /// <summary>L'ampleur exacte d'un cran ; le menu du jeu ne propose que quelques valeurs.</summary>
    public static double ExactScale(UpscaleMode mode) => 1 / Ratio(mode);

    /// <summary>Le cran du menu le plus proche d'un cran nommé.</summary>
    public static double MenuScale(UpscaleMode mode) => ClosestMenuStep(ExactScale(mode));

    /// <summary>La valeur du menu la plus proche ; à égalité, la plus petite.</summary>
    public static double ClosestMenuStep(double scale) => RenderScaleCvars.MenuSteps
        .OrderBy(step => Math.Abs(step - scale))
        .ThenBy(step => step)
        .First();

    /// <summary>
    /// The 0.08 tolerance accepts ratios read back from rounded scales, such as 1/0.5 = 2 for
    /// Performance; the first mode in enum order wins if two fall within it.
    /// </summary>
    public static UpscaleMode? FromRatio(double ratio) => All
        .Where(mode => Math.Abs(Ratio(mode) - ratio) < 0.08)
        .Select(mode => (UpscaleMode?)mode)
        .FirstOrDefault();

    /// <summary>En notation décimale invariante : 0.25, jamais 0,25.</summary>
    public static string CvarText(double scale) => scale.ToString("0.######", CultureInfo.InvariantCulture);
}

/// <summary>
/// La résolution et l'échelle que le fichier de configuration du jeu contient ; rien si le
/// fichier est absent.
/// </summary>
public sealed record GameResolution(int? Width, int? Height, double? ScaleX, double? ScaleY)
{
    /// <summary>
    /// X wins over Y; with neither present, or either non-positive, the scale is 1.
    /// </summary>
    public double Scale => ScaleX ?? ScaleY ?? 1;
    public bool HasScreen => Width is > 0 && Height is > 0;

    public static GameResolution Read(string? configPath)
    {
        int? Int(string cvar) => int.TryParse(ConfigCfgService.ReadValue(configPath, cvar),
            System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out var value)
            ? value : (int?)null;

        double? Real(string cvar) => double.TryParse(ConfigCfgService.ReadValue(configPath, cvar),
            System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var value) && value > 0
            ? value : (double?)null;

        // Checked before reading, so a missing file yields all nulls rather than values from
        // elsewhere.
        if (configPath is null || !File.Exists(configPath))
        {
            return new GameResolution(null, null, null, null);
        }

        return new GameResolution(Int(RenderScaleCvars.ModeWidth), Int(RenderScaleCvars.ModeHeight),
            Real(RenderScaleCvars.ScaleX), Real(RenderScaleCvars.ScaleY));
    }
}

public sealed class RenderScaleService(ConfigCfgService config)
{
    public const string KeptCopySuffix = ".overdrive-echelle";

    public string KeptCopyOf(string configPath) => config.Backups.PathOf(configPath, KeptCopySuffix);

    public bool CanRestore(string configPath) => config.HasKeptCopy(configPath, KeptCopySuffix);

    /// <summary>
    /// Les deux axes reçoivent toujours la même échelle.
    /// </summary>
    private static readonly string[] Cvars = [RenderScaleCvars.ScaleX, RenderScaleCvars.ScaleY];

    public bool SetScale(string configPath, double scale)
    {
        // Zero, negative and values above 4 are rejected before the file is touched.
        if (scale is <= 0 or > 4)
        {
            throw new ArgumentOutOfRangeException(nameof(scale), scale, "The game's scale goes from 0 to 4.");
        }

        var value = UpscaleModes.CvarText(scale);
        // Both axes are written in one call with the kept copy, so a later restore brings back
        // both together.
        return config.SetValues(configPath, Cvars.Select(cvar => KeyValuePair.Create(cvar, value)).ToList(),
            KeptCopySuffix).Changed;
    }

    public RestoreResult Restore(string configPath) => config.RestoreValues(configPath, Cvars, KeptCopySuffix);
}
