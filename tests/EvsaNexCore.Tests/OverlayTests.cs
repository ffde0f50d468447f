/*
 * Exercises how the overlay settings are stored, how panels are laid out and how the overlay input
 * behaves. OverlayStore and GuardedJsonFile load the JSON file and save it, and `LastRead` reports
 * what the last load found: missing, loaded, newer, set aside or locked. OverlayLayout places,
 * snaps, scales and normalises panels in pixel rectangles as pure functions of their arguments.
 * CtrlHold and TabletMode are stateful, so their tests feed steps in order and check each result
 * in turn.
 */
using System.Globalization;
using System.Text.Json;
using EvsaNex.Core.IO;
using EvsaNex.Core.Journal;
using EvsaNex.Core.Overlay;
using EvsaNex.Core.Settings;
using EvsaNex.Core.Tests.Support;

namespace EvsaNex.Core.Tests;

public sealed class OverlayTests
{
    /// <summary>
    /// Shared 1920×1080 monitor at the origin, so placement and snap results in these tests can be
    /// checked by hand.
    /// </summary>
    private static readonly PixelRect Monitor = new(0, 0, 1920, 1080);

    [Fact]
    public void OverlayStore_round_trip_keeps_a_moved_panel_and_Place_puts_it_on_the_monitor()
    {
        using var folder = new TempFolder();
        var paths = new AppPaths(folder.Path);
        var store = new OverlayStore(paths);
        var settings = store.Load();
        // With no file in the folder, the first load reports Missing and still returns usable
        // settings.
        Assert.Equal(FileReadOutcome.Missing, store.LastRead.Outcome);

        // TogglePanel makes the journal visible, which the reload below confirms. WithPanel then
        // moves and rescales it, and the outer `with` changes the drawer side and the hotkey.
        var moved = OverlayLayout.WithPanel(OverlayLayout.TogglePanel(settings, OverlayLayout.Journal), OverlayLayout.Journal,
            panel => panel with { X = 0.25, Y = 0.75, Scale = 1.25, Monitor = @"\\.\DISPLAY2" }) with
        {
            Side = DrawerSide.Left,
            Hotkey = new OverlayHotkey("F9"),
        };
        Assert.True(store.Save(moved));

        var reopened = new OverlayStore(paths);
        var back = reopened.Load();
        Assert.Equal(FileReadOutcome.Loaded, reopened.LastRead.Outcome);
        Assert.Equal((DrawerSide.Left, new OverlayHotkey("F9")), (back.Side, back.Hotkey));
        var journal = OverlayLayout.PanelOf(back, OverlayLayout.Journal);
        Assert.Equal(new OverlayPanelPlacement { Id = OverlayLayout.Journal, Visible = true, X = 0.25, Y = 0.75, Scale = 1.25, Monitor = @"\\.\DISPLAY2" }, journal);
        // Placement leaves a margin of 16 × the last argument and spreads the fraction over the
        // free space. With width 1920 − 32 − 400 = 1488, 0.25 × 1488 = 372, and with height 1080 −
        // 32 − 300 = 748, 0.75 × 748 = 561. The panel's own Scale of 1.25 does not change the
        // result, because the width and height passed in are used as they are.
        Assert.Equal(new PixelRect(16 + 372, 16 + 561, 400, 300), OverlayLayout.Place(journal, Monitor, 400, 300, 1));
        // The logbook was never moved, so its default placement shows here: 1504 = 16 + 1.0 × 1488
        // and 390 = 16 + 0.5 × 748.
        Assert.Equal(new PixelRect(1504, 390, 400, 300),
            OverlayLayout.Place(OverlayLayout.PanelOf(back, OverlayLayout.Logbook), Monitor, 400, 300, 1));
    }

    [Fact]
    public void A_file_from_a_newer_format_is_read_but_never_written_over()
    {
        using var folder = new TempFolder();
        // A FormatVersion higher than this build's, plus a property this build does not know.
        var path = folder.Write(OverlayStore.FileName, """{ "FormatVersion": 2, "Side": "Top", "Futur": { "a": 1 } }""");
        var before = File.ReadAllBytes(path);
        var store = new OverlayStore(new AppPaths(folder.Path));

        var settings = store.Load();

        Assert.Equal(DrawerSide.Top, settings.Side);
        Assert.Equal(FileReadOutcome.Newer, store.LastRead.Outcome);
        // Saving over a newer file is refused, and the bytes compared next prove the file was left
        // as it was.
        Assert.False(store.Save(settings with { Side = DrawerSide.Left }));
        Assert.Equal(before, File.ReadAllBytes(path));
    }

