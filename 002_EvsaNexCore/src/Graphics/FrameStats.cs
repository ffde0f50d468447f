namespace EvsaNex.Core.Graphics;

/// <summary>
/// What one capture of frame times comes to: how many frames over how long, the mean frame
/// rate, the 1 % low (the mean rate of the slowest hundredth of the frames), the 99th percentile
/// frame time, and how many of the frames the driver generated rather than the game.
/// </summary>
public sealed record FrameStats(
    int FrameCount,
    double Seconds,
    double AverageFps,
    double OnePercentLowFps,
    double P99FrameTimeMs,
    int GeneratedFrames)
{
    /// <summary>The frame type PresentMon gives the game's own frames.</summary>
    public const string ApplicationFrame = "Application";

    /// <summary>
    /// The stats of a capture: <paramref name="times"/> holds each frame's time in milliseconds,
    /// <paramref name="frames"/> each frame's type, the same frame at the same index. A blank
    /// type or <see cref="ApplicationFrame"/> is the game's own frame; any other was generated.
    /// Null when there is no frame or no time to measure.
    /// </summary>
    public static FrameStats? From(IReadOnlyList<double> times, IReadOnlyList<string?> frames)
    {
        var seconds = times.Sum() / 1000.0;
        if (times.Count == 0 || seconds <= 0)
            return null;

        var sorted = times.Order().ToList();
        // The slowest hundredth, at least one frame; the percentile by nearest rank.
        var slowest = sorted.TakeLast(Math.Max(1, sorted.Count / 100)).Average();
        var p99 = sorted[(int)Math.Ceiling(0.99 * sorted.Count) - 1];
        var generated = frames.Count(type =>
            !string.IsNullOrWhiteSpace(type) &&
            !string.Equals(type.Trim(), ApplicationFrame, StringComparison.OrdinalIgnoreCase));

        return new FrameStats(
            times.Count,
            seconds,
            times.Count / seconds,
            slowest > 0 ? 1000.0 / slowest : 0,
            p99,
            generated);
    }
}
