using EvsaNex.Core.Manifest;

namespace EvsaNex.Core.Audio;

/// <summary>One selectable song. It may come from one complete downloaded catalogue.</summary>
/// <param name="Id">Stable lowercase key and user-setting form.</param>
/// <param name="File">Plain file name inside the music folder.</param>
/// <param name="Title">Readable in the radio list.</param>
/// <param name="SourceFile">Original file, for provenance; empty for downloaded songs.</param>
/// <param name="Licence">Required attribution; from the music credit line for downloaded songs.</param>
/// <param name="SizeBytes">Expected bytes; 0 when unknown.</param>
/// <param name="Sha256">Expected digest; empty when unavailable.</param>
/// <param name="Seconds">Duration; 0 when unknown.</param>
public sealed record MusicSong(
    string Id,
    string File,
    string Title,
    string SourceFile,
    string Licence,
    long SizeBytes,
    string Sha256,
    double Seconds)
{
    /// <summary>Project one downloaded song into the file's own description;
    /// the file name itself is the stable key.</summary>
    public static MusicSong Downloaded(MusicDownload song, string credit) =>
        new(
            Path.GetFileNameWithoutExtension(song.File),
            song.File,
            song.Title,
            string.Empty,
            credit,
            song.SizeBytes,
            song.Sha256 ?? string.Empty,
            0);
}
