using System;
using System.Collections.Generic;
using System.Linq;
using EvsaNex.Core.Localization;

namespace EvsaNex.Core.Overlay;

/// <summary>An overlay panel by its nature: data panels (the driver's company logbook, en route, journal, rewards, time
/// left) can be looked at without opening EvsaNex; the settings panel is a tool.</summary>
public sealed record OverlayPanelKind(string Id, string Title, string Description, bool IsData,
    double DefaultX, double DefaultY, bool DefaultVisible);

/// <summary>The laying-out engine: the panel natures, the default placement, and the pure mathematics of moving, scaling,
/// snapping and fitting panels to the screen. No disk and no Windows API here, so tests can pin every rule.</summary>
public static class OverlayLayout
{
    /// <summary>Saved id of the logbook panel, the company tablet shown as one window.</summary>
    public const string Logbook = "logbook";
    /// <summary>Saved id of the en-route panel.</summary>
    public const string EnRoute = "en-route";
    /// <summary>Saved id of the journal panel.</summary>
    public const string Journal = "journal";
    /// <summary>Saved id of the rewards panel.</summary>
    public const string Rewards = "recompenses";
    /// <summary>Saved id of the driving-time panel, which only shows when the driving-time mode is on.</summary>
    public const string Duty = "conduite";
    /// <summary>Saved id of the settings panel.</summary>
    public const string Settings = "reglages";
    /// <summary>Smallest scale the presets offer.</summary>
    public const double MinScale = 0.6;
    /// <summary>Largest scale the presets offer.</summary>
    public const double MaxScale = 2.0;
    /// <summary>Scale increment of one preset step.</summary>
    public const double ScaleStep = 0.05;
    /// <summary>Distance from a monitor edge the panel keeps, in effective (96 dpi) pixels.</summary>
    public const double EdgeMargin = 16;
    /// <summary>Gap between a panel and an adjacent one while snapping, in effective pixels.</summary>
    public const double PanelGap = 10;
    /// <summary>Snap distance, in effective pixels.</summary>
    public const double SnapDistance = 18;
    /// <summary>Grid the placement snaps onto when no edge is near, in effective pixels.</summary>
    public const double Grid = 8;
    /// <summary>Default horizontal fraction of the logbook's compact strip: the right edge.</summary>
    public const double StripDefaultX = 1;
    /// <summary>Former default horizontal fraction of the duty panel, kept as a recognised value.</summary>
    public const double DutyOldDefaultX = 0.5;
    /// <summary>Former default vertical fraction of the duty panel.</summary>
    public const double DutyOldDefaultY = 0;
    /// <summary>Default vertical fraction of the compact strip: the top edge.</summary>
    public const double StripDefaultY = 0;
    /// <summary>Widest share of the monitor the logbook's compact strip may claim: half of it.</summary>
    public const double StripMaxShare = 0.5;
    /// <summary>Monitor height the overlay's preset sizes are measured on.</summary>
    public const double ReferenceMonitorHeight = 1080;
    /// <summary>Ceiling on the scale the overlay applies when it fits the monitor: 175 percent.</summary>
    public const double MaxComfort = 1.75;
    /// <summary>Smallest scale the fit may force on a panel free to take the whole monitor: 40 percent.</summary>
    public const double MinFit = 0.4;

    /// <summary>Catalogue of panels, in display order.</summary>
    public static readonly IReadOnlyList<OverlayPanelKind> Kinds =
    [
        new(Logbook, "Logbook",
            "La tablette de ta compagnie : carnet, répartition, chauffeurs, camions, livraisons, trésorerie, prêts",
            true, DefaultX: 1.0, DefaultY: 0.5, DefaultVisible: true),
        new(EnRoute, "En route",
            "Vitesse, chargement, destination, distance, carburant, dommages", true, 1.0, 0.04, false),
        new(Journal, "Journal", "Tes livraisons et tes km d'aujourd'hui", true, 1.0, 0.72, false),
        new(Rewards, "Récompenses", RewardsDescription(5400), true, 1.0, 1.0, false),
        // Visible by default.
        new(Duty, "Temps de conduite restant",
            "Ce qu'il te reste à rouler dans ta journée (mode Logbook), ambre sous la barre d'avertissement",
            true, DefaultX: 0.0, DefaultY: 0.0, DefaultVisible: true),
        new(Settings, "Réglages de l'overlay", "Les panneaux, le côté, la touche",
            false, 0.5, 0.4, false),
    ];

