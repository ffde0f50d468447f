/*
 * Both log levels share one writer that appends under a lock to the file for the clock's local
 * date. Cleanup runs only when DeleteOldFiles is called, never during writes.
 */
using System.Globalization;
using Lock = System.Threading.Lock;

namespace EvsaNex.Core.Settings;

/// <summary>
/// Daily-rolling log files: <c>evsanex-yyyyMMdd.log</c>, kept for 30 days. I/O failures are
/// swallowed -- logging must never break the app.
/// </summary>
public sealed class FileLogger(string folder, TimeProvider clock) : ILog
{
    private const int DaysKept = 30;
    private readonly Lock _gate = new();

    public string Folder { get; } = folder;

    public void Info(string message) => Write("INFO ", message);

    public void Error(string message, Exception? exception = null) =>
        Write("ERROR", exception is null ? message : $"{message}{Environment.NewLine}{exception}");

    public void DeleteOldFiles()
    {
        try
        {
            // Age is judged by each file's last-write time, not by the date in its name, and only
            // I/O and access errors are ignored.
            DateTime limit = clock.GetLocalNow().AddDays(-DaysKept).DateTime;
            foreach (string file in Directory.EnumerateFiles(Folder, "evsanex-*.log").Where(
                file => File.GetLastWriteTime(file) < limit))
            {
                File.Delete(file);
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { }
    }

    private void Write(string level, string message)
    {
        DateTimeOffset now = clock.GetLocalNow();
        // Invariant culture keeps the timestamp digits stable, and the same now picks the file, so
        // each line lands in its own day's file.
        string line = string.Create(CultureInfo.InvariantCulture,
            $"{now:yyyy-MM-dd HH:mm:ss.fff} {level} {message}{Environment.NewLine}");
        lock (_gate)
        {
            try
            {
                // Recreated on each write so that logging resumes if the folder is removed.
                Directory.CreateDirectory(Folder);
                File.AppendAllText(Path.Combine(Folder, $"evsanex-{now:yyyyMMdd}.log"), line);
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { }
        }
    }
}
