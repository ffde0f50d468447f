/*
 * Builds a two-note beep as an in-memory 16-bit mono WAV file. Wav works out the sample counts,
 * uses Fill to write each shaped tone into one shared sample buffer, and then writes the header
 * and samples to a MemoryStream. The silent gap stays at zero.
 */
using System;
using System.IO;

namespace EvsaNex.Core.Audio;

/// <summary>A compact low/high two-note sequence whose WAV bytes are valid at
/// volume 0 and preserve their shape at higher volume.</summary>
public static class BeepTone
{
    public const int SampleRate = 44_100;
    public const double LowHertz = 880;
    public const double HighHertz = 1_175;
    public const double ToneSeconds = .11;
    public const double GapSeconds = .05;
    public const double PeakAmplitude = .6;

    /// <summary>Build one independent mono 16-bit WAV stream in memory.</summary>
    public static byte[] Wav(double volume)
    {
        // A NaN or infinite volume gives silence, not full level.
        var amplitude = PeakAmplitude * Math.Clamp(double.IsFinite(volume) ? volume : 0, 0, 1);
        // At 44,100 Hz, each tone is 4,851 samples and the gap is 2,205, so the buffer holds
        // 11,907 samples.
        var length = (int)Math.Round(ToneSeconds * SampleRate);
        var gap = (int)Math.Round(GapSeconds * SampleRate);
        var sequence = new short[2 * length + gap];
        Fill(sequence, 0, length, LowHertz, amplitude);
        Fill(sequence, length + gap, length, HighHertz, amplitude);
        using var output = new MemoryStream(44 + sequence.Length * 2);
        using (var wav = new BinaryWriter(output))
        {
            wav.Write("RIFF"u8);
            // The RIFF size counts every byte after this field: the 36 header bytes left plus the
            // data bytes.
            wav.Write(36 + sequence.Length * 2);
            wav.Write("WAVEfmt "u8);
            wav.Write(16);
            wav.Write((short)1);
            wav.Write((short)1);
            wav.Write(SampleRate);
            // Byte rate and block align use 2 bytes per sample, since the sound is mono 16-bit.
            wav.Write(SampleRate * 2);
            wav.Write((short)2);
            wav.Write((short)16);
            wav.Write("data"u8);
            wav.Write(sequence.Length * 2);
            foreach (var sample in sequence) wav.Write(sample);
            wav.Flush();
            return output.ToArray();
        }
    }

    /// <summary>Total length of both tones and the gap, in seconds.</summary>
    public static double Seconds => ToneSeconds * 2 + GapSeconds;

    private static void Fill(short[] samples, int start, int length, double hertz, double amplitude)
    {
        // With 4,851 samples, the edge is 1,212, so the envelope ramps up over the first quarter
        // and down over the last.
        var edge = Math.Max(1, length / 4);
        for (var i = 0; i < length; i++)
        {
            var envelope = Math.Min(1, (double)Math.Min(i, length - 1 - i) / edge);
            var value = Math.Sin(2 * Math.PI * hertz * i / SampleRate) * amplitude * envelope;
            // Full volume peaks near 0.6 × 32,767 ≈ 19,660.
            samples[start + i] = (short)Math.Round(value * 32_767);
        }
    }
}