    [Fact]
    public void Fields_a_newer_build_added_survive_a_save_by_this_one()
    {
        using var folder = new TempFolder();
        // Same version but with an unknown property, which a save by this build must carry
        // through.
        var path = folder.Write(OverlayStore.FileName, """{ "FormatVersion": 1, "Futur": { "a": 1 } }""");
        var store = new OverlayStore(new AppPaths(folder.Path));

        Assert.True(store.Save(store.Load() with { Opacity = 0.8 }));

        using var saved = JsonDocument.Parse(File.ReadAllText(path));
        Assert.Equal(1, saved.RootElement.GetProperty("Futur").GetProperty("a").GetInt32());
        Assert.Equal(0.8, saved.RootElement.GetProperty("Opacity").GetDouble());
    }

    /// <summary>
    /// Covers text that is not JSON, a JSON null and a JSON array: any of them must be moved aside
    /// rather than loaded.
    /// </summary>
    [Theory]
    [InlineData("{ not json")]
    [InlineData("null")]
    [InlineData("[1, 2]")]
    public void A_damaged_file_is_set_aside_intact_and_the_defaults_start_afresh(string damaged)
    {
        using var folder = new TempFolder();
        var path = folder.Write(OverlayStore.FileName, damaged);
        var store = new OverlayStore(new AppPaths(folder.Path));

        var settings = store.Load();

        Assert.Equal(FileReadOutcome.SetAside, store.LastRead.Outcome);
        Assert.Equal(OverlayLayout.DefaultPanels(), settings.Panels);
        var keptAt = store.LastRead.KeptAt!;
        Assert.StartsWith("overlay.illisible-", Path.GetFileName(keptAt));
        Assert.Equal(damaged, File.ReadAllText(keptAt));
        // The damaged file is moved out of place, not copied, so the next save can create a fresh
        // one.
        Assert.False(File.Exists(path));
        Assert.True(store.Save(settings));
        Assert.True(File.Exists(path));
    }

    [Fact]
    public void A_second_damaged_file_set_aside_in_the_same_second_does_not_replace_the_first()
    {
        using var folder = new TempFolder();
        // Both set-asides fall in the same fixed second, so they would get the same time-stamped
        // name without the `-2` suffix checked below. The name takes its date and time from this
        // clock.
        var clock = new FixedClock(new DateTimeOffset(2025, 1, 31, 14, 25, 1, TimeSpan.Zero));
        // Damaged files go to the separate folder given as the second argument, not next to the
        // settings file.
        var file = new GuardedJsonFile(folder.Combine("overlay.json"), folder.Combine("abimes"), clock);
        var options = new JsonSerializerOptions();

        folder.Write("overlay.json", "{ first");
        Assert.Null(file.Read<OverlaySettings>(options, _ => false));
        folder.Write("overlay.json", "{ second");
        Assert.Null(file.Read<OverlaySettings>(options, _ => false));

        // The first set-aside keeps the plain name `overlay.illisible-20250131-142501.json`, and
        // the second one gets `-2` added instead of overwriting it.
        Assert.Equal("{ first", File.ReadAllText(folder.Combine("abimes", "overlay.illisible-20250131-142501.json")));
        Assert.Equal("{ second", File.ReadAllText(folder.Combine("abimes", "overlay.illisible-20250131-142501-2.json")));
    }

