using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace EvsaNex.Core.Overlay;

/// <summary>
/// Overlay settings. Like the UI settings, this file starts with a version
/// number: unknown fields written by a newer MSI are preserved instead of being
/// erased by an older update.
/// </summary>
public sealed record OverlaySettings
{
    public const int CurrentFormatVersion = 1;
    public const int CurrentShortcutsRevision = 1;
    public const int CurrentLayoutRevision = 2;
    public const int MinAutoCloseSeconds = 3;
    public const int MaxAutoCloseSeconds = 60;
    public const double MinOpacity = 0.4;

    /// <summary>
    /// Compared on load against CurrentFormatVersion; a file with a higher number is treated as
    /// written by a newer version and is not overwritten.
    /// </summary>
    public int FormatVersion { get; init; } = CurrentFormatVersion;

    /// <summary>
    /// Catches every JSON property this record does not declare, so a save by this version writes
    /// back the fields a newer version added.
    /// </summary>
    [JsonExtensionData]
    public Dictionary<string, JsonElement>? NewerFields { get; init; }

    public bool Enabled { get; init; } = true;

    public OverlayHotkey Hotkey { get; init; } = OverlayHotkey.Default;

    /// <summary>
    /// Which revision of the shortcuts this file holds; a file from an older
    /// revision is upgraded on reading (see <see cref="WithCurrentShortcuts"/>).
    /// </summary>
    public int ShortcutsRevision { get; init; }

    /// <summary>
    /// Only a hotkey still equal to the previous default is moved to the new default; a hotkey the
    /// user chose is kept as it is.
    /// </summary>
    public OverlaySettings WithCurrentShortcuts()
    {
        // A missing revision reads as 0, so a file from before revisions existed always goes
        // through the upgrade.
        if (ShortcutsRevision >= CurrentShortcutsRevision) return this;
        return this with
        {
            Hotkey = Hotkey == OverlayHotkey.PreviousDefault ? OverlayHotkey.Default : Hotkey,
            ShortcutsRevision = CurrentShortcutsRevision
        };
    }

    // Page and logbook identified by their stable key (LogbookPage.Key, a driver
    // file's Key) rather than their position: adopting the duty, the reservation
    // or an appearance changes that order.
    public string LogbookPage { get; init; } = "accueil";
    public string LogbookDriverFile { get; init; } = DriverFileState.Roster.Key;
    public bool LogbookCompact { get; init; } = true;

    /// <summary>
    /// Where the strip stands. Null tied to the panel that hosted it (the speed
    /// beside the logbook) before it became the popup triggered by its button:
    /// that gets one's own place.
    /// </summary>
    public OverlayPanelPlacement? Strip { get; init; }

    /// <summary>
    /// Which version of the panel layout this file holds; a file from an older
    /// version is upgraded on reading (see <see cref="WithCurrentLayout"/>).
    /// </summary>
    public int LayoutRevision { get; init; }

    public OverlaySettings WithCurrentLayout()
    {
        // A file already at or past the current layout revision is returned untouched, so each
        // step below runs at most once per file.
        if (LayoutRevision >= CurrentLayoutRevision) return this;
        var result = this;

        // As long as the panels lived one in 6 columns, a desk on the middle
        // column was a left-right coordinate on a strip, in steps of 1/6 — not
        // an anchor of its own, and far from the roster, on the other side.
        if (result.LayoutRevision < 1)
        {
            var logbook = result.PanelOf("logbook");
            var kind = OverlayLayout.KindOf("logbook");
            // Positions are fractions, so a tolerance of 1e-6 stands in for equality when testing
            // whether the logbook still sat at its default place.
            var wasSharingTheColumn =
                System.Math.Abs(logbook.X - kind.DefaultX) < 1e-6 &&
                System.Math.Abs(logbook.Y - kind.DefaultY) < 1e-6;
            // An existing Strip placement wins; only a file without one gets a place derived from
            // the logbook panel.
            result = result with
            {
                Strip = result.Strip ?? (wasSharingTheColumn
                    ? logbook with { X = 1.0, Y = 0.0 }
                    : logbook)
            };
        }

        // The desk stood on the speed's line, the speed in front of it and the
        // roster higher: now there are moves to make, it is the logbook that must be visible.
        if (result.LayoutRevision < 2)
        {
            // Panels may be null on a file that has not been normalized yet, and entries may be
            // null too; both cases skip this step.
            var duty = result.Panels?.FirstOrDefault(panel => panel?.Id == "conduite");
            if (duty is not null &&
                System.Math.Abs(duty.X - OverlayLayout.DutyOldDefaultX) < 1e-6 && System.Math.Abs(duty.Y - OverlayLayout.DutyOldDefaultY) < 1e-6)
            {
                var kind = OverlayLayout.KindOf("conduite");
                result = result with
                {
                    Panels = [..result.Panels.Select(panel => panel == duty
                        ? panel with { X = kind.DefaultX, Y = kind.DefaultY }
                        : panel)]
                };
            }
        }

        // Stamping the revision last means a file read twice is never shifted twice.
        return result with { LayoutRevision = CurrentLayoutRevision };
    }

    public DrawerSide Side { get; init; } = DrawerSide.Right;

    /// <summary>
    /// True by default: the panel stays where it was put, until its close button is
    /// pressed. Putting the panel down is taking its place.
    /// </summary>
    public bool StayOpen { get; init; } = true;

    /// <summary>
    /// Expected to stay between MinAutoCloseSeconds and MaxAutoCloseSeconds, 3 to 60.
    /// </summary>
    public int AutoCloseSeconds { get; init; } = 8;
    public double Opacity { get; init; } = 0.94;
    public bool ShowTabWhenClosed { get; init; } = true;

    public bool HideFromCapture { get; init; } = true;

    /// <summary>
    /// Each panel's place, one's own — the solid blocks on the right by default
    /// (the corner dealt to the speed). Null only on a file that has not been
    /// read: OverlayLayout.Normalize restores it then, including the mirror of
    /// the third speed and any panel an old version did not know.
    /// </summary>
    public IReadOnlyList<OverlayPanelPlacement>? Panels { get; init; } =
        OverlayLayout.DefaultPanels();

    /// <summary>
    /// One panel's saved placement, falling back to the default. Unlike OverlayLayout.PanelOf it
    /// also reads a file not normalized yet, where the list or its entries may be null.
    /// </summary>
    public OverlayPanelPlacement PanelOf(string id) =>
        Panels?.FirstOrDefault(panel => panel?.Id == id) ??
        OverlayLayout.DefaultPanels().First(panel => panel.Id == id);

    /// <summary>Whether the speed of travel plays a beep at each speed-limit crossing (overlay file).</summary>
    public bool BeepEnabled { get; init; } = true;

    /// <summary>Volume between 0.0 and 1.0 (overlay file).</summary>
    public double BeepVolume { get; init; } = DefaultBeepVolume;

    /// <summary>The tablet button calls for the logbook FOR keyboard + touch into the game.</summary>
    public OverlayHotkey TabletHotkey { get; init; } = OverlayHotkey.TabletDefault;

    /// <summary>A tappable button in the logbook: hold it down while <see cref="TabletHotkey"/> is held down.</summary>
    public bool CtrlHoldEnabled { get; init; } = true;

    public const double DefaultBeepVolume = 0.5;
}
