namespace EvsaNex.Core.Audio;

/// <summary>
/// Catalogue file names must stay inside the music folder. A name like "a/b.mp3" or ".." fails the
/// check, and so the whole catalogue is rejected.
/// </summary>
internal static class AudioFileName
{
    /// <summary>True for a non-empty bare file name with no folder part that
    /// is neither "." nor "..".</summary>
    public static bool IsPlain(string file) =>
        file.Length > 0 &&
        file != "." &&
        file != ".." &&
        file.IndexOfAny(['/', '\\']) < 0 &&
        file == System.IO.Path.GetFileName(file);
}