    /// <summary>The rewards panel's blurb, pointing at the driver's actual threshold, one hour and thirty minutes by
    /// default (5400 seconds).</summary>
    public static string RewardsDescription(int qualifyingSeconds) =>
        Messages.Fill("Ton temps de route d'aujourd'hui pour le bonbon ({time})", ("time", Messages.FormatPlay(qualifyingSeconds)));

    /// <summary>A kind's blurb, with the rewards panel's being the driver's threshold rather than the internal default.</summary>
    public static string DescriptionOf(OverlayPanelKind kind, int qualifyingSeconds) =>
        kind.Id == Rewards ? RewardsDescription(qualifyingSeconds) : kind.Description;

    /// <summary>Looks a panel kind up by id.</summary>
    public static OverlayPanelKind? KindOf(string id) => Kinds.FirstOrDefault(kind => kind.Id == id);

    /// <summary>Canonical placement: one panel per kind, at its default spot and size, in display order.</summary>
    public static IReadOnlyList<OverlayPanelPlacement> DefaultPanels() =>
        [.. Kinds.Select(kind => new OverlayPanelPlacement
        {
            Id = kind.Id, Visible = kind.DefaultVisible, X = kind.DefaultX, Y = kind.DefaultY, Scale = 1.0,
        })];

    /// <summary>Normalises a (possibly hand-edited) overlay configuration: one panel per kind in display order,
    /// fractions clamped, scales quantised to the preset grid, the tablet key kept clear of the overlay's, the volume,
    /// auto-close delay and opacity into reach, and an unknown side replaced.</summary>
    public static OverlaySettings Normalize(OverlaySettings settings)
    {
        // A null list counts as empty, and null entries are dropped. When an id appears more than
        // once, the first entry wins, and ids with no kind are ignored because only Kinds is
        // walked below.
        var saved = (settings.Panels ?? [])
            .Where(panel => panel is not null)
            .GroupBy(panel => panel.Id)
            .ToDictionary(group => group.Key, group => group.First());
        // The result always has exactly one placement per kind, in catalogue order, whatever the
        // saved list held.
        var panels = Kinds.Select(kind =>
        {
            // A kind missing from the saved list comes back at its catalogue spot and visibility.
            var fallback = new OverlayPanelPlacement { Id = kind.Id, Visible = kind.DefaultVisible, X = kind.DefaultX, Y = kind.DefaultY };
            if (!saved.TryGetValue(kind.Id, out var previous)) return fallback;
            return new OverlayPanelPlacement
            {
                Id = kind.Id,
                // The settings panel is a tool and never data: it never starts visible.
                Visible = kind.IsData ? previous.Visible : false,
                X = Fraction(previous.X, kind.DefaultX),
                Y = Fraction(previous.Y, kind.DefaultY),
                Scale = ClampScale(previous.Scale),
                Monitor = previous.Monitor ?? string.Empty,
            };
        }).ToList();
        // An invalid or missing overlay key is replaced first, because the tablet key is checked
        // against the final overlay key.
        var hotkey = settings.Hotkey is { IsValid: true } hk ? hk : OverlayHotkey.Default;
        // The tablet key must not collide with the overlay's.
        var tablet = TabletKeyFor(settings.TabletHotkey, hotkey);
        // Out-of-range values are clamped rather than rejected, so a hand-edited file still loads.
        // Non-finite volume and opacity fall back to 0.5 and 0.94.
        return settings with
        {
            Hotkey = hotkey,
            TabletHotkey = tablet,
            BeepVolume = double.IsFinite(settings.BeepVolume) ? Math.Clamp(settings.BeepVolume, 0, 1) : OverlaySettings.DefaultBeepVolume,
            LogbookPage = OverlayLogbook.Normalize(settings.LogbookPage),
            LogbookDriverFile = DriverFileState.Parse(settings.LogbookDriverFile).Key,
            // Keeps the side if it exists, otherwise takes the right edge.
            Side = Enum.IsDefined(settings.Side) ? settings.Side : DrawerSide.Right,
            AutoCloseSeconds = Math.Clamp(settings.AutoCloseSeconds, OverlaySettings.MinAutoCloseSeconds, OverlaySettings.MaxAutoCloseSeconds),
            Opacity = double.IsFinite(settings.Opacity) ? Math.Clamp(settings.Opacity, OverlaySettings.MinOpacity, 1.0) : 0.94,
            Panels = panels,
            // The compact strip's placement is normalised like a panel even though it is no kind of its own.
            Strip = settings.Strip is { } strip
                ? new OverlayPanelPlacement
                {
                    Id = Logbook,
                    Visible = true,
                    X = Fraction(strip.X, StripDefaultX),
                    Y = Fraction(strip.Y, StripDefaultY),
                    Scale = ClampScale(strip.Scale),
                    Monitor = strip.Monitor ?? string.Empty,
                }
                : null,
        };
    }

