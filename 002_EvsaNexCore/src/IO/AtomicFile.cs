namespace EvsaNex.Core.IO;

/// <summary>
/// Writes that put a whole file in place in one step: the bytes go to a temporary file beside
/// the target (<c>target.&lt;guid&gt;.tmp</c>), which is then renamed over it. A reader finds the
/// old file or the new one, never one being written.
/// </summary>
public static class AtomicFile
{
    private const string TemporarySuffix = ".tmp";

    /// <summary>Writes <paramref name="bytes"/> to <paramref name="path"/> through a temporary file and a rename.</summary>
    public static void WriteAllBytes(string path, ReadOnlySpan<byte> bytes)
    {
        var temporary = $"{path}.{Guid.NewGuid():N}{TemporarySuffix}";
        try
        {
            using (var stream = new FileStream(temporary, FileMode.CreateNew, FileAccess.Write, FileShare.None))
            {
                stream.Write(bytes);
                // On disk before the rename, so a crash right after it cannot leave an empty file.
                stream.Flush(flushToDisk: true);
            }
            File.Move(temporary, path, overwrite: true);
        }
        catch
        {
            TryDelete(temporary);
            throw;
        }
    }

    /// <summary>Puts a finished file (a download's <c>.part</c>) in the place of <paramref name="target"/> by a rename.</summary>
    public static void Commit(string source, string target) => File.Move(source, target, overwrite: true);

    /// <summary>Deletes the file if it is there; false when it is still there afterwards.</summary>
    public static bool TryDelete(string path)
    {
        try
        {
            File.Delete(path);
            return true;
        }
        catch (DirectoryNotFoundException)
        {
            return true;
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            return false;
        }
    }

    /// <summary>
    /// Deletes the temporary files that an interrupted write left in <paramref name="folder"/>:
    /// those named <paramref name="prefix"/>, then a guid, then <c>.tmp</c>. An empty prefix takes
    /// those of every file of the folder.
    /// </summary>
    public static void DeleteLeftovers(string? folder, string prefix)
    {
        if (folder is null || !Directory.Exists(folder))
            return;
        try
        {
            foreach (var path in Directory.EnumerateFiles(folder, prefix + "*" + TemporarySuffix).ToList())
            {
                if (IsLeftover(Path.GetFileName(path), prefix))
                    TryDelete(path);
            }
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            // A folder that cannot be listed keeps its leftovers until next time.
        }
    }

    // "<prefix>….<32 hex digits>.tmp", the name WriteAllBytes gives; the dot before the guid may be the prefix's own.
    private static bool IsLeftover(string name, string prefix)
    {
        const int GuidLength = 32;
        var guidStart = name.Length - TemporarySuffix.Length - GuidLength;
        return guidStart >= Math.Max(1, prefix.Length)
               && name.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)
               && name.EndsWith(TemporarySuffix, StringComparison.OrdinalIgnoreCase)
               && name[guidStart - 1] == '.'
               && !name.AsSpan(guidStart, GuidLength).ContainsAnyExcept("0123456789abcdefABCDEF");
    }
}