    [Fact]
    public void Content_this_build_cannot_use_is_set_aside_and_a_held_file_is_not_written_over()
    {
        using var folder = new TempFolder();
        var path = folder.Write("overlay.json", """{ "FormatVersion": 1 }""");
        var file = new GuardedJsonFile(path);
        var options = new JsonSerializerOptions();

        // Content that parses but that the `accepts` predicate rejects is set aside just like
        // unreadable content.
        Assert.Null(file.Read<OverlaySettings>(options, _ => false, accepts: _ => false));
        Assert.Equal(FileReadOutcome.SetAside, file.LastRead.Outcome);

        folder.Write("overlay.json", """{ "FormatVersion": 1 }""");
        // FileShare.None holds the file exclusively, so both the read and the write inside this
        // block meet a lock.
        using (new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
        {
            Assert.Null(file.Read<OverlaySettings>(options, _ => false));
            // A locked file reports Locked with its own path and is not set aside.
            Assert.Equal(new FileRead(FileReadOutcome.Locked, path), file.LastRead);
            Assert.False(file.TryWrite(new OverlaySettings(), options));
        }
    }

    [Fact]
    public void A_save_clears_only_the_leftovers_of_its_own_interrupted_writes()
    {
        using var folder = new TempFolder();
        // Only names of the form `overlay.json.` + 32 hex digits + `.tmp` count as leftovers of
        // this file's writes. A different middle part, or a tmp file of another settings file,
        // must survive.
        var leftover = folder.Write("overlay.json.0123456789abcdef0123456789abcdef.tmp", "half");
        var notes = folder.Write("overlay.json.notes.tmp", "keep");
        var other = folder.Write("settings.json.0123456789abcdef0123456789abcdef.tmp", "keep");
        var store = new OverlayStore(new AppPaths(folder.Path));

        Assert.True(store.Save(store.Load()));

        Assert.False(File.Exists(leftover));
        Assert.True(File.Exists(notes));
        Assert.True(File.Exists(other));
    }

    /// <summary>
    /// In the first row, at revision 0 the old default Ctrl+Alt+J becomes Alt+J. In the second, a
    /// player's own key is kept. In the third, at revision 1 even Ctrl+Alt+J stays as it is.
    /// </summary>
    [Theory]
    [InlineData("""{ "ShortcutsRevision": 0, "Hotkey": { "Key": "J", "Control": true, "Alt": true } }""", "J", false, true)]
    [InlineData("""{ "ShortcutsRevision": 0, "Hotkey": { "Key": "F9" } }""", "F9", false, false)]
    [InlineData("""{ "ShortcutsRevision": 1, "Hotkey": { "Key": "J", "Control": true, "Alt": true } }""", "J", true, true)]
    public void An_older_file_moves_only_the_old_default_shortcut(string json, string key, bool control, bool alt)
    {
        using var folder = new TempFolder();
        folder.Write(OverlayStore.FileName, json);

        var settings = new OverlayStore(new AppPaths(folder.Path)).Load();

        Assert.Equal(new OverlayHotkey(key, control, alt), settings.Hotkey);
        Assert.Equal(OverlaySettings.CurrentShortcutsRevision, settings.ShortcutsRevision);
    }

    /// <summary>
    /// In the first row the logbook sits at (1.0, 0.5) and the strip lands at (1.0, 0.0). In the
    /// second, a logbook moved to (0.3, 0.2) hands that same spot to the strip.
    /// </summary>
    [Theory]
    [InlineData("1.0", "0.5", 1.0, 0.0)]
    [InlineData("0.3", "0.2", 0.3, 0.2)]
    public void An_older_layout_gets_its_strip_from_the_logbook_and_the_duty_panel_leaves_the_old_spot(
        string logbookX, string logbookY, double stripX, double stripY)
    {
        using var folder = new TempFolder();
        // Revision 0 layout. The duty panel at (0.5, 0) must be moved away from that spot during
        // the upgrade.
        folder.Write(OverlayStore.FileName, $$"""
            { "LayoutRevision": 0, "Panels": [
              { "Id": "logbook", "X": {{logbookX}}, "Y": {{logbookY}} },
              { "Id": "conduite", "X": 0.5, "Y": 0 } ] }
            """);

        var settings = new OverlayStore(new AppPaths(folder.Path)).Load();

        Assert.Equal((stripX, stripY), (settings.Strip!.X, settings.Strip.Y));
        // The panel written as "conduite" at (0.5, 0) comes back under Duty at (0, 0).
        Assert.Equal((0.0, 0.0), (OverlayLayout.PanelOf(settings, OverlayLayout.Duty).X, OverlayLayout.PanelOf(settings, OverlayLayout.Duty).Y));
        Assert.Equal(OverlaySettings.CurrentLayoutRevision, settings.LayoutRevision);
    }

    [Fact]
    public void Normalize_rebuilds_a_hand_edited_file_into_one_sane_panel_per_kind()
    {
        // Settings built in code rather than loaded: a null entry, a duplicated logbook, an
        // unknown id, a visible settings panel, a journal out of range, a lone-letter hotkey, an
        // undefined side, and opacity, auto-close and volume values out of range.
        var settings = new OverlaySettings
        {
            Panels =
            [
                null!,
                new OverlayPanelPlacement { Id = OverlayLayout.Logbook, X = 0.2 },
                new OverlayPanelPlacement { Id = OverlayLayout.Logbook, X = 0.9 },
                new OverlayPanelPlacement { Id = "inconnu", X = 0.4 },
                new OverlayPanelPlacement { Id = OverlayLayout.Settings, Visible = true },
                new OverlayPanelPlacement { Id = OverlayLayout.Journal, X = double.NaN, Y = 7, Scale = 1.07 },
            ],
            Hotkey = new OverlayHotkey("Q"),
            TabletHotkey = OverlayHotkey.Default,
            Side = (DrawerSide)9,
            Opacity = 0.1,
            AutoCloseSeconds = 100,
            BeepVolume = double.NaN,
        };

        var normal = OverlayLayout.Normalize(settings);

        // One panel for each kind, in the order of `Kinds`. The null entry and the unknown id are
        // dropped.
        Assert.Equal(OverlayLayout.Kinds.Select(kind => kind.Id), normal.Panels!.Select(panel => panel.Id));
        // Of the two logbook entries, the first one (X 0.2) wins.
        Assert.Equal(0.2, OverlayLayout.PanelOf(normal, OverlayLayout.Logbook).X);
        Assert.False(OverlayLayout.PanelOf(normal, OverlayLayout.Settings).Visible);
        // A NaN X and a Y of 7 both end up at 1.0, and a Scale of 1.07 becomes 1.05.
        Assert.Equal((1.0, 1.0, 1.05), (OverlayLayout.PanelOf(normal, OverlayLayout.Journal).X,
            OverlayLayout.PanelOf(normal, OverlayLayout.Journal).Y, OverlayLayout.PanelOf(normal, OverlayLayout.Journal).Scale));
        // "Q" with no modifier is not a valid hotkey, so the default replaces it. The tablet key
        // equal to the overlay default is replaced by the tablet default.
        Assert.Equal(OverlayHotkey.Default, normal.Hotkey);
        Assert.Equal(OverlayHotkey.TabletDefault, normal.TabletHotkey);
        // Side 9 falls back to Right, opacity 0.1 rises to 0.4, 100 seconds is cut to 60, and a
        // NaN volume becomes 0.5.
        Assert.Equal((DrawerSide.Right, 0.4, 60, 0.5), (normal.Side, normal.Opacity, normal.AutoCloseSeconds, normal.BeepVolume));
    }

    /// <summary>
    /// With no saved key the tablet takes Ctrl+Alt+K, unless the overlay key or its edit variant
    /// already holds it; Alt+K's edit variant is Ctrl+Alt+K, so the tablet moves to Ctrl+Alt+L. A
    /// saved F9 is kept unless it equals the overlay key, and a saved lone "J" is not valid, so
    /// both fall back to Ctrl+Alt+K.
    /// </summary>
    [Theory]
    [InlineData("Ctrl+Alt+K", null, "Ctrl+Alt+L")]
    [InlineData("Alt+K", null, "Ctrl+Alt+L")]
    [InlineData("Alt+J", "F9", "F9")]
    [InlineData("F9", "F9", "Ctrl+Alt+K")]
    [InlineData("Alt+J", "J", "Ctrl+Alt+K")]
    public void The_tablet_key_never_claims_the_overlay_key_or_its_edit_variant(string overlay, string? saved, string expected)
    {
        Assert.Equal(Key(expected), OverlayLayout.TabletKeyFor(saved is null ? null : Key(saved), Key(overlay)));
    }

    /// <summary>
    /// Each row gives panel width, panel height, monitor width, monitor height, share and expected
    /// scale. A larger monitor raises the scale but not above 1.75. A panel too wide for its share
    /// lowers it, down to a floor of 0.40 at share 1.0 and 0.10 at share 0.5. A zero width leaves
    /// the scale at 1.0.
    /// </summary>
    [Theory]
    [InlineData(800, 600, 2560, 1440, 1.0, 1.30)]
    [InlineData(800, 600, 3840, 2160, 1.0, 1.75)]
    [InlineData(3000, 600, 1920, 1080, 1.0, 0.60)]
    [InlineData(20000, 600, 1920, 1080, 1.0, 0.40)]
    [InlineData(1200, 300, 1920, 1080, 0.5, 0.80)]
    [InlineData(20000, 300, 1920, 1080, 0.5, 0.10)]
    [InlineData(0, 600, 1920, 1080, 1.0, 1.0)]
    public void AutoScale_fits_the_monitor_within_comfort_and_floors(
        double width, double height, double monitorWidth, double monitorHeight, double share, double expected) =>
        Assert.Equal(expected, OverlayLayout.AutoScale(width, height, monitorWidth, monitorHeight, 1.0, share));

    /// <summary>
    /// First row: near the right and top edges, it glues to 1920 − 16 − 400 = 1504 and to 16.
    /// Second row: it glues to the right edge of the other panel (ending at 400) as 410, while Y
    /// goes to the grid at 504. Third row: far off screen, it is pulled back to 16 and 1080 − 16 −
    /// 300 = 764.
    /// </summary>
    [Theory]
    [InlineData(1500, 20, false, 1504, 16)]
    [InlineData(415, 503, true, 410, 504)]
    [InlineData(-200, 2000, false, 16, 764)]
    public void Snap_glues_to_edges_and_panels_else_the_grid_and_stays_on_screen(
        double x, double y, bool withOther, double expectedX, double expectedY)
    {
        PixelRect[] others = withOther ? [new PixelRect(100, 100, 300, 200)] : [];

        var snapped = OverlayLayout.Snap(new PixelRect(x, y, 400, 300), Monitor, others, 1);

        Assert.Equal(new PixelRect(expectedX, expectedY, 400, 300), snapped);
    }

    [Fact]
    public void FractionOf_undoes_Place_and_pins_a_panel_wider_than_the_screen()
    {
        // A second monitor to the right of the first. Its origin at 1920 checks that placement is
        // relative to the monitor.
        var second = new PixelRect(1920, 0, 2560, 1440);
        var placed = OverlayLayout.Place(new OverlayPanelPlacement { X = 0.25, Y = 0.5 }, second, 600, 400, 1.5);

        // The margin is 16 × 1.5 = 24. The free width is 2560 − 48 − 600 = 1912 and 0.25 × 1912 =
        // 478; the free height is 1440 − 48 − 400 = 992 and 0.5 × 992 = 496.
        Assert.Equal(new PixelRect(1920 + 24 + 478, 24 + 496, 600, 400), placed);
        Assert.Equal((0.25, 0.5), OverlayLayout.FractionOf(placed, second, 1.5));
        // A panel 3000 wide has no free width on a 2560 screen, so its X fraction is pinned to 0
        // rather than computed.
        Assert.Equal((0.0, 0.5), OverlayLayout.FractionOf(placed with { Width = 3000 }, second, 1.5));
    }

    [Fact]
    public void Holding_Ctrl_alone_opens_the_tablet_which_takes_the_mouse_until_driving_off_hands_the_keyboard_back()
    {
        var hold = new CtrlHold();
        // The tablet's speed limit comes from the built-in hours-of-service rules.
        var tablet = new TabletMode(JournalRules.BuiltIn.HoursOfService.ActionMaxKmh);
        var at = TimeSpan.FromSeconds(10);

        // The first sample of a Ctrl press does not promote it yet, but TakesMouse already returns
        // true while Ctrl is down.
        Assert.False(hold.Sample(at, isControlDown: true, isOtherKeyDown: false));
        Assert.True(OverlayInput.TakesMouse(false, tablet.IsActive, isControlDown: true, false));
        // Promotion happens once Ctrl has been held for DefaultHold.
        Assert.True(hold.Sample(at + CtrlHold.DefaultHold, true, false));
        // Speed is compared by size, so −3 counts as slow. A shown logbook then takes the
        // keyboard.
        Assert.Equal(TabletAction.FocusLogbook, tablet.CtrlHeld(-3, isLogbookShown: true));
        // Still the same press, so it is not promoted a second time.
        Assert.False(hold.Sample(at + 4 * CtrlHold.DefaultHold, true, false));
        Assert.True(OverlayInput.TakesMouse(false, tablet.IsActive, false, false) && OverlayInput.CanDrag(false, tablet.IsActive, false));
        // Losing the foreground only counts as losing the tablet once TabletFocusGrace has passed
        // in full.
        Assert.False(OverlayInput.TabletLost(tablet.IsActive, isOursInFront: false, OverlayInput.TabletFocusGrace - TimeSpan.FromMilliseconds(1)));
        Assert.True(OverlayInput.TabletLost(tablet.IsActive, isOursInFront: false, OverlayInput.TabletFocusGrace));

        // Driving exactly at MaxKmh keeps the tablet, and half a km/h above hands focus back to
        // the game.
        Assert.Equal(TabletAction.None, tablet.Follow(tablet.MaxKmh, true));
        Assert.Equal(TabletAction.FocusGame, tablet.Follow(tablet.MaxKmh + 0.5, true));
        Assert.False(OverlayInput.TakesMouse(false, tablet.IsActive, false, false) || OverlayInput.CanDrag(false, tablet.IsActive, false));
        // A shown game cursor makes the overlay take the mouse, but dragging still needs the
        // tablet or its other conditions.
        Assert.True(OverlayInput.TakesMouse(false, false, false, isGameCursorShown: true) && !OverlayInput.CanDrag(false, false, false));
    }

    [Theory]
    [InlineData("H_s H9h", "FocusLogbook FocusGame")]
    [InlineData("H0h C0h F0h", "None None None")]
    [InlineData("H-9s H8s", "TooFast FocusLogbook")]
    [InlineData("C9s C-8s", "None FocusLogbook")]
    [InlineData("H0s C20h", "FocusLogbook FocusLogbook")]
    [InlineData("C0s F_s F0h", "FocusLogbook None FocusGame")]
    [InlineData("H0s L L E", "FocusLogbook Released None None")]
    [InlineData("C0s R R", "FocusLogbook FocusGame None")]
    [InlineData("H0s E H0s", "FocusLogbook FocusGame FocusLogbook")]
    public void TabletMode_gives_the_keyboard_to_the_logbook_only_when_shown_and_slow(string script, string actions)
    {
        // H hotkey, C Ctrl held, F follow, L focus left, E Escape, R return button; then the speed (_ none) and s shown / h hidden.
        var tablet = new TabletMode(8);
        // Each step is parsed from text. "H-9s" means hotkey, speed −9, shown, and a one-letter
        // step such as "L" has no speed and counts as hidden.
        var done = script.Split(' ').Select(step =>
        {
            double? speed = step.Length > 2 && step[1..^1] != "_" ? double.Parse(step[1..^1], CultureInfo.InvariantCulture) : null;
            var shown = step[^1] == 's';
            // In these rows the hotkey at 9 is TooFast while Ctrl held at 9 gives None, and −8 is
            // slow enough at a limit of 8. A focus loss gives Released once and then None. Escape
            // and the return button give FocusGame while the tablet is open, and None after that.
            return step[0] switch
            {
                'H' => tablet.Hotkey(speed, shown),
                'C' => tablet.CtrlHeld(speed, shown),
                'F' => tablet.Follow(speed, shown),
                'L' => tablet.FocusLeft(),
                'E' => tablet.Escape(),
                _ => tablet.ReturnButton(),
            };
        });

        Assert.Equal(actions, string.Join(' ', done));
    }

    [Theory]
    [InlineData("0c 4c 5c 9c", "0010")]
    [InlineData("0c 2o 9c 20c", "0000")]
    [InlineData("0c 3- 4c 8c 9c", "00001")]
    [InlineData("0c 5c 6- 7c 12c", "01001")]
    public void CtrlHold_promotes_once_per_clean_press_held_long_enough(string samples, string promoted)
    {
        // Tenths of a second, then c Ctrl alone, o Ctrl with another key, - Ctrl released.
        var hold = new CtrlHold();

        // Times are in tenths of a second. Ctrl counts as down unless the sample ends in '-', and
        // another key counts as down only for 'o'.
        var results = samples.Split(' ').Select(sample => hold.Sample(
            TimeSpan.FromSeconds(int.Parse(sample[..^1], CultureInfo.InvariantCulture) / 10.0), sample[^1] != '-', sample[^1] == 'o'));

        // From these rows, the hold lies between 0.4 s and 0.5 s. A press spoiled by another key
        // never promotes. A new press after release counts from its own start: released at 0.3 s,
        // pressed again at 0.4 s, promoted at 0.9 s.
        Assert.Equal(promoted, string.Concat(results.Select(result => result ? '1' : '0')));
    }

    [Theory]
    [InlineData(150, 150, false)]
    [InlineData(100, 100, false)]
    [InlineData(300, 150, true)]
    [InlineData(150, 200, true)]
    [InlineData(420, 10, false)]
    [InlineData(450, 10, true)]
    public void The_logbook_pointer_passes_through_over_our_windows_and_is_centred_elsewhere(double x, double y, bool centred)
    {
        (double X, double Y)? expected = centred ? (200, 150) : null;

        // Inside the logbook (100..300 × 100..200) or inside the other window the pointer is left
        // alone, with the left and top edges counting as inside. On the right or bottom edge, or
        // anywhere else, the pointer is centred at (200, 150).
        Assert.Equal(expected, OverlayInput.PointerFor(new PixelRect(100, 100, 200, 100), x, y, [new PixelRect(400, 0, 50, 50)]));
    }

    [Theory]
    [InlineData("J", false, 0x4000u, 0x4Au, "Ctrl+J")]
    [InlineData("Alt+J", true, 0x4001u, 0x4Au, "Ctrl+Alt+J")]
    [InlineData("Ctrl+Alt+K", true, 0x4003u, 0x4Bu, "Ctrl+Alt+Maj+K")]
    [InlineData("F7", true, 0x4000u, 0x76u, "Ctrl+F7")]
    [InlineData("Maj+Fin", true, 0x4004u, 0x23u, "Ctrl+Maj+Fin")]
    [InlineData("Ctrl+Q", false, 0x4002u, 0u, "Ctrl+Maj+Q")]
    public void A_hotkey_registers_its_key_and_modifiers_and_a_lone_letter_is_refused(string text, bool valid, uint modifiers, uint virtualKey, string edit)
    {
        var hotkey = Key(text);

        // The modifier bits are a base of 0x4000 plus 1 for Alt, 2 for Ctrl and 4 for Maj. A lone
        // letter, or a letter with only Ctrl, is invalid, and for Ctrl+Q the key code is 0. The
        // edit variant adds Ctrl, or adds Maj when Ctrl is already there.
        Assert.Equal((text, valid, modifiers, virtualKey, edit), (hotkey.Display, hotkey.IsValid, hotkey.Modifiers, hotkey.VirtualKey, hotkey.EditVariant.Display));
    }

    /// <summary>
    /// The presets form a ring: Alt+J steps back to "Page suiv", and "Page suiv" steps forward to
    /// Alt+J. A key outside the presets (Alt+Maj+J, Maj+K, Ctrl+F7) starts from its nearest preset,
    /// and the invalid Ctrl+Q steps to Alt+J.
    /// </summary>
    [Theory]
    [InlineData("Alt+J", 1, "Ctrl+Alt+J")]
    [InlineData("Alt+J", -1, "Page suiv")]
    [InlineData("Page suiv", 1, "Alt+J")]
    [InlineData("Alt+Maj+J", 1, "Ctrl+Alt+J")]
    [InlineData("Ctrl+F7", -1, "F6")]
    [InlineData("Maj+K", 1, "Ctrl+Alt+L")]
    [InlineData("Ctrl+Q", 1, "Alt+J")]
    public void Step_turns_through_the_presets_from_the_nearest_one(string from, int direction, string expected) =>
        Assert.Equal(Key(expected), Key(from).Step(direction));

    /// <summary>
    /// Builds a hotkey from text such as "Ctrl+Alt+K": the part after the last '+' is the key, and
    /// each modifier counts if its name appears anywhere.
    /// </summary>
    private static OverlayHotkey Key(string text)
    {
        var parts = text.Split('+');
        return new OverlayHotkey(parts[^1], parts.Contains("Ctrl"), parts.Contains("Alt"), parts.Contains("Maj"));
    }

    /// <summary>
    /// Fixes the clock so that set-aside names are predictable. UTC as the local zone keeps the
    /// time in the file name equal to the given time.
    /// </summary>
    private sealed class FixedClock(DateTimeOffset now) : TimeProvider
    {
        public override DateTimeOffset GetUtcNow() => now;
        public override TimeZoneInfo LocalTimeZone => TimeZoneInfo.Utc;
    }
}
