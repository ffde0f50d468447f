namespace EvsaNex.Core.Graphics;

/// <summary>
/// One message with its severity, in the order the diagnosis produced them.
/// </summary>
public sealed record DiagnosisFinding(FindingLevel Level, string Text);

/// <param name="IniUpscaler">
/// The DX11 upscaler from OptiScaler.ini.
/// </param>
public sealed record DiagnosisInput(
    GameResolution? Game,
    UpscalingInstall Install,
    GpuFamily? Family,
    string? IniUpscaler,
    OptiScalerLogReading? Log,
    UpscaleMode? ChosenMode);

/// <param name="ModeFromLog">
/// The mode was recovered from the scale in the log rather than the file.
/// </param>
public sealed record Diagnosis(
    IReadOnlyList<DiagnosisFinding> Findings,
    UpscaleMode? Mode,
    bool ModeFromLog,
    PixelSize? Render,
    PixelSize? Output,
    double? ExactScale,
    double? MenuScale);