    /// <summary>The tablet's pick when it is valid and free; otherwise the default, stepped until it no longer claims
    /// the overlay's key (<see cref="OverlayHotkey.Step"/>).</summary>
    public static OverlayHotkey TabletKeyFor(OverlayHotkey? saved, OverlayHotkey overlayKey)
    {
        // A saved key is kept only when it is valid and does not collide with the overlay key. Any
        // other saved value falls back to the tablet default.
        if (saved is { IsValid: true } hk && !hk.Collides(overlayKey)) return hk;
        var key = OverlayHotkey.TabletDefault;

        var steps = 0;
        // The step count is bounded by the preset count so the loop ends even if every step still
        // collides; the last stepped key is returned either way.
        while (key.Collides(overlayKey) && steps++ < OverlayHotkey.Presets.Count)
            key = key.Step(1);
        // Every preset claims the overlay's key, which no shipped default does.
        return key;
    }

    /// <summary>The panels back in their default places and the strip back to its default.</summary>
    public static OverlaySettings ResetLayout(OverlaySettings settings) =>
        settings with { Panels = DefaultPanels(), Strip = null };

    /// <summary>Whether a panel appears this run. The duty panel also needs the driving-time mode on.</summary>
    public static bool IsShown(OverlaySettings settings, string id, bool isModeOn) =>
        PanelOf(settings, id).Visible && (id != Duty || isModeOn);

    /// <summary>One panel's saved placement, falling back to the default.</summary>
    public static OverlayPanelPlacement PanelOf(OverlaySettings settings, string id) =>
        settings.Panels.FirstOrDefault(panel => panel.Id == id) ??
        DefaultPanels().First(panel => panel.Id == id);

    /// <summary>The logbook's compact strip placement, its own default when the driver never moved it.</summary>
    public static OverlayPanelPlacement StripPlacement(OverlaySettings settings)
    {
        // A null strip means the driver never moved it, which is also what ResetLayout writes
        // back.
        var placement = settings.Strip;
        // A saved strip is forced to the logbook id and to visible, so visibility always comes
        // from the logbook panel via PlacementOf.
        return placement is null
            ? new OverlayPanelPlacement { Id = Logbook, X = StripDefaultX, Y = StripDefaultY, Scale = 1.0 }
            : placement with
            {
                // The strip is never hidden on its own.
                Id = Logbook,
                Visible = true,
            };
    }

    /// <summary>The placement a panel actually shows by: the logbook's strip when the logbook is compact, with the
    /// logbook's own visibility; every other panel reads its own place.</summary>
    public static OverlayPanelPlacement PlacementOf(OverlaySettings settings, string id) =>
        id == Logbook && settings.LogbookCompact
            ? StripPlacement(settings) with { Visible = PanelOf(settings, Logbook).Visible }
            : PanelOf(settings, id);

    /// <summary>The widest share of the monitor a panel may claim at placement: half for the compact logbook strip,
    /// the whole monitor for everything else.</summary>
    public static double MaxShareOf(OverlaySettings settings, string id) =>
        id == Logbook && settings.LogbookCompact ? StripMaxShare : 1.0;

