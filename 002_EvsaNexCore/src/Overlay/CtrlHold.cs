namespace EvsaNex.Core.Overlay;

/// <summary>The Ctrl-hold interaction gate, in pure code: a sampler of key state against an injected
/// clock, not an event stream.</summary>
public sealed class CtrlHold
{
    /// <summary>Hold threshold: Ctrl must stay down this long before the logbook takes the mouse.</summary>
    public static readonly TimeSpan DefaultHold = TimeSpan.FromSeconds(0.5);

    private TimeSpan? _since;
    private bool _spent;

    public CtrlHold(TimeSpan hold) => Hold = hold;

    public CtrlHold() : this(DefaultHold)
    {
    }

    public TimeSpan Hold { get; }

    /// <summary>Feed one sample (monotonic clock, Ctrl down, any OTHER key down). Returns true exactly
    /// once — on the sample the logbook is promoted; the chord meant for the game (Ctrl+C) never counts.</summary>
    public bool Sample(TimeSpan now, bool isControlDown, bool isOtherKeyDown)
    {
        // Releasing Ctrl resets both the timer and the spent flag, so the next press starts fresh.
        if (!isControlDown)
        {
            _since = null;
            _spent = false;
            return false;
        }
        // Once promoted or spoiled by another key, nothing more happens until Ctrl is released.
        if (_spent)
            return false;
        if (isOtherKeyDown)
        {
            _spent = true; // Ctrl+key meant for the game: never promote this press
            return false;
        }

        // The hold timer starts on the first clean Ctrl sample and is only cleared on release.
        _since ??= now;
        if (now - _since.Value < Hold)
            return false;

        _spent = true;
        return true;
    }
}
