namespace EvsaNex.Core.Mods;

/// <summary>Where an installation is, in counts the caller can show: bytes for a
/// download, done/total deltas for the rebuild. <see cref="Fraction"/> is the
/// overall share.</summary>
public readonly record struct ModInstallProgress(
    ModInstallStep Step, long Done, long Total)
{
    /// <summary>
    /// Clamped to 0..1; with no known total the step reports 0.
    /// </summary>
    public double StepFraction => Total > 0 ? Math.Clamp((double)Done / Total, 0.0, 1.0) : 0;

    /// <summary>
    /// Patch download takes 0..0.15, rebuild 0.15..0.85, full download 0..0.85 and verification
    /// 0.85..1; any other step counts as finished. For example, Rebuilding at half gives 0.15 +
    /// 0.70 * 0.5 = 0.50.
    /// </summary>
    public double Fraction => Step switch
    {
        ModInstallStep.Downloading => DownloadShare * StepFraction,
        ModInstallStep.DownloadingPatch => PatchShare * StepFraction,
        ModInstallStep.Rebuilding => PatchShare + 0.70 * StepFraction, // 0.15 .. 0.85
        ModInstallStep.Verifying => DownloadShare + (1 - DownloadShare) * StepFraction, // 0.85 .. 1.00
        _ => 1,
    };

    public const double DownloadShare = 0.85;
    public const double PatchShare = 0.15;
}