    /// <summary>Updates the place of a panel, the strip's when the logbook is compact.</summary>
    public static OverlaySettings WithPlacement(OverlaySettings settings, string id,
        Func<OverlayPanelPlacement, OverlayPanelPlacement> change) =>
        id == Logbook && settings.LogbookCompact
            ? settings with { Strip = change(StripPlacement(settings)) }
            : WithPanel(settings, id, change);

    /// <summary>Updates one panel's placement; the others are kept as they are.</summary>
    public static OverlaySettings WithPanel(OverlaySettings settings, string id,
        Func<OverlayPanelPlacement, OverlayPanelPlacement> change) =>
        settings with
        {
            Panels = settings.Panels.Select(panel => panel.Id == id ? change(panel) : panel).ToList(),
        };

    /// <summary>Toggles a data panel's visibility; the settings panel and unknown ids are left alone.</summary>
    public static OverlaySettings TogglePanel(OverlaySettings settings, string id)
    {
        // Only data kinds toggle. An unknown id has no kind, so the settings come back unchanged.
        var kind = KindOf(id);
        // The change applies only if the panel is in the list; WithPanel adds no missing panel.
        return kind is not { IsData: true } ? settings : WithPanel(settings, id, panel => panel with { Visible = !panel.Visible });
    }

    /// <summary>Clamps and quantises a scale to <see cref="ScaleStep"/> steps between
    /// <see cref="MinScale"/> and <see cref="MaxScale"/>.</summary>
    public static double ClampScale(double scale)
    {
        // Non-finite input would survive Math.Clamp as NaN, so it is caught here.
        if (!double.IsFinite(scale)) return 1.0;
        // Rounds to the nearest step, then to two decimals to shed floating noise. For example,
        // 1.07 gives round(21.4) = 21 steps, which is 1.05. A NaN or infinite scale becomes 1.0.
        var steps = Math.Round(scale / ScaleStep);
        return Math.Clamp(Math.Round(steps * ScaleStep, 2), MinScale, MaxScale);
    }

    /// <summary>Computes the scale, floored to the preset grid, at which a panel of the given content size fits a
    /// monitor with margins. The monitor's height against <see cref="ReferenceMonitorHeight"/> sets a comfort scale
    /// between 1 and <see cref="MaxComfort"/>; the panel shrinks below it only when the content overflows the monitor,
    /// or the share given by <paramref name="maxWidthShare"/>, but never below <see cref="MinFit"/> for a panel free
    /// to take the whole monitor, or a tenth for one limited to a share.</summary>
    public static double AutoScale(double contentWidth, double contentHeight,
        double monitorWidth, double monitorHeight, double userScale, double maxWidthShare = 1.0)
    {
        // Empty, negative or non-finite inputs return the neutral scale 1.0 instead of dividing by
        // zero.
        if (contentWidth <= 0 || contentHeight <= 0 || monitorWidth <= 0 || monitorHeight <= 0 ||
            !double.IsFinite(userScale) || userScale <= 0)
        {
            return 1.0;
        }

        // Monitors shorter than the reference height never scale below 1 here; only rawFit can
        // shrink the panel.
        var comfort = Math.Clamp(monitorHeight / ReferenceMonitorHeight, 1, MaxComfort);
        var rawFit = Math.Min(
            (monitorWidth - EdgeMargin * 2) / (contentWidth * userScale),
            (monitorHeight - EdgeMargin * 2) / (contentHeight * userScale));
        // A panel limited to a share of the monitor's width must fit in that share.
        if (maxWidthShare is > 0 and < 1)
            rawFit = Math.Min(rawFit, monitorWidth * maxWidthShare / (contentWidth * userScale));

        // A panel held to a share of the width gets the lower floor so it can still shrink enough
        // to fit that share.
        var floor = maxWidthShare is > 0 and < 1 ? 0.1 : MinFit;
        // The 1e-9 keeps a product that lands a hair under a step from dropping a whole step. For
        // example, a 2560×1440 monitor gives comfort 1440/1080 ≈ 1.333. An 800×600 panel at user
        // scale 1 fits at min(2528/800, 1408/600) ≈ 2.35, so comfort wins and floors to 1.30. The
        // result is capped at MaxComfort even when MaxScale is higher, and a share-limited panel
        // may drop to 0.1.
        return Math.Clamp(Math.Round(Math.Floor((Math.Min(comfort, rawFit) + 1e-9) / ScaleStep) * ScaleStep, 2), floor, MaxComfort);
    }

