/*
 * Removes streams that point at one radio service from the game's live_streams.sii. RemoveFrom
 * finds and decodes the file, checks its shape, confirms a matching station exists, and refuses
 * while the game runs. It then builds the filtered text, copies the original to a time-stamped
 * backup, writes atomically with the original byte-order mark, and rereads the file to confirm. On
 * a mismatch it restores the backup, and I/O, access and decoding errors become Failed.
 */
using EvsaNex.Core.IO;

namespace EvsaNex.Core.Audio;

public sealed record RetiredRadioResult(
    RetiredRadioOutcome Outcome, string? Backup = null, string? Error = null);

public enum RetiredRadioOutcome
{
    Removed,
    NoFile,
    NotThere,
    GameRunning,
    UnexpectedFormat,
    Failed,
}

public sealed class RetiredRadio(Func<bool> isGameRunning, Func<DateTimeOffset> now)
{
    public const int BackupsKept = 3;

    public const string BackupMarker = ".overdrive-";

    public const string BackupExtension = ".bak";

    private const string RadioHost = "radio.station.example";

    private readonly static string[] SiteHosts = ["station.example", "www.station.example"];

    private readonly static System.Text.UTF8Encoding Utf8NoBom = new(encoderShouldEmitUTF8Identifier: false, throwOnInvalidBytes: true);

    /// <summary>
    /// The UTF-8 byte-order mark is stripped on read and put back on write, so the file keeps its
    /// original form.
    /// </summary>
    private static ReadOnlySpan<byte> ByteOrderMark => [0xEF, 0xBB, 0xBF];

    private Func<bool> _isGameRunning = isGameRunning;

    private Func<DateTimeOffset> _now = now;

    public static string? FileIn(string? atsDocuments) => atsDocuments is null ? null : Path.Combine(atsDocuments, "live_streams.sii");

    public static bool IsOverdriveRadio(string address)
    {
        // Only absolute http or https addresses qualify; surrounding whitespace is ignored.
        if (!Uri.TryCreate(address.Trim(), UriKind.Absolute, out var uri)
            || uri.Scheme is not ("https" or "http"))
        {
            return false;
        }

        // A trailing dot is dropped so a fully qualified host still matches.
        var host = uri.Host.TrimEnd('.');
        if (string.Equals(host, RadioHost, StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        // Site hosts match only on the radio path: /radio and /radio/x qualify, /radios does not.
        return SiteHosts.Contains(host, StringComparer.OrdinalIgnoreCase)
            && (string.Equals(uri.AbsolutePath, "/radio", StringComparison.OrdinalIgnoreCase)
                || uri.AbsolutePath.StartsWith("/radio/", StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Removes the radio, keeping a copy of the file first.
    /// </summary>
    public RetiredRadioResult RemoveFrom(string? atsDocuments)
    {
        var path = FileIn(atsDocuments);
        if (path is null || !File.Exists(path))
        {
            return new(RetiredRadioOutcome.NoFile);
        }

        try
        {
            var text = Text(path);
            if (text is null || !LiveStreams.IsExpected(text.Value.Text))
            {
                return new(RetiredRadioOutcome.UnexpectedFormat);
            }

            var (content, hadByteOrderMark) = text.Value;
            if (!LiveStreams.Contains(content, IsOverdriveRadio))
            {
                return new(RetiredRadioOutcome.NotThere);
            }

            // This check comes after the content checks, so a file without the station reports
            // NotThere even while the game runs.
            if (_isGameRunning())
            {
                return new(RetiredRadioOutcome.GameRunning);
            }

            var without = LiveStreams.WithoutStations(content, IsOverdriveRadio);
            // Rejects a filter that failed, changed nothing, broke the expected shape or left a
            // matching station behind.
            if (without is null || without == content || !LiveStreams.IsExpected(without)
                || LiveStreams.Contains(without, IsOverdriveRadio))
            {
                return new(RetiredRadioOutcome.UnexpectedFormat);
            }

            var encoded = Utf8NoBom.GetBytes(without);
            // The backup is taken before the write so there is a copy to restore. If a backup with
            // the same millisecond name already exists, File.Copy throws and the result is Failed
            // before any write.
            var backup = Backup(path);

            AtomicFile.WriteAllBytes(
                path, hadByteOrderMark ? [.. ByteOrderMark, .. encoded] : encoded);
            // The file is read back and compared. A mismatch or a missing header puts the backup
            // back and reports Failed with the backup path.
            if (Text(path)?.Text != without)
            {
                File.Copy(backup, path, overwrite: true);
                return new(RetiredRadioOutcome.Failed, backup,
                    Error: "relu différent");
            }

            return new(RetiredRadioOutcome.Removed, backup);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or System.Text.DecoderFallbackException)
        {
            return new(RetiredRadioOutcome.Failed, Error: ex.Message);
        }
    }

    /// <summary>
    /// The file as text, and whether it carried a byte-order mark.
    /// </summary>
    private static (string Text, bool HadByteOrderMark)? Text(string path)
    {
        var bytes = File.ReadAllBytes(path);
        var hadByteOrderMark = bytes.AsSpan().StartsWith(ByteOrderMark);
        // Offset 3 skips the three BOM bytes.
        var payload = hadByteOrderMark ? bytes.AsSpan(3) : bytes.AsSpan();

        // Without the SiiNunit header, null is returned and RemoveFrom reports an unexpected
        // format.
        if (!payload.StartsWith("SiiNunit"u8))
        {
            return null;
        }

        // Invalid UTF-8 throws DecoderFallbackException, which RemoveFrom turns into Failed.
        return (Utf8NoBom.GetString(payload), hadByteOrderMark);
    }

    private string Backup(string path)
    {
        var directory = Path.GetDirectoryName(path)!;
        // The stamp is a fixed-width, zero-padded local time in the invariant culture, so backup
        // names sort by time as plain strings.
        var stamp = _now().ToLocalTime().ToString("yyyyMMdd-HHmmss-fff", System.Globalization.CultureInfo.InvariantCulture);
        var backup = Path.Combine(directory, "live_streams.sii" + BackupMarker + stamp + BackupExtension);
        File.Copy(path, backup, overwrite: false);

        // The stamp is lexically increasing, so ordering on it is ordering by write time without
        // comparing dates.
        foreach (var @file in Directory.EnumerateFiles(directory, "live_streams.sii" + BackupMarker + "*" + BackupExtension)
                .OrderByDescending(@file => Path.GetFileName(@file), StringComparer.Ordinal)
                .Skip(BackupsKept))
        {
            // Files are ordered newest first, so skipping BackupsKept spares the three newest, the
            // new backup among them, and deletes the rest.
            AtomicFile.TryDelete(@file);
        }

        return backup;
    }
}
