using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using EvsaNex.App.ViewModels;
using EvsaNex.Core.Game;
using EvsaNex.Core.Overlay;

namespace EvsaNex.App.Overlay;

/// <summary>Pilote les fenêtres de l'overlay : l'onglet, les panneaux, le fond de capture, et le
/// passage de la souris et du clavier entre le jeu et la Tablette.</summary>
public sealed class OverlayController
{
    private static readonly TimeSpan CtrlPoll = TimeSpan.FromMilliseconds(100);
    /// <summary>Cadence à laquelle on redemande quel processus tient la fenêtre du jeu.</summary>
    private static readonly TimeSpan GameProcessEvery = TimeSpan.FromSeconds(3);
    private readonly OverlayViewModel _viewModel;
    private readonly bool _withBackdrop;
    private OverlayTabWindow? _tab;
    private Window? _backdrop;
    private readonly Dictionary<string, OverlayPanelWindow> _panels = [];
    private readonly DispatcherTimer _ctrl = new(DispatcherPriority.Background) { Interval = CtrlPoll };
    private readonly Stopwatch _clock = Stopwatch.StartNew();
    private readonly CtrlHold _hold = new();
    private NativeOverlay.MonitorArea? _home;
    private bool _isClosing;

    private static readonly QuickProcessCheck GameWindows = new(null);

    /// <summary>Le processus qui tient la fenêtre du jeu, redemandé toutes les
    /// <see cref="GameProcessEvery"/>. <c>0</c> : jeu introuvable.</summary>
    private uint _gameProcess;
    private DateTime _gameProcessAt;
    /// <summary>Libère le curseur une seconde fois, peu après que la Tablette a pris la main ; ne tourne
    /// qu'une fois par départ.</summary>
    private readonly DispatcherTimer _freeAgain = new(DispatcherPriority.Normal) { Interval = TimeSpan.FromMilliseconds(250) };
    /// <summary>La fenêtre à qui rendre la main quand la Tablette se ferme.</summary>
    private IntPtr _returnTo;
    /// <summary>Depuis quand la Tablette est ouverte.</summary>
    private TimeSpan _tabletSince;
    /// <summary>Si la Tablette a eu le premier plan au moins une fois depuis son ouverture.</summary>
    private bool _tabletHadFocus;

    /// <see cref="ForegroundKey"/> : réessaie de donner la main à la Tablette tant qu'elle ne l'a pas.
    private ForegroundKey? _foregroundKey;

    public OverlayController(OverlayViewModel viewModel, bool withBackdrop)
    {
        _viewModel = viewModel;
        _withBackdrop = withBackdrop;
        _ctrl.Tick += (_, _) => FollowCtrl();
        // Second release of the cursor after the tablet takes focus; it stops itself at once, so
        // it runs once per start, and does nothing if the tablet has already closed.
        _freeAgain.Tick += (_, _) => { _freeAgain.Stop(); if (_viewModel.IsTabletActive) NativeOverlay.FreeCursor(); };
        viewModel.PropertyChanged += OnChanged;
        viewModel.LayoutChanged += ApplyLayout;
        viewModel.ScrollRequested += direction => LogbookWindow()?.ScrollPage(direction);
        viewModel.PageShown += () => LogbookWindow()?.ScrollPage(0);
        viewModel.TabletFocusRequested += OnTabletFocus;
        // Un onglet visible overlay fermé se montre dès le démarrage, sans attendre un changement de réglage.
        if (OverlayLayout.ShowsTab(viewModel.Settings, false))
            Dispatcher.CurrentDispatcher.BeginInvoke(ShowTab, DispatcherPriority.ApplicationIdle);
    }

    /// <summary>Le Livre de bord, s'il est ouvert.</summary>
    private OverlayPanelWindow? LogbookWindow() =>
        _panels.GetValueOrDefault("logbook") is { IsVisible: true } window ? window : null;