    /// <summary>The new preset scale after the driver resized a panel with a drag: proportional to the width change.</summary>
    public static double ScaleAfterResize(double startScale, double startWidth, double newWidth) =>
        startWidth <= 0 ? ClampScale(startScale) : ClampScale(startScale * newWidth / startWidth);

    /// <summary>Absolute placement of a panel on a monitor: the position is the remembered fraction of what space is left
    /// beside the panel, so a change of monitor or of panel size keeps it proportionally well. Returns device pixels.</summary>
    public static PixelRect Place(OverlayPanelPlacement panel, PixelRect monitor,
        double width, double height, double dpiScale)
    {
        // Margins are kept in effective pixels, so they are converted to device pixels with the
        // monitor's DPI scale.
        var margin = EdgeMargin * dpiScale;
        // Free space never goes negative. A panel larger than the monitor is pinned at the margin
        // whatever its fraction.
        var freeX = Math.Max(0, monitor.Width - width - margin * 2);
        var freeY = Math.Max(0, monitor.Height - height - margin * 2);
        // For example, a 1920-wide monitor and a 400-wide panel at DPI scale 1 give freeX = 1920 −
        // 400 − 32 = 1488. X = 1 puts the left edge at 16 + 1488 = 1504, so the right edge sits 16
        // pixels from the monitor edge.
        return new PixelRect(
            Math.Round(monitor.X + margin + Fraction(panel.X, 1) * freeX),
            Math.Round(monitor.Y + margin + Fraction(panel.Y, 0) * freeY),
            width,
            height);
    }

    /// <summary>Panel position as fractions of the free space: the inverse of <see cref="Place"/> for a panel that
    /// fits. A panel wider than the screen has no left or no right margin left, its fraction is clamped.</summary>
    public static (double X, double Y) FractionOf(PixelRect rect, PixelRect monitor, double dpiScale)
    {
        var margin = EdgeMargin * dpiScale;
        // Unlike Place, free space is not floored at zero here. The freeX <= 0 test below returns
        // 0 for a panel with no room.
        var freeX = monitor.Width - rect.Width - margin * 2;
        var freeY = monitor.Height - rect.Height - margin * 2;
        var x = freeX <= 0 ? 0 : (rect.X - monitor.X - margin) / freeX;
        var y = freeY <= 0 ? 0 : (rect.Y - monitor.Y - margin) / freeY;
        // Fractions are rounded to four decimals so saved values stay short and a move-and-return
        // settles on the same figure.
        return (Math.Round(Math.Clamp(x, 0, 1), 4), Math.Round(Math.Clamp(y, 0, 1), 4));
    }

    /// <summary>Snaps a moving panel's position on screen edges, the screen's centre and other panels, back in the work
    /// area. Candidates compare each pair of edges (left glued to left, left glued to right, plus the mirrors), the
    /// nearest within <see cref="SnapDistance"/> wins, else the nearest <see cref="Grid"/> multiple from the margin.</summary>
    public static PixelRect Snap(PixelRect moving, PixelRect monitor,
        IEnumerable<PixelRect> others, double dpiScale)
    {
        var margin = EdgeMargin * dpiScale;
        var gap = PanelGap * dpiScale;
        var reach = SnapDistance * dpiScale;
        var rects = others.ToList();

        // Monitor stops come first. Nearest keeps the earlier candidate on a tie, so screen edges
        // and the centre win over panel edges at equal distance.
        var xStops = new List<double> { monitor.X + margin, monitor.Right - margin - moving.Width, monitor.CenterX - moving.Width / 2 };
        var yStops = new List<double> { monitor.Y + margin, monitor.Bottom - margin - moving.Height, monitor.CenterY - moving.Height / 2 };
        foreach (var other in rects)
        {
            // For each other panel: align left edges, align right edges, sit just right of it with
            // a gap, or sit just left of it with a gap.
            xStops.AddRange([other.X, other.Right - moving.Width, other.Right + gap, other.X - gap - moving.Width]);
            yStops.AddRange([other.Y, other.Bottom - moving.Height, other.Bottom + gap, other.Y - gap - moving.Height]);
        }

        // With no stop within reach, the position rounds to the grid counted from the margin, not
        // from the monitor origin.
        var x = Nearest(moving.X, xStops, reach) ??
            monitor.X + margin + Math.Round((moving.X - monitor.X - margin) / (Grid * dpiScale)) * Grid * dpiScale;
        var y = Nearest(moving.Y, yStops, reach) ??
            monitor.Y + margin + Math.Round((moving.Y - monitor.Y - margin) / (Grid * dpiScale)) * Grid * dpiScale;

        // The clamp comes after snapping, so a stop taken from another panel can never push the
        // panel past the margins. The Max keeps the bounds ordered when the panel is wider than
        // the monitor.
        x = Math.Clamp(x, monitor.X + margin, Math.Max(monitor.X + margin, monitor.Right - margin - moving.Width));
        y = Math.Clamp(y, monitor.Y + margin, Math.Max(monitor.Y + margin, monitor.Bottom - margin - moving.Height));
        // Rounding to whole device pixels here means the saved fraction comes from an integral
        // position.
        return moving with { X = Math.Round(x), Y = Math.Round(y) };
    }

