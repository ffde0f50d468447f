using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace EvsaNex.Core.Graphics;

/// <summary>
/// Déchiffre le log que le jeu écrit à chaque démarrage : le renderer choisi, celui demandé par
/// les options de lancement, la première ligne d'échec, la durée de la session et sa fermeture.
/// </summary>
public sealed record GameLogReading(
    string? SelectedDevice,
    string? LaunchOptionDevice,
    bool Dx12Started,
    string? FailureLine,
    TimeSpan? RunTime,
    bool ClosedCleanly)
{
    public static GameLogReading Read(string text)
    {
        // Only the first line holding any failure pattern is kept, so a later crash line is never
        // reported; its surrounding whitespace, including the carriage return left by splitting on
        // '\n', is trimmed off.
        var failure = text.Split('\n').FirstOrDefault(line =>
            RendererLogPatterns.Failures.Any(pattern => line.Contains(pattern, StringComparison.Ordinal)));

        // Both renderer fields take the last match in the log, so a device named again later in
        // the same log wins over an earlier one.
        return new GameLogReading(
            LastDevice(RendererLogPatterns.SelectedDevice(), text),
            LastDevice(RendererLogPatterns.LaunchOptionDevice(), text),
            text.Contains("[dx12] Using SM", StringComparison.Ordinal),
            failure?.Trim(),
            LastTimestamp(text),
            text.Contains("[sys] Process manager shutdown.", StringComparison.Ordinal));
    }

    private static string? LastDevice(Regex pattern, string text)
    {
        var matches = pattern.Matches(text);
        // Null means the pattern never matched, which is distinct from a match whose device group
        // is empty.
        return matches.Count == 0 ? null : matches[^1].Groups["device"].Value;
    }

    private static TimeSpan? LastTimestamp(string text)
    {
        // The last timestamp in the log stands for the run time; with no timestamp at all the run
        // time is unknown and null.
        var matches = RendererLogPatterns.Timestamp().Matches(text);
        if (matches.Count == 0)
        {
            return null;
        }

        var last = matches[^1].Groups;
        return new TimeSpan(
            days: 0,
            hours: Parse("h"),
            minutes: Parse("m"),
            seconds: Parse("s"),
            milliseconds: Parse("ms"));

        // Each group must hold digits, or int.Parse throws; the invariant culture keeps the parse
        // independent of the user's locale.
        int Parse(string name) => int.Parse(last[name].Value, CultureInfo.InvariantCulture);
    }
}

/// <summary>
/// <c>r_device</c> : le renderer que le jeu choisit au démarrage. dx12, gl, ou toute autre valeur,
/// qui veut dire DirectX 11.
/// </summary>
public static class RendererCvar
{
    public const string Name = "r_device";
    public const string DirectX12 = "dx12";
    public const string DirectX11 = "dx11";

    /// <summary>
    /// Null, blank or unknown values all map to DirectX 11, so "dx11" need not appear in the file.
    /// </summary>
    public static Renderer Parse(string? value) => value?.Trim().ToLowerInvariant() switch
    {
        DirectX12 => Renderer.DirectX12,
        "gl" => Renderer.OpenGl,
        _ => Renderer.DirectX11,
    };

    /// <summary>La valeur à écrire dans le fichier pour demander ce renderer.</summary>
    public static string DeviceName(Renderer renderer) => renderer switch
    {
        Renderer.DirectX12 => DirectX12,
        Renderer.OpenGl => "gl",
        _ => DirectX11,
    };
}
