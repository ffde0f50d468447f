using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace EvsaNex.Core.Audio;

/// <summary>A whole downloaded custom catalogue. <c>music.json</c> is accepted
/// only when every field and every file name is usable, and then it is the
/// entire selectable library.</summary>
public sealed record MusicCatalog(string Credit, IReadOnlyList<MusicSong> Songs)
{
    public const string FileName = "music.json";

    /// <summary>The catalogue, or null when any field is absent, any value has
    /// the wrong shape, any file is unsafe, or the whole document is not valid
    /// JSON. There is no local scan and no partial accept.</summary>
    public static MusicCatalog? Parse(string json)
    {
        // Missing properties, wrong JSON kinds and malformed numbers all throw one of the caught
        // exceptions, so any flaw rejects the whole catalogue.
        try
        {
            using var document = JsonDocument.Parse(json);
            var root = document.RootElement;
            var songs = new List<MusicSong>();
            foreach (var item in root.GetProperty("songs").EnumerateArray())
            {
                // A JSON null string becomes empty, but a missing property or a non-string value
                // throws.
                string Text(string name) => item.GetProperty(name).GetString() ?? string.Empty;
                songs.Add(new MusicSong(
                    Text("id"), Text("file"), Text("title"), Text("sourceFile"), Text("licence"),
                    item.GetProperty("sizeBytes").GetInt64(), Text("sha256"),
                    item.GetProperty("seconds").GetDouble()));
            }
            // An empty song list, or any file name that is not plain, rejects the catalogue
            // instead of dropping individual songs.
            return songs.Count > 0 && songs.All(song => AudioFileName.IsPlain(song.File))
                ? new MusicCatalog(root.GetProperty("credit").GetString() ?? string.Empty, songs)
                : null;
        }
        catch (Exception exception) when (exception is JsonException
            or KeyNotFoundException or InvalidOperationException or FormatException) { return null; }
    }
}
