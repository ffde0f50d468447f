using System.Globalization;

namespace EvsaNex.Core.Graphics;

public static class PresentMonTool
{
    public const string Version = "2.6.0";
    /// The embedded PresentMon release binary.
    public const string ResourceName = "PresentMon-2.6.0-x64.exe";
    /// <summary>
    /// Hex SHA-256 paired with the binary named above; changing the binary means changing this,
    /// ResourceName and Version together.
    /// </summary>
    public const string Sha256 = "b2a706bc6ad475749e3b7e3409263aa1e6906d45bdcf993f6dbc0f660188f1af";
    /// PresentMon's notices, written next to the binary when it is released.
    public static readonly IReadOnlyList<string> NoticeFiles = ["PresentMon-LICENSE.txt", "PresentMon-THIRD_PARTY.txt"];
    /// <summary>
    /// A fixed name lets --stop_existing_session end a session left running by an earlier capture.
    /// </summary>
    public const string SessionName = "OverdriveFps";
    /// S-1-5-32-559, Performance Log Users: a member of it need not be an administrator.
    public const string PerformanceLogUsersSid = "S-1-5-32-559";
    /// <summary>
    /// Seconds waited before capture, then seconds captured.
    /// </summary>
    public const int DefaultDelaySeconds = 10;
    public const int DefaultDurationSeconds = 60;

    public static string GameExe => "amtrucks.exe";

    /// <summary>
    /// Capture ends after the timed window or when the game exits, whichever comes first.
    /// </summary>
    public static IReadOnlyList<string> Arguments(string outputCsv, int delaySeconds = DefaultDelaySeconds, int durationSeconds = DefaultDurationSeconds)
        => ["--process_name", GameExe, "--output_file", outputCsv,
            "--delay", delaySeconds.ToString(CultureInfo.InvariantCulture), "--timed", durationSeconds.ToString(CultureInfo.InvariantCulture),
            "--terminate_after_timed", "--terminate_on_proc_exit", "--no_console_stats",
            "--session_name", SessionName, "--stop_existing_session"];

    /// A captured trace needs the ETW realtime session, which requires administrator rights or the
    /// Performance Log Users group.
    public static MeasureRights RightsOf(bool isElevated, bool isPerformanceLogUser)
        => isElevated || isPerformanceLogUser ? MeasureRights.Granted : MeasureRights.NeedsRights;

    /// Classified from what PresentMon said rather than from its exit code alone: it still exits 0
    /// when it could not start a session.
    public static MeasureOutcome Classify(int exitCode, string? errorOutput, FrameStats? stats)
    {
        var error = errorOutput ?? string.Empty;
        // Access text is checked first, so it wins even when stats were parsed or the exit code is
        // 0.
        if (error.Contains("access denied", StringComparison.OrdinalIgnoreCase)
            || error.Contains("Performance Log Users", StringComparison.OrdinalIgnoreCase))
        {
            return MeasureOutcome.AccessDenied;
        }
        if (stats is not null)
        {
            return MeasureOutcome.Ok;
        }
        // No stats with exit code 0 reads as a run that saw no frames; any other code is a
        // failure.
        return exitCode == 0 ? MeasureOutcome.NoFrames : MeasureOutcome.Failed;
    }
}
