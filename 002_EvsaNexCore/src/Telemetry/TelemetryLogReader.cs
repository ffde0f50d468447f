using System.Text;

namespace EvsaNex.Core.Telemetry;

/// <summary>Tails the telemetry JSON-Lines files written by a running game for a viewer.
/// The format is one flat JSON object per line, appended by the writer, so the
/// tail is plain file-tailing. The rotated files are read first so earlier
/// history is included.</summary>
public sealed class TelemetryLogReader(string folder)
{
    public const string FolderName = "telemetry";
    public const string FileName = "events.jsonl";
    public const string OldFileName = "events.old.jsonl";
    public const string OlderFileName = "events.old2.jsonl";

    private long _offset;
    private bool _readOld;

    public string Folder { get; } = folder;

    /// <summary>New events since the previous call. Before anything has been
    /// read, the two rotated files are read from the start, followed by the
    /// current one.</summary>
    public IReadOnlyList<TelemetryEvent> ReadNew()
    {
        var events = new List<TelemetryEvent>();
        if (!_readOld)
        {
            _readOld = true;
            // Oldest first, each from offset 0 with a throwaway offset, so rotated history is read
            // once and in time order.
            foreach (var rotated in new[] { OlderFileName, OldFileName })
            {
                var rotatedOffset = 0L;
                Read(Path.Combine(Folder, rotated), ref rotatedOffset, events);
            }
        }

        Read(Path.Combine(Folder, FileName), ref _offset, events);
        return events;
    }

    private static void Read(string path, ref long offset, List<TelemetryEvent> events)
    {
        try
        {
            if (!File.Exists(path))
            {
                // A missing file resets the offset, so a later file is read from its start.
                offset = 0;
                return;
            }

            // Sharing write and delete lets the game keep appending and rotating while the file is
            // open here.
            using var stream = new FileStream(path, FileMode.Open, FileAccess.Read,
                FileShare.Read | FileShare.Write | FileShare.Delete);
            // If the file shrank below the saved offset, reading restarts from byte 0 of whatever
            // file is there now.
            if (stream.Length < offset) offset = 0; // rotated or truncated underneath us
            stream.Position = offset;

            var bytes = new byte[stream.Length - offset];
            stream.ReadExactly(bytes);
            // Stops after the last newline; with none in the buffer this is 0, so nothing is
            // parsed and the offset stays put.
            var lastNewline = Array.LastIndexOf(bytes, (byte)'\n') + 1;

            foreach (var line in Encoding.UTF8.GetString(bytes, 0, lastNewline)
                         .Split('\n', StringSplitOptions.RemoveEmptyEntries))
            {
                // Lines that fail to parse are dropped; they are still counted in the offset and
                // never retried.
                if (TelemetryEvent.Parse(line) is { } evt) events.Add(evt);
            }

            offset += lastNewline; // a partial last line waits for its newline
        }
        catch (IOException) { }
        catch (UnauthorizedAccessException) { }
    }
}