    /// <summary>The slide-in offset when closed: off the screen on the chosen side.</summary>
    public static (double X, double Y) SlideOffset(DrawerSide side, double width, double height) => side switch
    {
        DrawerSide.Left => (-width, 0),
        DrawerSide.Top => (0, -height),
        DrawerSide.Bottom => (0, height),
        _ => (width, 0),
    };

    /// <summary>Whether the edge tab shows: the overlay is enabled, and either closed with the tab wanted, or open with
    /// the logbook panel hidden.</summary>
    public static bool ShowsTab(OverlaySettings settings, bool isOpen) =>
        settings.Enabled && (isOpen ? !PanelOf(settings, Logbook).Visible : settings.ShowTabWhenClosed);

    /// <summary>Where the tab waits: a small window centred on a closed screen edge.</summary>
    public static PixelRect TabPlace(DrawerSide side, PixelRect monitor, double width, double height) =>
        side switch
        {
            DrawerSide.Left => new PixelRect(monitor.X, Math.Round(monitor.CenterY - height / 2), width, height),
            DrawerSide.Top => new PixelRect(Math.Round(monitor.CenterX - width / 2), monitor.Y, width, height),
            DrawerSide.Bottom => new PixelRect(Math.Round(monitor.CenterX - width / 2), monitor.Bottom - height, width, height),
            _ => new PixelRect(monitor.Right - width, Math.Round(monitor.CenterY - height / 2), width, height),
        };

    /// <summary>Whether two placements overlap: strict intervals, a shared edge is not an overlap.</summary>
    public static bool Overlaps(PixelRect a, PixelRect b) =>
        a.X < b.Right && b.X < a.Right && a.Y < b.Bottom && b.Y < a.Bottom;

    /// <summary>Whether a panel must step aside: only the <see cref="Duty"/> panel does, when it overlaps the open
    /// tablet.</summary>
    public static bool StandsAside(string id, PixelRect panel, PixelRect? openTablet) =>
        id == Duty && openTablet is { } tablet && Overlaps(panel, tablet);

    // ----------------------------------------------------------

    private static double? Nearest(double value, IEnumerable<double> candidates, double reach)
    {
        double? best = null;
        foreach (var candidate in candidates)
        {
            // A candidate exactly at reach distance still counts; only those strictly farther are
            // skipped.
            if (Math.Abs(candidate - value) > reach) continue;
            // A strict comparison, so the first of two equally near candidates is kept.
            if (best is null || Math.Abs(candidate - value) < Math.Abs(best.Value - value)) best = candidate;
        }
        // Null means nothing was within reach, and the caller then falls back to the grid.
        return best;
    }

    /// <summary>
    /// Clamps into 0..1. A NaN or infinite value takes the given fallback instead of the clamp,
    /// which would keep NaN.
    /// </summary>
    private static double Fraction(double value, double fallback) =>
        double.IsFinite(value) ? Math.Clamp(value, 0, 1) : fallback;
}

/// <summary>One page of the tablet's logbook: its id, title and hint.</summary>
public sealed record OverlayLogbookPage(string Id, string Title, string Hint);
