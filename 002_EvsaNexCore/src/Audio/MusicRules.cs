namespace EvsaNex.Core.Audio;

/// <summary>Everything the background music may know about the moment.</summary>
public sealed record MusicFacts(
    bool HasSongs,
    bool IsAutomatedRun,
    bool IsWindowShown,
    bool IsGameRunning,
    bool IsInstalling);

/// <summary>What the music should do: play it or not, how loud, and how it fades.</summary>
public sealed record MusicCue(bool ShouldPlay, double Volume, TimeSpan Fade);

/// <summary>
/// The one place the music rules live. A noise is only "on" when <i>every</i> fact
/// agrees, so a new reason to stay silent is one more condition here — never another
/// check scattered over the window, the tray and the settings page.
/// </summary>
public static class MusicRules
{
    /// <summary>The slow disappearing when the game starts.</summary>
    public static readonly TimeSpan GameFade = TimeSpan.FromSeconds(2.5);

    /// <summary>The slow appearing of a song when we start playing it.</summary>
    public static readonly TimeSpan FadeIn = TimeSpan.FromSeconds(1.5);

    /// <summary>The ordinary toggles (the button, the tray) that nothing waits on.</summary>
    public static readonly TimeSpan QuickFade = TimeSpan.FromMilliseconds(400);

    /// <summary>The downloads' one yes/no: true exactly when the music would play.</summary>
    public static bool DownloadsMayRun(MusicFacts facts, AudioSettings settings) =>
        Cue(facts, settings).ShouldPlay;

    /// <summary>The cue for the next song, given what is true right now.</summary>
    public static MusicCue Cue(MusicFacts facts, AudioSettings settings)
    {
        // Every fact must agree before music plays; a zero level counts as silence even when not
        // muted, so the cue never plays at volume 0.
        bool play = facts.HasSongs && !facts.IsAutomatedRun && facts.IsWindowShown
            && !facts.IsGameRunning && !facts.IsInstalling
            && !settings.MusicMuted && settings.MusicLevel > 0;
        // When silent, a running game wins over every other reason, so starting the game always
        // fades over 2.5 s rather than the 400 ms toggle fade.
        TimeSpan fade = play ? FadeIn : facts.IsGameRunning ? GameFade : QuickFade;
        // Volume is 0 whenever the cue is silent, whatever the setting says.
        return new MusicCue(play, play ? settings.MusicLevel : 0, fade);
    }
}
