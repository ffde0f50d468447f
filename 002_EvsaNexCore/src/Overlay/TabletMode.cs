// Tablet mode toggle: pure state, independent of WPF.
// Press the hotkey: the logbook takes the keyboard. Press it again (or Escape):
// back to the game. At speed, or when the logbook is no longer shown, the mode ends.
using System;

namespace EvsaNex.Core.Overlay;

/// <summary>
/// Decides when the logbook may hold the keyboard. The app injects the readings (speed,
/// whether the logbook is shown) at each call — this class does not ask for them, which
/// keeps every decision deterministic and testable.
/// </summary>
/// <remarks>
/// <list type="bullet">
/// <item><description>the hotkey raises the mode if the logbook is shown and the speed within
/// the limit, reports it as too fast otherwise; while the mode runs, it gives the keyboard back to the game;</description></item>
/// <item><description><b>CTRL held</b> raises the mode under the same conditions, and keeps an active mode as it is;</description></item>
/// <item><description>losing the keyboard ends the mode without asking anything more;</description></item>
/// <item><description>following the screen ends the mode and gives the keyboard back to the game when
/// the logbook is no longer shown or the speed is too high;</description></item>
/// <item><description>Escape and <see cref="ReturnButton"/> end the mode and give the keyboard back to the game;</description></item>
/// <item><description>detaching the game is handled by the caller through <see cref="Reset"/>.</description></item>
/// </list>
/// Not thread-safe: driven solely from the UI thread.
/// </remarks>
public sealed class TabletMode(double maxKmh)
{
    public double MaxKmh { get; } = maxKmh;

    /// <summary>True when the logbook holds the keyboard. Read by the app at each focus-lost.</summary>
    public bool IsActive { get; private set; }

    /// <summary>
    /// The hotkey: it raises the mode if the logbook is shown and the speed is within the limit,
    /// refused at speed (it reports it), and does nothing without logbook. While the mode runs,
    /// it gives the keyboard back to the game.
    /// </summary>
    public TabletAction Hotkey(double? speedKmh, bool isLogbookShown)
    {
        // While active the hotkey always hands the keyboard back, whatever the speed or the screen
        // shows.
        if (IsActive)
        {
            IsActive = false;
            return TabletAction.FocusGame;
        }
        // No logbook on screen: nothing happens and nothing is reported, unlike the speed refusal
        // below.
        if (!isLogbookShown) return TabletAction.None;
        // A null speed counts as within the limit. Math.Abs treats reversing the same as driving
        // forward: with MaxKmh 5, a reading of -12 km/h is refused.
        if (speedKmh is { } v && Math.Abs(v) > MaxKmh) return TabletAction.TooFast;
        IsActive = true;
        return TabletAction.FocusLogbook;
    }

    /// <summary>
    /// CTRL held: raises the mode when the logbook is shown and the speed is within the limit,
    /// without reporting a refusal. An active mode stays active and keeps the keyboard on the logbook.
    /// </summary>
    public TabletAction CtrlHeld(double? speedKmh, bool isLogbookShown)
    {
        // An active mode skips the checks, so holding CTRL at speed keeps the logbook focused;
        // only an inactive mode is gated.
        if (!IsActive && (!isLogbookShown || speedKmh is { } v && Math.Abs(v) > MaxKmh))
            return TabletAction.None;
        IsActive = true;
        return TabletAction.FocusLogbook;
    }

    /// <summary>
    /// Keyboard lost: the mode ends. If it is already off:
    /// nothing to do — the game's own touches pass through without raising a mode.
    /// </summary>
    public TabletAction FocusLeft()
    {
        // Released, not FocusGame: focus has already gone elsewhere, so the caller must not pull
        // it back.
        if (!IsActive) return TabletAction.None;
        IsActive = false;
        return TabletAction.Released;
    }

    /// <summary>Escape: ends the mode and gives the keyboard back to the game, if the mode was active.</summary>
    public TabletAction Escape()
    {
        if (!IsActive) return TabletAction.None;
        IsActive = false;
        return TabletAction.FocusGame;
    }

    /// <summary>
    /// The tablet's return button: same as <see cref="Escape"/>.
    /// </summary>
    public TabletAction ReturnButton() => Escape();

    /// <summary>
    /// The logbook is holding the keyboard and the speed + the reading of the screen are observed
    /// in the tick: if the logbook is no longer shown or the speed is too high, the mode ends and
    /// the keyboard goes back to the game. In the other cases, the mode remains as it was (re-entering
    /// it is what <see cref="Hotkey"/> does).
    /// </summary>
    public TabletAction Follow(double? speedKmh, bool isLogbookShown)
    {
        if (!IsActive)
            return TabletAction.None;

        // Same limit as Hotkey: a null speed never ends the mode, only a hidden logbook or a speed
        // whose absolute value exceeds MaxKmh does.
        if (!isLogbookShown || speedKmh is { } v && Math.Abs(v) > MaxKmh)
        {
            IsActive = false;
            return TabletAction.FocusGame;
        }
        // Follow never turns the mode on; entering it is left to Hotkey and CtrlHeld.
        return TabletAction.None;
    }

    /// <summary>Stands the tablet down — the game detached or went away: the mode finishes.</summary>
    public void Reset() => IsActive = false;
}
