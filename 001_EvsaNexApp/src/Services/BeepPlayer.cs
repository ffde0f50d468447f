using System.IO;
using System.Media;
using EvsaNex.Core.Audio;
using EvsaNex.Core.Settings;

namespace EvsaNex.App.Services;

/// <summary>The beep, played by the launcher itself at the given volume.</summary>
public sealed class BeepPlayer
{
    private readonly ILog _log;
    private SoundPlayer _player;
    private MemoryStream _stream;
    /// <summary>
    /// Starts at -1, below any played volume, so the first call always builds the player.
    /// </summary>
    private double _volume = -1;

    public BeepPlayer(ILog log)
    {
        _log = log;
    }

    /// <summary>Plays the beep once, at the given volume; nothing at 0, and nothing if it fails.</summary>
    public void Play(double volume)
    {
        if (volume <= 0)
            return; // "off"
        try
        {
            // The player is reused, and rebuilt only when the volume really changed.
            if (_player is null || Math.Abs(volume - _volume) > 0.005)
            {
                // The old player and its stream are released before new ones replace them, since
                // the player reads from the stream.
                _player?.Dispose();
                _stream?.Dispose();
                _stream = new MemoryStream(BeepTone.Wav(volume));
                _player = new SoundPlayer(_stream);
                _volume = volume;
            }
            _player.Play(); // asynchronous
        }
        catch (Exception exception) when (exception is InvalidOperationException or InvalidDataException or IOException or TimeoutException)
        {
            _log.Info("Beep not played: " + exception.Message);
        }
    }
}
