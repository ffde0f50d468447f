namespace EvsaNex.Core.Graphics;

/// <summary>
/// How a PresentMon run ended: its exit code and error output, or that the user refused the
/// administrator rights it was started with.
/// </summary>
public sealed record PresentMonRun(int ExitCode, string ErrorText, bool ElevationRefused);
