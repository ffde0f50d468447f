using System.Globalization;
using System.Text.Json;

namespace EvsaNex.Core.IO;

/// <summary>
/// A JSON file that survives damage. A file that cannot be read is set aside under another name
/// and a fresh one may start; a file from a newer build, or one another program holds, is left
/// exactly as it is and never written over. <see cref="LastRead"/> says which happened.
/// </summary>
public sealed class GuardedJsonFile
{
    private readonly string? _setAsideFolder;
    private readonly TimeProvider _clock;

    /// <param name="path">The file.</param>
    /// <param name="setAsideFolder">Where an unreadable file is moved; null: beside it.</param>
    /// <param name="clock">Stamps the name of a file set aside; null: the system clock.</param>
    public GuardedJsonFile(string path, string? setAsideFolder = null, TimeProvider? clock = null)
    {
        Path = path;
        _setAsideFolder = setAsideFolder;
        _clock = clock ?? TimeProvider.System;
    }

    public string Path { get; }

    /// <summary>What the last reading found on disk; <see cref="FileReadOutcome.NotRead"/> before any.</summary>
    public FileRead LastRead { get; private set; } = new(FileReadOutcome.NotRead);

    /// <summary>
    /// The content of the file, or null when there is none to use.
    /// </summary>
    /// <param name="rejects">True for content from a newer format: it is handed back, but the file is never written over.</param>
    /// <param name="accepts">False for content this build cannot use: the file is set aside like one that does not parse. Null accepts all.</param>
    public T? Read<T>(JsonSerializerOptions options, Func<T, bool> rejects, Func<T, bool>? accepts = null)
        where T : class
    {
        byte[] bytes;
        try
        {
            // Read access only, shared with readers: a writer holding the file makes this fail,
            // and that is a locked file, not a damaged one.
            using var stream = new FileStream(Path, FileMode.Open, FileAccess.Read, FileShare.Read);
            using var copy = new MemoryStream();
            stream.CopyTo(copy);
            bytes = copy.ToArray();
        }
        catch (Exception exception) when (exception is FileNotFoundException or DirectoryNotFoundException)
        {
            LastRead = new FileRead(FileReadOutcome.Missing);
            return null;
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            LastRead = new FileRead(FileReadOutcome.Locked, Path);
            return null;
        }

        T? content;
        try
        {
            content = JsonSerializer.Deserialize<T>(bytes, options);
        }
        catch (JsonException)
        {
            content = null;
        }

        if (content is not null && rejects(content))
        {
            LastRead = new FileRead(FileReadOutcome.Newer, Path);
            return content;
        }
        if (content is not null && (accepts?.Invoke(content) ?? true))
        {
            LastRead = new FileRead(FileReadOutcome.Loaded, Path);
            return content;
        }

        LastRead = SetAside();
        return null;
    }

    /// <summary>
    /// Writes the content in one step. False when it was not written: the last reading found the
    /// file locked or newer, or the disk refused it.
    /// </summary>
    public bool TryWrite<T>(T content, JsonSerializerOptions options)
    {
        if (!LastRead.MaySave)
            return false;
        try
        {
            var bytes = JsonSerializer.SerializeToUtf8Bytes(content, options);
            var folder = System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(Path))!;
            Directory.CreateDirectory(folder);
            AtomicFile.DeleteLeftovers(folder, System.IO.Path.GetFileName(Path) + ".");
            AtomicFile.WriteAllBytes(Path, bytes);
            return true;
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            return false;
        }
    }

    /// <summary>Removes the file; once it is gone, nothing holds back the next write.</summary>
    public void Delete()
    {
        if (AtomicFile.TryDelete(Path))
            LastRead = new FileRead(FileReadOutcome.Missing);
    }

    // The unreadable file is renamed, never deleted: "settings.illisible-20250131-142501.json".
    private FileRead SetAside()
    {
        var folder = _setAsideFolder ?? System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(Path))!;
        var name = System.IO.Path.GetFileNameWithoutExtension(Path) + ".illisible-"
                   + _clock.GetLocalNow().ToString("yyyyMMdd-HHmmss", CultureInfo.InvariantCulture);
        var extension = System.IO.Path.GetExtension(Path);
        try
        {
            Directory.CreateDirectory(folder);
            var keptAt = System.IO.Path.Combine(folder, name + extension);
            for (var index = 2; File.Exists(keptAt); index++)
                keptAt = System.IO.Path.Combine(folder, $"{name}-{index}{extension}");
            File.Move(Path, keptAt);
            return new FileRead(FileReadOutcome.SetAside, keptAt);
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            // A file that cannot be moved stays where it is, and is not written over.
            return new FileRead(FileReadOutcome.Locked, Path);
        }
    }
}