    /// <summary>L'onglet suit la même règle que les panneaux : selon les réglages et l'état ouvert ou
    /// fermé de l'overlay, il se montre ou se cache.</summary>
    private void PlaceTab(bool isOpen)
    {
        if (OverlayLayout.ShowsTab(_viewModel.Settings, isOpen)) ShowTab();
        else _tab?.Hide();
    }

    public void CloseAll()
    {
        _ctrl.Stop();
        _freeAgain.Stop();
        _foregroundKey?.Dispose();
        _foregroundKey = null;
        foreach (var window in _panels.Values) window.Close();
        _panels.Clear();
        _tab?.Close();
        _backdrop?.Close();
    }

    private void OnChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs changed)
    {
        switch (changed.PropertyName)
        {
            case nameof(OverlayViewModel.IsOpen):
                if (_viewModel.IsOpen) Open(); else Close();
                break;
            case nameof(OverlayViewModel.IsSettingsOpen):
                ShowSettings(_viewModel.IsSettingsOpen && _viewModel.IsOpen);
                break;
            case nameof(OverlayViewModel.IsEditLatched):
                FollowCtrl();
                break;
        }
    }

    private void Open()
    {
        // Reset before anything else, so that slide-out callbacks still running from an earlier
        // Close do not hide panels that are being opened again.
        _isClosing = false;
        _home = GameMonitor();
        if (_withBackdrop && _home is not null && _backdrop is null) _backdrop = Backdrop(_home);
        PlaceTab(true);

        foreach (var kind in OverlayLayout.Kinds.Where(kind => kind.IsData))
        {
            var placement = OverlayLayout.PlacementOf(_viewModel.Settings, kind.Id);
            // The placement is read before this check. A panel that is not shown is never created.
            if (!_viewModel.IsPanelShown(kind.Id)) continue;
            var window = PanelWindow(kind);
            ShowPanel(window, placement);
            window.Slide(true, _viewModel.Settings.Side, _viewModel.Settings.Opacity);
        }

        if (_viewModel.IsSettingsOpen) ShowSettings(true);
        StandAsideUnderTablet();
        TabOnTop();
        FollowCtrl();
        _ctrl.Start();
    }

    /// <summary>Cache la Conduite quand <see cref="OverlayLayout.StandsAside"/> le demande face au Livre
    /// de bord déployé.</summary>
    private void StandAsideUnderTablet()
    {
        if (_panels.GetValueOrDefault("conduite") is not { IsVisible: true } baton) return;
        // A compact logbook counts as absent, so Conduite then only steps aside for a fully
        // expanded logbook.
        PixelRect? logbook = _panels.GetValueOrDefault("logbook") is { IsVisible: true } book
                             && !_viewModel.Settings.LogbookCompact
            ? NativeOverlay.RectOf(book.Handle) : null;
        if (OverlayLayout.StandsAside("conduite", NativeOverlay.RectOf(baton.Handle), logbook))
            baton.Hide();
    }

    /// <summary>Les panneaux glissent hors de l'écran, l'onglet est replacé et le fond retiré.</summary>
    private void Close()
    {
        _ctrl.Stop();
        _isClosing = true;
        _viewModel.IsInteractive = false;

        foreach (var window in _panels.Values.Where(window => window.IsVisible))
        {
            window.SetClickThrough(true);
            window.Slide(false, _viewModel.Settings.Side, 0, () =>
            {
                // The check is made when the slide ends: if the overlay was reopened meanwhile,
                // the panel must stay visible.
                if (_isClosing) window.Hide();
            });
        }
        PlaceTab(false);

        // The backdrop is rebuilt on each Open, on the game's monitor at that moment.
        _backdrop?.Close();
        _backdrop = null;
    }

    private void ApplyLayout()
    {
        var settings = _viewModel.Settings;
        if (!_viewModel.IsOpen)
        {
            PlaceTab(false);
            return;
        }

        PlaceTab(true);
        foreach (var kind in OverlayLayout.Kinds.Where(kind => kind.IsData))
        {
            var placement = OverlayLayout.PlacementOf(settings, kind.Id);
            var existing = _panels.GetValueOrDefault(kind.Id);
            if (!_viewModel.IsPanelShown(kind.Id)) { existing?.Hide(); continue; }

            var window = PanelWindow(kind);
            var wasVisible = window.IsVisible;
            ShowPanel(window, placement);
            // A panel that is already visible only gets its new opacity; only a panel that just
            // appeared slides in.
            if (wasVisible) window.SetOpacity(settings.Opacity);
            else window.Slide(true, settings.Side, settings.Opacity);
        }

        // Only the settings panel is refreshed here; the data panels already get the capture
        // setting through ShowPanel.
        if (_panels.GetValueOrDefault("reglages") is { IsVisible: true } settingsWindow)
            NativeOverlay.HideFromCapture(settingsWindow.Handle, settings.HideFromCapture);

        // Runs after all panels are placed, because it compares the final rectangles of Conduite
        // and the logbook.
        StandAsideUnderTablet();
        TabOnTop();
        FollowCtrl();
    }

    /// <summary>Quand plusieurs fenêtres Topmost se chevauchent, c'est la dernière montrée qui reste
    /// devant. On repose l'onglet tout en haut, sans l'activer.</summary>
    private void TabOnTop()
    {
        if (_tab is { IsVisible: true } tab) NativeOverlay.BringToTop(tab.Handle);
    }

    /// <summary>Une fenêtre par panneau, créée au premier besoin.</summary>
    private OverlayPanelWindow PanelWindow(OverlayPanelKind kind)
    {
        if (_panels.TryGetValue(kind.Id, out var existing)) return existing;
        var window = new OverlayPanelWindow(kind.Id, kind.Title, !kind.IsData) { DataContext = _viewModel };
        window.Released += OnReleased;
        // Escape pressed in a panel while the Tablet holds the keyboard gives it back to the game.
        window.KeyDown += (_, pressed) =>
        {
            if (pressed.Key == Key.Escape) _viewModel.TabletEscape();
        };
        // Quand la fenêtre passe d'un écran à l'autre, sa taille en pixels change : sans recalcul elle
        // peut se retrouver hors de l'écran.
        window.DpiChanged += (_, _) =>
        {
            // While a panel is being dragged, its own drop handles placement; a hidden panel needs
            // no correction.
            if (window.IsDragging || !window.IsVisible) return;
            // This is deferred so that the window has finished taking its new size after the DPI
            // change before it is read.
            window.Dispatcher.BeginInvoke(() => Keep(window), DispatcherPriority.Background);
        };
        _panels[kind.Id] = window;
        return window;
    }

    private void ShowPanel(OverlayPanelWindow window, OverlayPanelPlacement placement)
    {
        window.Scale = placement.Scale;
        if (!window.IsVisible) window.Show();
        var monitor = MonitorFor(placement);
        // Fit works in device-independent units, so the monitor's pixel bounds are divided by its
        // DPI scale. A 3840-pixel width at scale 2.0 gives 1920.
        window.Fit(monitor.Bounds.Width / monitor.DpiScale,
                   monitor.Bounds.Height / monitor.DpiScale,
                   OverlayLayout.MaxShareOf(_viewModel.Settings, window.Id));
        // Layout must run before the window rectangle is read, or the size would be the one from
        // before Fit and the new scale.
        window.UpdateLayout();
        var size = NativeOverlay.RectOf(window.Handle);
        // Converts the size WPF measured at the window's current DPI into pixels at the target
        // monitor's DPI. A window measured at 1.0 and placed on a 1.5 monitor is scaled by 1.5.
        var wpfToPixel = monitor.DpiScale / NativeOverlay.DpiScaleOf(window.Handle);
        var rect = OverlayLayout.Place(placement, monitor.Bounds, size.Width * wpfToPixel, size.Height * wpfToPixel, monitor.DpiScale);
        NativeOverlay.Place(window.Handle, rect, false);
        NativeOverlay.BringToTop(window.Handle);
        NativeOverlay.HideFromCapture(window.Handle, _viewModel.Settings.HideFromCapture);
    }

    private void ShowSettings(bool show)
    {
        var kind = OverlayLayout.KindOf("reglages");
        if (!show) { _panels.GetValueOrDefault(kind.Id)?.Hide(); return; }
        var window = PanelWindow(kind);
        ShowPanel(window, OverlayLayout.PanelOf(_viewModel.Settings, kind.Id));
        window.Slide(true, _viewModel.Settings.Side, 1);
    }

    private void ShowTab()
    {
        _tab ??= new OverlayTabWindow { DataContext = _viewModel };
        _tab.SetSide(_viewModel.Settings.Side);
        if (!_tab.IsVisible) _tab.Show();
        _tab.UpdateLayout();
        var monitor = _home ?? GameMonitor();
        var size = NativeOverlay.RectOf(_tab.Handle);
        var wpfToPixel = monitor.DpiScale / NativeOverlay.DpiScaleOf(_tab.Handle);
        NativeOverlay.Place(_tab.Handle, OverlayLayout.TabPlace(_viewModel.Settings.Side, monitor.Bounds,
            size.Width * wpfToPixel, size.Height * wpfToPixel), false);
        NativeOverlay.BringToTop(_tab.Handle);
        NativeOverlay.HideFromCapture(_tab.Handle, _viewModel.Settings.HideFromCapture);
    }

    private void FollowCtrl()
    {
        if (!_viewModel.IsOpen) return;

        var ctrl = NativeOverlay.IsControlDown();
        var tablet = _viewModel.IsTabletActive;
        // Tant que la Tablette est active, ses raccourcis Ctrl+touche ne comptent pas comme un maintien de Ctrl.
        if (!tablet && _viewModel.IsCtrlHoldEnabled && _hold.Sample(
                _clock.Elapsed, ctrl, ctrl && NativeOverlay.IsOtherKeyDown()) && IsGameWindow(NativeOverlay.Foreground()))
        {
            _viewModel.HoldCtrl();
            // Le maintien a ouvert la Tablette : on s'arrête là, la suite relirait un état intermédiaire.
            if (_viewModel.IsTabletActive) return;
        }

        if (tablet)
        {
            var ours = NativeOverlay.IsOurs(NativeOverlay.Foreground());
            // This stays true once the tablet has held focus; TabletFocusLeft is told whether the
            // tablet was ever in front.
            _tabletHadFocus |= ours;
            // La Tablette a perdu le premier plan : c'est elle qu'on ferme.
            if (OverlayInput.TabletLost(tablet, ours, _clock.Elapsed - _tabletSince))
            {
                _viewModel.TabletFocusLeft(_tabletHadFocus);
                return;
            }
        }

        var clickThrough = OverlayInput.TakesMouse(
            _viewModel.IsEditLatched, tablet, ctrl, !tablet && NativeOverlay.IsGameCursorShown(IsGameWindow));
        var canDrag = OverlayInput.CanDrag(_viewModel.IsEditLatched, tablet, ctrl);
        // Un panneau en cours de déplacement garde la souris jusqu'à ce qu'il soit déposé.
        if ((!clickThrough || !canDrag) && _panels.Values.Any(window => window.IsDragging)) return;

        _viewModel.IsInteractive = clickThrough;
        _viewModel.CanMovePanels = canDrag;
        foreach (var window in _panels.Values)
        {
            window.CanDrag = canDrag;
            window.SetClickThrough(!clickThrough);
        }
    }

    /// <summary>Le processus du jeu ne se demande qu'au plus toutes les <see cref="GameProcessEvery"/> ;
    /// la fenêtre donnée n'est celle du jeu que si elle appartient à ce processus.</summary>
    private bool IsGameWindow(IntPtr window)
    {
        // Asking for the game process costs a process lookup. It is done only every few seconds,
        // even though this runs on every 100 ms poll.
        if (DateTime.UtcNow - _gameProcessAt >= GameProcessEvery)
        {
            _gameProcessAt = DateTime.UtcNow;
            _gameProcess = NativeOverlay.ProcessOf(GameWindowHandle());
        }
        // Zero means no game was found, so then no window counts as the game's, not even one whose
        // process lookup also gives zero.
        return _gameProcess != 0 && NativeOverlay.ProcessOf(window) == _gameProcess;
    }

    private void OnReleased(OverlayPanelWindow window, bool wasResize)
    {
        window.UpdateLayout();
        var rect = NativeOverlay.RectOf(window.Handle);
        // Falls back to the home monitor, then the game's monitor, when the panel's center is on
        // no screen.
        var monitor = NativeOverlay.MonitorAt(rect.CenterX, rect.CenterY) ?? _home ?? GameMonitor();
        var visibleRects = _panels.Values
            .Where(other => !ReferenceEquals(other, window) && other.IsVisible)
            .Select(other => NativeOverlay.RectOf(other.Handle))
            .Where(other => monitor.Bounds.Contains(other.CenterX, other.CenterY));
        // A resize only keeps the panel within the screen. A move snaps it to the edges and to
        // visible panels on the same monitor.
        var final = wasResize ? Keep(rect, monitor) : OverlayLayout.Snap(rect, monitor.Bounds, visibleRects, monitor.DpiScale);
        NativeOverlay.Place(window.Handle, final, false);
        // The position is saved as a fraction of the monitor with its name, so it holds up when
        // the resolution changes.
        var (x, y) = OverlayLayout.FractionOf(final, monitor.Bounds, monitor.DpiScale);
        _viewModel.PlacePanel(window.Id, x, y, window.Scale, monitor.Name);
        _viewModel.Touch();
        TabOnTop();
    }

    /// <summary>Ramène la fenêtre dans les bornes de son écran.</summary>
    private void Keep(OverlayPanelWindow window)
    {
        var rect = NativeOverlay.RectOf(window.Handle);
        var monitor = NativeOverlay.MonitorAt(rect.CenterX, rect.CenterY) ?? _home ?? GameMonitor();
        NativeOverlay.Place(window.Handle, Keep(rect, monitor), false);
    }

    private static PixelRect Keep(PixelRect rect, NativeOverlay.MonitorArea monitor) => rect with
    {
        X = Math.Clamp(rect.X, monitor.Bounds.X, Math.Max(monitor.Bounds.X, monitor.Bounds.Right - rect.Width)),
        Y = Math.Clamp(rect.Y, monitor.Bounds.Y, Math.Max(monitor.Bounds.Y, monitor.Bounds.Bottom - rect.Height))
    };

    private NativeOverlay.MonitorArea MonitorFor(OverlayPanelPlacement placement) =>
        !string.IsNullOrEmpty(placement.Monitor)
            ? NativeOverlay.Monitors().FirstOrDefault(monitor => monitor.Name == placement.Monitor) ?? _home ?? GameMonitor()
            : _home ?? GameMonitor();

    /// <summary>Déplace le premier plan entre le jeu et la Tablette.</summary>
    private void OnTabletFocus(TabletAction action)
    {
        var logbook = LogbookWindow();
        switch (action)
        {
            case TabletAction.FocusLogbook:
            {
                if (logbook is null) break;
                var ahead = NativeOverlay.Foreground();
                // Never returns to one of our own windows; with no usable foreground window, focus
                // goes back to the game.
                _returnTo = ahead != IntPtr.Zero && !NativeOverlay.IsOurs(ahead) ? ahead : GameWindowHandle();
                _tabletSince = _clock.Elapsed;
                _tabletHadFocus = false;
                // On rend la fenêtre capable de prendre la main AVANT de la désigner : sans cela
                // (WS_EX_NOACTIVATE) elle n'en a pas le droit.
                logbook.SetActivatable(true);
                FollowCtrl();
                // On success nothing is retried. Otherwise ForegroundKey tries again, only while
                // the tablet is active and the logbook is open.
                if (TakeFocus(logbook)) break;
                // Si la main n'est pas prise tout de suite, on réessaie tant que la Tablette reste active.
                _foregroundKey ??= new ForegroundKey();
                _foregroundKey.Run(() => { if (_viewModel.IsTabletActive && LogbookWindow() is { } again) TakeFocus(again); });
                break;
            }
            case TabletAction.FocusGame:
                // Fermeture de la Tablette : le jeu reprend la main tout de suite.
                _foregroundKey?.Cancel();
                logbook?.SetActivatable(false);
                FollowCtrl();
                // On rend la main à la fenêtre d'avant, sinon à celle du jeu.
                var back = _returnTo != IntPtr.Zero ? _returnTo : GameWindowHandle();
                // Cleared so that a later closing does not return to a window that is now stale.
                _returnTo = IntPtr.Zero;
                NativeOverlay.Activate(back);
                break;
            case TabletAction.Released:
                // Elle se ferme sans rendre la main elle-même.
                _foregroundKey?.Cancel();
                logbook?.SetActivatable(false);
                _returnTo = IntPtr.Zero;
                FollowCtrl();
                break;
        }
    }

    /// <summary>Donne le clavier au Livre de bord par Windows et par WPF, libère le curseur et le replace
    /// sur lui si besoin ; vrai si la main est prise.</summary>
    private bool TakeFocus(OverlayPanelWindow logbook)
    {
        var ours = NativeOverlay.Activate(logbook.Handle);
        logbook.Activate();   // propage la barre à WPF, qui commande ensuite la saisie
        // Activation may fail while the foreground still ends up being ours. Either case counts as
        // focus taken.
        var has = ours || NativeOverlay.IsOurs(NativeOverlay.Foreground());
        NativeOverlay.FreeCursor();
        var (cursorX, cursorY) = NativeOverlay.Cursor();
        var clicked = _panels.Values.Where(window => window.IsVisible && window != logbook)
            .Select(window => NativeOverlay.RectOf(window.Handle));
        if (OverlayInput.PointerFor(NativeOverlay.RectOf(logbook.Handle), cursorX, cursorY, clicked) is var (x, y))
            NativeOverlay.MoveCursor(x, y);
        logbook.Cursor = System.Windows.Input.Cursors.Arrow;

        // Stop before Start restarts the 250 ms delay from zero on every attempt.
        _freeAgain.Stop();
        _freeAgain.Start();
        return has;
    }

    /// <summary>La fenêtre principale du jeu.</summary>
    private static IntPtr GameWindowHandle() => GameWindows.MainWindowOf("amtrucks");

    /// <summary>
    /// Falls back to the game's monitor, then the primary monitor, then a nameless screen at scale
    /// 1.0 sized from WPF's primary screen values.
    /// </summary>
    private static NativeOverlay.MonitorArea GameMonitor() =>
        NativeOverlay.MonitorOfWindow(GameWindowHandle()) ?? NativeOverlay.PrimaryMonitor() ??
        new NativeOverlay.MonitorArea(
            string.Empty,
            new PixelRect(0, 0, SystemParameters.PrimaryScreenWidth, SystemParameters.PrimaryScreenHeight),
            1.0, true);

    private static Window Backdrop(NativeOverlay.MonitorArea monitor)
    {
        var window = new Window
        {
            Title = "Overdrive — fond de capture",
            WindowStyle = WindowStyle.None,
            ResizeMode = ResizeMode.NoResize,
            ShowInTaskbar = false,
            ShowActivated = false,
            Topmost = true,
            Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(45, 79, 115))
        };
        window.SourceInitialized += (_, _) =>
        {
            var handle = new System.Windows.Interop.WindowInteropHelper(window).Handle;
            // The style bits make the backdrop transparent to clicks, keep it out of the taskbar
            // and stop it from ever taking focus, so the game keeps keyboard and mouse behind it.
            NativeOverlay.SetExtendedStyle(handle, 0x080000A0, 0); // WS_EX_NOACTIVATE | WS_EX_TOOLWINDOW | WS_EX_TRANSPARENT
            // The backdrop covers the whole monitor given at creation; it never follows the game
            // to another screen while the overlay stays open.
            NativeOverlay.Place(handle, monitor.Bounds, true);
        };
        window.Show();
        return window;
    }
}
