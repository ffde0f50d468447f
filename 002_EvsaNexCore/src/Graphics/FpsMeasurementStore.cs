using System.Text.Json;
using EvsaNex.Core.IO;

namespace EvsaNex.Core.Graphics;

/// <summary>
/// Each Add rereads the file and rewrites the whole list.
/// </summary>
public sealed class FpsMeasurementStore
{
    /// <summary>Beside the settings file, below the roaming root the IO guard already accepts.</summary>
    public const string FileName = "mesures-fps.json";

    /// <summary>The last runs only, newest first.</summary>
    public const int Kept = 20;

    private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true };

    private readonly GuardedJsonFile _file;

    public FpsMeasurementStore(string path) => _file = new GuardedJsonFile(path);

    /// <summary>Never throws: no file, or one that cannot be read, simply means nothing measured yet.</summary>
    public IReadOnlyList<FpsMeasurement> Load()
        => _file.Read<List<FpsMeasurement>>(JsonOptions, rejects: _ => false) ?? [];

    /// <summary>Keeps the <see cref="Kept"/> latest runs; a failed write leaves disk untouched.</summary>
    public IReadOnlyList<FpsMeasurement> Add(FpsMeasurement measurement)
    {
        // The list is ordered by TakenAt, not by arrival, so a late-added old run is dropped at
        // once when 20 newer ones exist.
        List<FpsMeasurement> kept = [.. Load()
            .Append(measurement)
            .OrderByDescending(item => item.TakenAt)
            .Take(Kept)];
        // The write result is ignored; the trimmed list is returned whether or not it was saved.
        _file.TryWrite(kept, JsonOptions);
        return kept;
    }
}
