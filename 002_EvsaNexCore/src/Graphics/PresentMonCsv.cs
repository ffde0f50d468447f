using System.Globalization;

namespace EvsaNex.Core.Graphics;

/// <summary>
/// Reads the CSV that PresentMon writes: one row per frame, the first row naming the columns.
/// </summary>
public static class PresentMonCsv
{
    /// <summary>The frame-time columns, in the order they are looked for.</summary>
    private static readonly string[] TimeColumns = ["MsBetweenPresents", "MsBetweenAppStart", "FrameTime"];

    /// <summary>
    /// The frame times in milliseconds and the frame types of <paramref name="processName"/>'s
    /// rows, the same frame at the same index. Rows of other processes and rows without a
    /// readable time are skipped; without a frame-type column every type is null.
    /// </summary>
    public static (IReadOnlyList<double> Times, IReadOnlyList<string?> Frames) Read(TextReader reader, string processName)
    {
        List<double> times = [];
        List<string?> frames = [];

        var header = reader.ReadLine()?.Split(',').Select(name => name.Trim()).ToList();
        if (header is null)
            return (times, frames);

        var application = header.FindIndex(name => name.Equals("Application", StringComparison.OrdinalIgnoreCase));
        var type = header.FindIndex(name => name.Equals("FrameType", StringComparison.OrdinalIgnoreCase));
        var time = TimeColumns
            .Select(column => header.FindIndex(name => name.Equals(column, StringComparison.OrdinalIgnoreCase)))
            .FirstOrDefault(index => index >= 0, -1);
        if (time < 0)
            return (times, frames);

        while (reader.ReadLine() is { } line)
        {
            var cells = line.Split(',');
            if (cells.Length <= time)
                continue;
            if (application >= 0 && (cells.Length <= application
                || !cells[application].Trim().Equals(processName, StringComparison.OrdinalIgnoreCase)))
                continue;
            // "NA" and other non-numbers mark a metric the row does not have.
            if (!double.TryParse(cells[time], NumberStyles.Float, CultureInfo.InvariantCulture, out var milliseconds))
                continue;

            times.Add(milliseconds);
            frames.Add(type >= 0 && cells.Length > type ? cells[type].Trim() : null);
        }

        return (times, frames);
    }
}
