namespace EvsaNex.Core.Audio;

/// <summary>The player's music preferences: whether music is muted and its
/// volume level.</summary>
public sealed record AudioSettings(
    bool MusicMuted = false,
    double MusicLevel = AudioSettings.DefaultMusicLevel)
{
    /// <summary>
    /// Used both as the constructor default and as the fallback for a non-finite level.
    /// </summary>
    public const double DefaultMusicLevel = 0.3;

    /// <summary>The level clamped to 0..1; NaN or infinity becomes the
    /// default level.</summary>
    public AudioSettings Clamped() =>
        this with
        {
            MusicLevel = double.IsFinite(MusicLevel) ? Math.Clamp(MusicLevel, 0, 1) : DefaultMusicLevel
        };
}
