using System;
using System.Threading.Tasks;
using EvsaNex.App.Art;
using EvsaNex.App.Overlay;
using EvsaNex.App.ViewModels;
using EvsaNex.Core.Art;
using System.ComponentModel;
using EvsaNex.Core.Journal;
using EvsaNex.Core.Overlay;
using EvsaNex.Core.Localization;
using EvsaNex.Core.Seasons;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using EvsaNex.App.Views;

namespace EvsaNex.App;

public partial class MainWindow : Window
{
    // DWM attributes: the native title bar continues the themed near-black.
    private const int UseImmersiveDarkMode = 20;

    // DWMWA_CLOAK: the window is composed (its first frame is painted) but not
    // shown, so the first frame to appear is already the finished one.
    private const int Cloak = 13;

    /// <summary>
    /// When the title appears, in seconds from the start of the intro.
    /// </summary>
    private const double IntroTitleAtSeconds = 1.05;

    private MainViewModel? _viewModel;
    private bool _isIntroPlaying;
    private bool _wasReady;
    private bool _isSuspendedScenePlaying;

    private OverlayController? _overlay;

    // The overlays' hotkeys are global, outside the window, so they keep
    // working while a game is in front.
    private const int OverlayHotKeyId = 0x4A52;
    private const int OverlayEditHotKeyId = 0x4A53;
    private const int OverlayTabletHotKeyId = 0x4A54;
    private const int OverlayNavHotKeyId = 0x4B00;
    private const int HotKeyMessage = 0x0312;
    private bool _hasNavigationKeys;
    private HwndSource? _overlaySource;

    // Which covers are over the scenery; what runs under them is decided here.
    private bool _isUnderHidden;
    private bool _isUnderWaiting;
    private bool _wasJournalOpen;
    private DispatcherTimer? _suspendedTimer;

    private (WindowStyle, WindowState, ResizeMode)? _beforeFullScreen;

    private bool _isOffscreen;
    private bool _offscreenMotion;
    private bool _isHeaderLit;

    private readonly DispatcherTimer _behindGame = new() { Interval = TimeSpan.FromSeconds(15) };
    private readonly DispatcherTimer _coverLater = new() { Interval = Motion.Panel + Motion.Micro };
    private readonly DispatcherTimer _midnight = new();
    private readonly DispatcherTimer _readyGlint = new() { Interval = TimeSpan.FromSeconds(9) };

    private static readonly TimeSpan FirstFrameSettle = TimeSpan.FromMilliseconds(80);

    public MainWindow()
    {
        InitializeComponent();
        var area = SystemParameters.WorkArea;
        // Clamp to the work area less a 24-pixel margin, but never below the minimum size: a
        // 1366x728 work area gives 1280x704.
        Width = Math.Min(Width, Math.Max(MinWidth, area.Width - 24));
        Height = Math.Min(Height, Math.Max(MinHeight, area.Height - 24));
        ApplyZoom(new Size(Width, Height));
        // Layout is given the unscaled size: at a zoom of 0.8 the 1280-wide window lays out as
        // 1600 wide.
        ApplyLayout(new Size(Width / UiZoom.ScaleX, Height / UiZoom.ScaleY));
        ZoomHost.SizeChanged += (_, resized) => ApplyZoom(resized.NewSize);
        RootGrid.SizeChanged += (_, resized) => ApplyLayout(resized.NewSize);
        RootGrid.MouseMove += (_, moved) => FollowTheHand(moved.GetPosition(HeaderBlock));
        RootGrid.MouseLeave += (_, _) => FadeHeaderLight(false);

        // The menu's height follows the header and the banner; the scenery
        // keeps clear of the header.
        HeaderBlock.SizeChanged += (_, _) =>
        {
            UpdateMenuHeight();
            Scene.ClearHeader(HeaderBlock.Margin.Top + HeaderBlock.ActualHeight);
        };
        BannerStack.SizeChanged += (_, _) => UpdateMenuHeight();
        PlayButton.MouseEnter += (_, _) => LiftPlayShadow(true);
        PlayButton.MouseLeave += (_, _) => LiftPlayShadow(false);
        JournalButton.MouseEnter += (_, _) => TurnLogbookPage();
        JournalButton.GotKeyboardFocus += (_, _) => TurnLogbookPage();
        _readyGlint.Tick += (_, _) => GlintWhenReady();

        // Starting hidden avoids flashing a blank window while WPF builds it.
        Menu.Opacity = 0;

        // The window is cloaked before its first frame; the menu fades in on
        // its own schedule once the window shows.
        SourceInitialized += (_, _) =>
        {
            UseDarkTitleBar();
            SetCloaked(isCloaked: true);
        };

        DataContextChanged += (_, _) => Attach(DataContext as MainViewModel);
        ContentRendered += async (_, _) =>
        {
            // The cloak is lifted only once the first frame has been composed.
            await Task.Delay(FirstFrameSettle);
            SetCloaked(isCloaked: false);
            Open();
            StartOverlay();
        };
        StateChanged += (_, _) => ApplyVisibility();

        // IsVisible follows cases WindowState does not report, such as the
        // window being hidden rather than minimised.
        IsVisibleChanged += (_, _) => ApplyVisibility();
        Activated += OnWindowActivated;

        // PreviewKeyDown so a playing intro steps aside before a key reaches
        // the menu.
        PreviewKeyDown += (_, pressed) =>
        {
            // Order matters: notes and poster come first and always run; rankings and journal run
            // only if the key is still unhandled, so one Escape closes one thing.
            SkipIntro();
            NavigateNotes(pressed);
            NavigatePoster(pressed);
            if (!pressed.Handled)
                NavigateRankings(pressed);
            if (!pressed.Handled)
                NavigateJournal(pressed);
        };
        PreviewMouseDown += (_, _) =>
        {
            SkipIntro();
            SkipSuspendedScene();
        };

        Activated += (_, _) =>
        {
            _viewModel?.RefreshSeason();
            _viewModel?.RefreshStreamers();
            _behindGame.Stop();
            ApplyVisibility();
        };
        Deactivated += (_, _) => _behindGame.Start();

        // WindowState never becomes Minimized when a full-screen game covers
        // the window, so while inactive the visibility is re-checked on a timer.
        _behindGame.Tick += (_, _) => ApplyVisibility();

        // A cover that is rolling in is applied once its animation is done.
        _coverLater.Tick += (_, _) =>
        {
            _coverLater.Stop();
            // The covers are recomputed when the timer fires, so a panel that closed in the
            // meantime is not covered after all.
            var (hide, wait) = Covering();
            ApplyCover(hide, wait);
        };

        // Seasonal themes bind to today's date; local midnight refreshes them.
        _midnight.Tick += (_, _) =>
        {
            _viewModel?.RefreshSeason();
            _viewModel?.RefreshStreamers();
            ArmMidnight();
        };
        ArmMidnight();

        // Changing the theme rebuilds the scenery in place.
        ThemeSeason.Instance.PropertyChanged += (_, changed) =>
        {
            if (changed.PropertyName == nameof(ThemeSeason.Current)) RebuildScene();
        };

        Deactivated += (_, _) => ApplyVisibility();
        Closing += (_, _) =>
        {
            _viewModel?.Journal.Flush();
            _viewModel?.Audio.Close();
            _overlay?.CloseAll();
        };
    }

    // ------------------------- Zoom -------------------------

    // Zoom brings the whole UI to size rather than reflowing it: one scale
    // stands for every pixel.
    private void ApplyZoom(Size window)
    {
        var scale = Core.Layout.UiScale.For(window.Width, window.Height);
        if (scale == UiZoom.ScaleX) return;
        UiZoom.ScaleX = UiZoom.ScaleY = scale;

        Motion.CacheScale = scale;

        // The site menu lives outside the scaled layer, so it gets the same
        // scale of its own.
        SiteMenuPlate.LayoutTransform = new ScaleTransform(scale, scale);
    }

    // ------------------------- Footer -------------------------

    public const double FooterOneLineFrom = 1500;
    public const double FooterTwoLinesFrom = 960;
    public const double FooterCompactOneLineFrom = 1180;
    private int _footerTier = -1;

    // One tier per threshold; nothing changes while the width stays inside one.
    private void ArrangeFooter(double width, bool isCompact)
    {
        var tier = width >= FooterOneLineFrom ? 0
            : isCompact && width >= FooterCompactOneLineFrom ? 0
            : width >= FooterTwoLinesFrom ? 1
            : 2;
        // The key combines tier and compactness: tier 1 compact is 11, tier 2 not compact is 20.
        // It starts at -1 so the first call always arranges.
        var key = tier * 10 + (isCompact ? 1 : 0);
        if (key == _footerTier) return;
        _footerTier = key;

        // Only the compact one-line footer limits the status text, to 38 pixels, so it cannot grow
        // the footer.
        FooterStatus.MaxHeight = isCompact && tier == 0 ? 38
            : double.PositiveInfinity;

        // On one line everything shares row 0; otherwise the text takes its own row.
        var row = tier != 0 ? 1 : 0;
        // On more than one line the text spans all four columns above the controls.
        PlaceInGrid(FooterText, 0, 0, tier == 0 ? 1 : 4);
        PlaceInGrid(PlayButton, row + (tier == 2 ? 1 : 0), 3);
        PlaceInGrid(JournalEntry, row + (tier == 2 ? 1 : 0), 2);
        PlaceInGrid(FooterCheck, row, tier == 2 ? 0 : 1, tier == 2 ? 4 : 1,
            tier == 2 ? HorizontalAlignment.Right : HorizontalAlignment.Left);

        FooterText.Margin = new Thickness(0, 0, tier == 0 ? 24 : 0,
            tier == 0 ? 0 : 6);
    }

    internal static void PlaceInGrid(FrameworkElement element, int row, int column, int span = 1,
        HorizontalAlignment align = HorizontalAlignment.Stretch)
    {
        Grid.SetRow(element, row);
        Grid.SetColumn(element, column);
        Grid.SetColumnSpan(element, span);
        // Only the check box takes an alignment; a Stretch request becomes Left, so the box never
        // stretches across its span.
        if (element is CheckBox)
            element.HorizontalAlignment = align == HorizontalAlignment.Stretch ? HorizontalAlignment.Left : align;
    }

    // ------------------------- Layout -------------------------

    private enum LayoutWidth
    {
        Wide = 0,
        Narrow = 1,
        Stacked = 2,
    }

    public const double StackedBelow = 940;
    public const double NarrowBelow = 1240;
    public const double ShortBelow = 660;
    public const double CompactBelow = 760;
    public const double SmallestTabsBelow = 820;
    public const double BodyRoom = 560;
    public const double TitleRoomWide = 560;
    public const double TitleRoomNarrow = 430;

    private LayoutWidth? _layoutWidth;
    private double _tabSize;
    private bool? _isShort;
    private bool? _isCompact;
    private bool _stackedMenu;

    /// Every layout decision for the window's size is made here: the columns,
    /// the gutter, the header's arrangement, the footer and the type sizes.
    private void ApplyLayout(Size size)
    {
        // Keep the panels inside the window.
        GraphicsPlate.Width = Math.Max(320, Math.Min(900, size.Width - 40));
        ChecksPlate.Width = Math.Max(320, Math.Min(640, size.Width - 40));

        var width = size.Width switch
        {
            < StackedBelow => LayoutWidth.Stacked,
            < NarrowBelow => LayoutWidth.Narrow,
            _ => LayoutWidth.Wide,
        };
        var isShort = size.Height < ShortBelow;
        var isCompact = size.Height < CompactBelow;

        KeepTitleRoom(size.Width, width, isShort);
        ArrangeFooter(size.Width, isCompact);

        // The journal's tab size steps down with the window's width.
        var tabSize = size.Width < SmallestTabsBelow ? 10.5
            : size.Width < StackedBelow ? 13.0
            : size.Width < NarrowBelow ? 15.5
            : 17.0;
        // The resource is written only on a change, because every write updates all the dynamic
        // references to it.
        if (tabSize != _tabSize)
        {
            _tabSize = tabSize;
            RootGrid.Resources["JournalTabSize"] = tabSize;
        }

        // Everything below depends only on the width tier and the two height flags, so it is
        // skipped while none of them change.
        if (width == _layoutWidth && isShort == _isShort && isCompact == _isCompact) return;
        _layoutWidth = width;
        _isShort = isShort;
        _isCompact = isCompact;
        var stacked = width == LayoutWidth.Stacked;

        HomeNotes.Visibility = stacked || isCompact ? Visibility.Collapsed : Visibility.Visible;

        var side = width switch { LayoutWidth.Wide => 38, LayoutWidth.Narrow => 24, _ => 14 };
        // The menu's content starts past the graphics rail: with a wide layout the indent is the
        // rail width plus 38.
        var indent = GraphicsRail.Width + side;
        MenuPad.Padding = new Thickness(indent, 0, side, 0);
        // The menu's 58-pixel bottom margin leaves room for the footer; the rail's negative margin
        // undoes it so the rail still runs to the bottom. Short windows drop both.
        Menu.Margin = new Thickness(0, 0, 0, isShort ? 0 : 58);
        GraphicsRail.Margin = new Thickness(0, 0, 0, isShort ? 0 : -58);
        FooterBlock.Margin = new Thickness(indent, isCompact ? 10 : 4, side + 10, isShort ? 8 : 14);

        // On a compact window the footer gets a backing so it reads over the scenery.
        FooterBacking.Visibility = isCompact ? Visibility.Visible : Visibility.Collapsed;
        FooterBacking.Margin = new Thickness(GraphicsRail.Width, 0, 0, 0);

        PlayButton.FontSize = isShort ? 36 : isCompact ? 40 : 46;
        PlayHintText.FontSize = isShort || stacked ? 20 : isCompact ? 22 : 28;
        FooterCopyright.Visibility = isShort || isCompact ? Visibility.Collapsed : Visibility.Visible;
        JournalEntry.Margin = new Thickness(0, 0, stacked ? 14 : 30, 0);

        // Header tools: beside the title when there is room, under it when stacked.
        Grid.SetColumn(HeaderTools, stacked ? 0 : 1);
        Grid.SetRow(HeaderTools, stacked ? 1 : 0);
        HeaderTools.Margin = new Thickness(0, stacked ? 10 : 2, 0, 0);
        HeaderNav.HorizontalAlignment = HeaderStatus.HorizontalAlignment = HeaderPresence.HorizontalAlignment =
            AccountBlock.HorizontalAlignment = stacked ? HorizontalAlignment.Left : HorizontalAlignment.Right;

        InspectionColumn.Width = new GridLength(width == LayoutWidth.Wide ? 390 : 320);
        GutterColumn.Width = new GridLength(stacked ? 0 : 22);
        Grid.SetRow(LeftColumn, stacked ? 1 : 0);
        Grid.SetColumnSpan(LeftColumn, stacked ? 3 : 1);
        Grid.SetColumn(RoadBlock, stacked ? 0 : 2);
        Grid.SetColumnSpan(RoadBlock, stacked ? 3 : 1);
        // When stacked, the left column moves to a second body row under the road block and both
        // span all three columns; the second row has zero height otherwise.
        BodySecondRow.Height = stacked ? GridLength.Auto : new GridLength(0);
        LeftColumn.Margin = new Thickness(0, stacked ? 14 : 0, 0, 0);
        // Set before UpdateMenuHeight, which reads it.
        _stackedMenu = stacked;
        UpdateMenuHeight();

        CreatorsBlock.Width = width switch { LayoutWidth.Wide => 384, LayoutWidth.Narrow => 300, _ => 260 };
        ModSheetPlate.Margin = width switch
        {
            LayoutWidth.Wide => new Thickness(70, 54, 70, 54),
            LayoutWidth.Narrow => new Thickness(28, 24, 28, 24),
            _ => new Thickness(10),
        };
        NotesPlate.Margin = width switch
        {
            LayoutWidth.Wide => new Thickness(70, isShort ? 16 : 40, 70, isShort ? 16 : 40),
            LayoutWidth.Narrow => new Thickness(28, 20, 28, 20),
            _ => new Thickness(10),
        };

        var titleSize = isShort || stacked ? 48.0 : isCompact ? 54.0
            : width == LayoutWidth.Narrow ? 60.0 : 68.0;
        RootGrid.Resources["TitleSize"] = titleSize;
        // Line height is 97% of the type size, rounded: 68 gives 66, 48 gives 47.
        RootGrid.Resources["TitleLineHeight"] = Math.Round(titleSize * 0.97);

        // The journal's frame and padding by tier.
        RootGrid.Resources["JournalMargin"] = width switch
        {
            LayoutWidth.Wide => new Thickness(46, isShort ? 16 : 30, 46, isShort ? 16 : 30),
            LayoutWidth.Narrow => new Thickness(20, 16, 20, 16),
            _ => new Thickness(6),
        };
        RootGrid.Resources["JournalPadding"] = stacked
            ? new Thickness(12, 12, 12, 12)
            : new Thickness(26, 18, 26, 18);
        RootGrid.Resources["JournalPagePadding"] = stacked
            ? new Thickness(18, 12, 10, 12)
            : new Thickness(26, 18, 18, 18);
        RootGrid.Resources["JournalTitleSize"] = stacked || isShort ? 28.0 : 38.0;
        RootGrid.Resources["JournalHintVisibility"] = width == LayoutWidth.Wide && !isShort
            ? Visibility.Visible : Visibility.Collapsed;

        // One size for the server's name wherever the menu shows it.
        RootGrid.Resources["ServerNameSize"] = width switch
        {
            LayoutWidth.Wide => 40.0, LayoutWidth.Narrow => 34.0, _ => 30.0,
        };

        RootGrid.Resources["ServerFigureSize"] = width switch
        {
            LayoutWidth.Wide => 104.0, LayoutWidth.Narrow => 80.0, _ => 64.0,
        };

        RootGrid.Resources["ServerFigureWidth"] = width switch
        {
            LayoutWidth.Wide => 200.0, LayoutWidth.Narrow => 160.0, _ => 130.0,
        };
    }

    private void UpdateMenuHeight()
    {
        // The stacked menu has a fixed minimum; otherwise the header, banner
        // and body room add up.
        MenuPad.MinHeight = _stackedMenu
            ? 1340
            : (HeaderBlock.Margin.Top + HeaderBlock.ActualHeight + BannerStack.ActualHeight
               + BodyGrid.Margin.Top + BodyGrid.Margin.Bottom + BodyRoom);
    }

    /// The header tools may take the window's width only as far as the room
    /// kept for the title allows.
    private void KeepTitleRoom(double windowWidth, LayoutWidth width, bool isShort)
    {
        if (width == LayoutWidth.Stacked)
        {
            HeaderTools.MaxWidth = double.PositiveInfinity;
            return;
        }
        var side = width == LayoutWidth.Wide ? 38.0 : 24.0;
        // Road is the width left between the rail, the two side paddings and a 24-pixel allowance;
        // the side paddings match ApplyLayout's wide and narrow values.
        var road = windowWidth - GraphicsRail.Width - 2 * side - 24;

        var minimum = width == LayoutWidth.Wide && !isShort
            ? TitleRoomWide : TitleRoomNarrow;
        // The tools get the road less the room kept for the title, but at least 360 pixels: a 1280
        // window with an 80-pixel rail gives 1280-80-76-24-560 = 540.
        HeaderTools.MaxWidth = Math.Max(360, road - minimum);
    }

    // ----------------------- Poster reader -----------------------

    private void NavigatePoster(KeyEventArgs pressed)
    {
        // Escape closes the poster reader.
        if (pressed.Key == Key.Escape
            && _viewModel?.Poster is { IsOpen: true } poster)
        {
            poster.CloseCommand.Execute(null);
            pressed.Handled = true;
        }
    }

    private void ArmMidnight()
    {
        _midnight.Stop();

        // A couple of seconds past midnight, so the refresh lands in the new day.
        _midnight.Interval = SeasonalThemes.UntilNextMidnight(DateTime.Now) + TimeSpan.FromSeconds(2);
        _midnight.Start();
    }

    private void SiteMenuItem_Click(object sender, RoutedEventArgs e) => CloseSiteMenu();

    // Choosing an item closes the site menu.
    private void CloseSiteMenu() => SiteMenuToggle.IsChecked = false;

    private void EventVideoPlayer_MediaFailed(object sender, ExceptionRoutedEventArgs e)
        => (DataContext as MainViewModel)?.Community.OnEventVideoFailed();

    private void EventVideoPlayer_MediaEnded(object sender, RoutedEventArgs e)
        => (DataContext as MainViewModel)?.Community.OnEventVideoEnded();

    // ----------------------- Notes reader -----------------------

    private void NavigateNotes(KeyEventArgs pressed)
    {
        if (_viewModel?.Notes is not { IsOpen: true } notes) return;

        // Shift selects the previous match for both F3 and Return.
        var shift = Keyboard.Modifiers.HasFlag(ModifierKeys.Shift);
        // Return only steps through matches in the search field, so elsewhere in the reader it
        // keeps its normal meaning.
        var inSearch = ReferenceEquals(Keyboard.FocusedElement, NotesSearchBox);
        var command = pressed.Key switch
        {
            Key.Escape => notes.CloseCommand,

            // F3 / Shift+F3 repeat the last search from anywhere in the reader,
            // Return steps through it while the field has the focus.
            Key.Return when inSearch => shift
                ? notes.PreviousMatchCommand : notes.NextMatchCommand,
            Key.F3 => shift ? notes.PreviousMatchCommand : notes.NextMatchCommand,
            _ => (ICommand?)null,
        };

        // Ctrl+F moves into the search field.
        if (pressed.Key == Key.F && Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
        {
            NotesSearchBox.Focus();
            NotesSearchBox.SelectAll();
            pressed.Handled = true;
            return;
        }

        if (command != null)
        {
            // The key is taken either way, even when the command cannot run.
            if (command.CanExecute(null))
                command.Execute(null);
            pressed.Handled = true;
        }
    }

    /// <summary>
    /// Opening the reader hands the keyboard to its search field; a new set
    /// of lines is shown from the top.
    /// </summary>
    private void OnNotesChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(NotesReaderViewModel.IsOpen)
            && _viewModel?.Notes.IsOpen == true)
        {
            // Focus is moved at input priority so the reader's template and search box exist
            // before it is given the keyboard.
            Dispatcher.BeginInvoke(() => NotesSearchBox.Focus(), DispatcherPriority.Input);
        }
        else if (e.PropertyName == nameof(NotesReaderViewModel.Lines)
                 && _viewModel?.Notes.Lines.Count > 0)
        {
            NotesList.ScrollIntoView(_viewModel.Notes.Lines[0]);
        }
    }

    private void ShowNotesMatch(NotesLineViewModel line)
    {
        NotesList.ScrollIntoView(line);
        // Layout is forced so a container exists for the line just scrolled into view; without one
        // there is nothing to measure.
        NotesList.UpdateLayout();
        if (NotesList.ItemContainerGenerator.ContainerFromItem(line) is not FrameworkElement container) return;

        var scroller = FindScrollViewer(NotesList);
        if (scroller == null) return;

        // The matching line a third of the way down, not at the edge.
        var top = container.TransformToAncestor(scroller).Transform(new Point(0, 0)).Y;
        // The offset is clamped at zero so a match near the top cannot scroll above the start: a
        // line 50 pixels down in a 300-pixel viewport moves to 100 only if the current offset
        // allows.
        scroller.ScrollToVerticalOffset(Math.Max(
            0, scroller.VerticalOffset + top - scroller.ViewportHeight / 3));
    }

    private static ScrollViewer? FindScrollViewer(DependencyObject parent)
    {
        // Depth-first, the first ScrollViewer found is returned: the one in the list's own
        // template.
        for (var i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
        {
            var child = VisualTreeHelper.GetChild(parent, i);
            if (child is ScrollViewer scroller) return scroller;
            if (FindScrollViewer(child) is { } nested) return nested;
        }
        return null;
    }

    // ----------------------- Rankings -----------------------

    private void NavigateRankings(KeyEventArgs pressed)
    {
        // Escape closes the innermost of the driver card, the legend and the
        // rankings; not while a text box has the focus.
        if (pressed.Key != Key.Escape
            || _viewModel?.Rankings is not { IsOpen: true } rankings
            || Keyboard.FocusedElement is TextBox)
            return;

        (_viewModel.Community.IsDriverOpen
                ? _viewModel.Community.CloseDriverCommand
                : rankings.IsLegendOpen
                    ? rankings.ToggleLegendCommand
                    : rankings.CloseCommand)
            .Execute(null);
        pressed.Handled = true;
    }

    /// <summary>Arrow keys turn tabs, Escape closes the book.</summary>
    private void NavigateJournal(KeyEventArgs pressed)
    {
        var journal = _viewModel?.Journal;
        if (journal == null || !journal.IsOpen || Keyboard.FocusedElement is TextBox) return;
        var command = pressed.Key switch
        {
            Key.Left => journal.PreviousTabCommand,
            Key.Escape => journal.CloseCommand,
            Key.Right => journal.NextTabCommand,
            _ => null,
        };
        if (command != null)
        {
            command.Execute(null);
            pressed.Handled = true;
        }
    }

    // --------------------- Overlay hotkeys ---------------------

    private void StartOverlay()
    {
        if (_viewModel?.Overlay == null) return;

        _overlay = new OverlayController(_viewModel.Overlay, _viewModel.OverlayBackdrop);
        _overlaySource = HwndSource.FromHwnd(new WindowInteropHelper(this).Handle);
        _overlaySource?.AddHook(OnOverlayHotKey);
        RegisterOverlayHotKeys();
        _viewModel.Overlay.HotkeyChanged += RegisterOverlayHotKeys;
        _viewModel.Overlay.TabletHotkeyChanged += RegisterOverlayHotKeys;
        _viewModel.Overlay.NavigationKeysChanged += RegisterNavigationKeys;
        if (_viewModel.OverlayAtStart is { } surface)
            _viewModel.Overlay.OpenForCapture(surface, _viewModel.OverlayPageAtStart);
    }

    // The navigation keys are registered only while the overlay wants them.
    private void RegisterNavigationKeys()
    {
        if (_overlaySource == null || _viewModel?.Overlay is not { } overlay) return;
        var wanted = overlay.WantsNavigationKeys;

        // Registration only runs on a change, so a repeated notification does not re-register
        // keys.
        if (wanted == _hasNavigationKeys) return;
        var keys = OverlayLogbook.NavigationKeys;
        // Navigation ids are consecutive from OverlayNavHotKeyId, one per entry in NavigationKeys;
        // OnOverlayHotKey maps an id back by the same offset.
        for (var index = 0; index < keys.Count; index++)
        {
            if (wanted) RegisterHotKey(_overlaySource.Handle, OverlayNavHotKeyId + index,
                keys[index].Modifiers, keys[index].VirtualKey);
            else UnregisterHotKey(_overlaySource.Handle, OverlayNavHotKeyId + index);
        }
        _hasNavigationKeys = wanted;
    }

    private void RegisterOverlayHotKeys()
    {
        if (_overlaySource == null || _viewModel?.Overlay is not { } overlay) return;
        // All three combinations are released first so a changed hotkey never leaves the old one
        // active.
        UnregisterHotKey(_overlaySource.Handle, OverlayHotKeyId);
        UnregisterHotKey(_overlaySource.Handle, OverlayEditHotKeyId);
        UnregisterHotKey(_overlaySource.Handle, OverlayTabletHotKeyId);
        var settings = overlay.Settings;
        // A disabled overlay reports both hotkeys as fine, so no registration failure is shown for
        // keys that were never wanted.
        if (!settings.Enabled) { overlay.ReportHotkey(true); overlay.ReportTabletHotkey(true); return; }
        var registered = RegisterHotKey(_overlaySource.Handle, OverlayHotKeyId,
            settings.Hotkey.Modifiers, settings.Hotkey.VirtualKey);

        // The edit combination is given up silently when it cannot be registered.
        RegisterHotKey(_overlaySource.Handle, OverlayEditHotKeyId,
            settings.Hotkey.EditVariant.Modifiers, settings.Hotkey.EditVariant.VirtualKey);
        // Only the main and tablet combinations report success; the edit combination's result is
        // not checked.
        overlay.ReportHotkey(registered);
        overlay.ReportTabletHotkey(RegisterHotKey(_overlaySource.Handle, OverlayTabletHotKeyId,
            settings.TabletHotkey.Modifiers, settings.TabletHotkey.VirtualKey));
    }

    private nint OnOverlayHotKey(nint window, int message, nint wParam, nint lParam, ref bool handled)
    {
        if (message != HotKeyMessage || _viewModel?.Overlay is not { } overlay) return 0;
        var id = wParam.ToInt32();
        var keys = OverlayLogbook.NavigationKeys;
        // The range check comes before the switch so a navigation id can never be mistaken for one
        // of the fixed ids.
        if (id >= OverlayNavHotKeyId && id < OverlayNavHotKeyId + keys.Count)
        {
            overlay.Navigate(keys[id - OverlayNavHotKeyId].Action);
            handled = true;
            return 0;
        }
        switch (id)
        {
            case OverlayHotKeyId:
                overlay.Toggle();
                handled = true;
                break;
            case OverlayTabletHotKeyId:
                overlay.PressTablet();
                handled = true;
                break;
            case OverlayEditHotKeyId:
                // The edit key opens a closed overlay straight into edit mode; on an open one it
                // toggles the edit latch.
                if (!overlay.IsOpen) { overlay.Open(); overlay.IsEditLatched = true; }
                else overlay.IsEditLatched = !overlay.IsEditLatched;
                handled = true;
                break;
        }
        // Messages other than hotkeys, and unknown ids, are left unhandled for WPF.
        return 0;
    }

    // ------------------------- Event wiring -------------------------

    private void Attach(MainViewModel? viewModel)
    {
        // The old view model's handlers are removed before switching, so a replaced model no
        // longer drives this window.
        if (_viewModel != null)
        {
            _viewModel.PropertyChanged -= OnViewModelChanged;
            _viewModel.Journal.PropertyChanged -= OnJournalChanged;
            _viewModel.Rankings.PropertyChanged -= OnRankingsChanged;
            _viewModel.AttentionRequested -= ComeToFront;
            _viewModel.Notes.PropertyChanged -= OnNotesChanged;
            _viewModel.Notes.CurrentMatchChanged -= ShowNotesMatch;
        }

        _viewModel = viewModel;

        if (_viewModel != null)
        {
            _viewModel.PropertyChanged += OnViewModelChanged;
            _viewModel.Journal.PropertyChanged += OnJournalChanged;
            _viewModel.Rankings.PropertyChanged += OnRankingsChanged;
            _viewModel.AttentionRequested += ComeToFront;
            _viewModel.Notes.PropertyChanged += OnNotesChanged;
            _viewModel.Notes.CurrentMatchChanged += ShowNotesMatch;
            // The front check is a delegate so the view model reads the window's state at the
            // moment it asks, not when attached.
            _viewModel.Community.IsWindowInFront = () => IsVisible && IsActive
                                                                   && WindowState != WindowState.Minimized;

            _viewModel.IsWindowInFront = () => IsVisible && IsActive
                                                         && WindowState != WindowState.Minimized;

            _viewModel.IsIntroPlaying = () => _isIntroPlaying;
        }
    }

    private void OnWindowActivated(object? sender, EventArgs e)
    {
        _viewModel?.Community.TryShowEventIntro();
        _viewModel?.TryOfferTutorial();
    }

    /// <summary>Brings the window to the front when the view model asks for attention.</summary>
    private void ComeToFront(object? sender, EventArgs e)
    {
        if (WindowState == WindowState.Minimized)
            WindowState = WindowState.Normal;
        Activate();
        // Turning Topmost on and straight off raises the window above others without leaving it
        // pinned on top.
        Topmost = true;
        Topmost = false;
        Focus();
    }

    private void OnJournalChanged(object? sender, PropertyChangedEventArgs e)
    {
        // An empty property name means all properties changed; the open state is compared with the
        // last seen value so a repeated notification does nothing.
        if (e.PropertyName is nameof(JournalViewModel.IsOpen) or ""
            && _viewModel?.Journal.IsOpen != _wasJournalOpen)
        {
            _wasJournalOpen = _viewModel?.Journal.IsOpen ?? false;
            ApplyVisibility();
        }

        // An empty name also refreshes the glow; UpdateLogbookGlow ignores calls that do not
        // change its state.
        if (e.PropertyName is nameof(JournalViewModel.IsTeaserNew) or "")
            UpdateLogbookGlow();
    }

    private void OnRankingsChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(RankingsViewModel.IsOpen)) ApplyVisibility();
    }

    private void OnViewModelChanged(object? sender, PropertyChangedEventArgs e)
    {
        switch (e.PropertyName)
        {
            case nameof(MainViewModel.IsDeparting):
                if (_viewModel!.IsDeparting)
                    BeginDeparture();
                else
                    EndDeparture();
                break;

            case nameof(MainViewModel.IsReady):
                // ComeAlive fires only on the change from not ready to ready, not on every ready
                // notification.
                if (_viewModel!.IsReady && !_wasReady)
                    ComeAlive();
                _wasReady = _viewModel.IsReady;
                break;

            case nameof(MainViewModel.IsMotionAllowed):
                // The permission may arrive after opening; catch up on it here.
                Motion.Enabled = _viewModel!.IsMotionAllowed;
                Scene.Start(Motion.Enabled);
                ApplyVisibility();
                break;
        }
    }

    // ------------------------- Triggers -------------------------

    // For headless capture: without motion unless asked for.
    public void OpenOffscreen(bool withMotion = false)
    {
        _isOffscreen = !withMotion;
        _offscreenMotion = withMotion;
        Open();
    }

    // ------------------------- Instants -------------------------

    private void Open()
    {
        _readyGlint.Start();
        // Offscreen capture without motion forces motion off; otherwise a missing view model
        // allows motion.
        Motion.Enabled = !_isOffscreen && (_viewModel?.IsMotionAllowed ?? true);
        Scene.Start(Motion.Enabled);
        ApplyVisibility();
        UpdateLogbookGlow();

        // A capture may ask for a gag on the road at start.
        if (_viewModel?.RoadGagAtStart is { } gag)
            Scene.PlayGagForCapture(gag);

        if (_viewModel?.ShouldPlayIntro == true)
            PlayIntro();
        else
            RevealMenu(TimeSpan.Zero);
    }

    private void PlayIntro()
    {
        _isIntroPlaying = true;
        Menu.Opacity = 0;
        Menu.IsHitTestVisible = false;
        Intro.Visibility = Visibility.Visible;

        const double travel = 3.45;
        // The truck's path is measured on at least 800 pixels so a window not yet sized still
        // gives a full crossing.
        var width = Math.Max(ActualWidth, 800);

        IntroVeil.BeginAnimation(UIElement.OpacityProperty,
            Motion.Tween(1, 0, Seconds(0.9), Motion.Out));

        // The truck starts fully off-screen.
        var entry = -IntroTruck.ArtLength - 40;
        IntroTruck.BeginAnimation(TruckArt.TravelProperty, new DoubleAnimationUsingKeyFrames
        {
            Duration = Seconds(travel),
            KeyFrames =
            {
                new EasingDoubleKeyFrame(entry, KeyTime.FromTimeSpan(Seconds(0))),

                // A beat of darkness before it rolls.
                new EasingDoubleKeyFrame(entry, KeyTime.FromTimeSpan(Seconds(0.25))),
                new EasingDoubleKeyFrame((width - IntroTruck.ArtLength) * 0.42,
                    KeyTime.FromTimeSpan(Seconds(2.0)), Motion.Out),
                new EasingDoubleKeyFrame(width + 60,
                    KeyTime.FromTimeSpan(Seconds(travel)), Motion.In),
            },
        });

        IntroKicker.BeginAnimation(UIElement.OpacityProperty,
            Motion.Tween(0, 1, Seconds(0.4), Motion.Out, Seconds(0.75)));

        IntroName.BeginAnimation(UIElement.OpacityProperty,
            Motion.Tween(0, 1, Seconds(0.35), Motion.Out, Seconds(IntroTitleAtSeconds)));

        // The headlights sweep across the title as it lands.
        SweepHeadlightsAcrossTitle();

        var landing = new ScaleTransform(1.16, 1.16);
        IntroName.RenderTransform = landing;
        var drop = Motion.Tween(1.16, 1, Seconds(0.7), Motion.Out, Seconds(IntroTitleAtSeconds));
        landing.BeginAnimation(ScaleTransform.ScaleXProperty, drop);
        landing.BeginAnimation(ScaleTransform.ScaleYProperty, drop);

        ((ScaleTransform)IntroRule.RenderTransform)
            .BeginAnimation(ScaleTransform.ScaleXProperty,
                Motion.Tween(0, 1, Seconds(0.5), Motion.Out, Seconds(1.45)));

        // The title leaves before the truck does.
        var lift = new TranslateTransform();
        IntroTitleBlock.RenderTransform = lift;
        lift.BeginAnimation(TranslateTransform.YProperty,
            Motion.Tween(0, -46, Seconds(0.4), Motion.In, Seconds(2.7)));

        // The title block fades from 2.7 to 3.1 seconds; its completion ends the intro, while the
        // menu starts revealing at 3.05.
        var fade = Motion.Tween(1, 0, Seconds(0.4), Motion.In, Seconds(2.7));
        fade.Completed += (_, _) => FinishIntro();
        IntroTitleBlock.BeginAnimation(UIElement.OpacityProperty, fade);

        RevealMenu(Seconds(3.05));
    }

    /// <summary>The headlights' sweep across the title.</summary>
    private void SweepHeadlightsAcrossTitle()
    {
        var glow = (Color)FindResource("Headlight");
        var plate = Color.FromRgb(0x4A, 0x55, 0x6B);
        var light = new TranslateTransform(-0.62, 0);
        // The gradient is wider than the text and shifted from -0.62 to 0.62, so the white band
        // crosses the title from left to right.
        IntroName.Foreground = new LinearGradientBrush(new GradientStopCollection
        {
            new(glow, 0.00),
            new(glow, 0.46),
            new(Colors.White, 0.50),
            new(plate, 0.60),
            new(plate, 1.00),
        }, new System.Windows.Point(0, 0), new System.Windows.Point(1, 0))
        {
            RelativeTransform = light,
        };
        light.BeginAnimation(TranslateTransform.XProperty,
            Motion.Tween(-0.62, 0.62, Seconds(1.0), Motion.Out, Seconds(IntroTitleAtSeconds + 0.20)));
    }

    // ------------------------- Skip -------------------------

    // A click or key during the intro skips it to its end, and the menu's
    // entry animations jump to their end state.
    private void SkipIntro()
    {
        // Skipping does nothing once the intro has ended, so later clicks and keys never reset the
        // menu's animations.
        if (!_isIntroPlaying) return;

        FinishIntro();
        foreach (var block in MenuBlocks)
        {
            // The running opacity animation is removed first; otherwise it would keep overriding
            // the value set next.
            block.BeginAnimation(UIElement.OpacityProperty, null);
            block.Opacity = 1;
            block.RenderTransform = Transform.Identity;
        }
    }

    private void FinishIntro()
    {
        // Both the skip and the title fade's completion lead here; the flag makes the second call
        // a no-op.
        if (!_isIntroPlaying) return;
        _isIntroPlaying = false;
        Intro.Visibility = Visibility.Collapsed;
        IntroTruck.BeginAnimation(TruckArt.TravelProperty, null);
        Menu.BeginAnimation(UIElement.OpacityProperty, null);
        Menu.Opacity = 1;
        Menu.IsHitTestVisible = true;
    }

    // ------------------------- Reveal -------------------------

    private FrameworkElement[] MenuBlocks =>
        new FrameworkElement[]
        {
            HeaderBlock, LeftColumn, RoadBlock, FooterBlock
        };

    private void RevealMenu(TimeSpan delay)
    {
        Menu.Opacity = 1;
        // Without motion the menu just appears; the blocks keep their rest state.
        if (!Motion.Enabled) return;

        var stagger = 0;
        foreach (var block in MenuBlocks)
            Motion.Reveal(block, delay + Motion.Stagger * 2.0 * stagger++);
    }

    // -------- Stills for the documentation capture --------

    /// <summary>
    /// Moves the scene to a named instant and tells the capture how long it
    /// has to settle before the frame is taken.
    /// </summary>
    internal TimeSpan StartMotionStill(string kind)
    {
        switch (kind)
        {
            case "header-light":
                FollowTheHand(new System.Windows.Point(HeaderBlock.ActualWidth * 0.32, 46));
                return TimeSpan.FromMilliseconds(500);

            case "play-hover":
                LiftPlayShadow(true);
                PlayGlint();
                return TimeSpan.FromMilliseconds(230);

            case "logbook-glow":
                // Clearing the stored state forces UpdateLogbookGlow to restart, since it
                // otherwise ignores an unchanged state.
                _isLogbookGlowing = null;
                UpdateLogbookGlow();

                // Mid-breath, where the glow is off its rest value.
                return LogbookBreath / 2;

            case "logbook-hover":
                TurnLogbookPage();
                return TimeSpan.FromMilliseconds(320);

            case "page-turn":
                // Switch to the next tab (wrapping) so the page turn is captured.
                if (_viewModel is { } journalOwner)
                {
                    // The tab wraps after eight: from tab 7 it goes back to 0.
                    journalOwner.Journal.Tab = (journalOwner.Journal.Tab + 1) % JournalViewModel.TabCount;
                    return TimeSpan.FromMilliseconds(110);
                }
                break;

            case "loading":
                // Holds the first-load state on screen so the capture can catch it.
                if (_viewModel is { } vm)
                {
                    vm.ShowFirstLoadForCapture();
                    return TimeSpan.FromMilliseconds(500);
                }
                break;
        }
        return TimeSpan.Zero;
    }

    private void FollowTheHand(System.Windows.Point point)
    {
        // With motion off, during the intro or before the header has a width, the light is put
        // out; the width check also avoids a division by zero below.
        if (!Motion.Enabled || _isIntroPlaying || HeaderBlock.ActualWidth <= 0)
        {
            FadeHeaderLight(false);
            return;
        }

        // The light follows the pointer over the header and a little around it.
        var isLit = point.Y < HeaderBlock.ActualHeight + 30
                    && point.X >= -40
                    && point.X <= HeaderBlock.ActualWidth + 40;
        FadeHeaderLight(isLit);
        if (!isLit) return;

        HeaderLightShift.X = point.X - 310;
        // The light is vertically clamped to the header before the offset, so it does not drift
        // far below it.
        HeaderLightShift.Y = Math.Clamp(point.Y, 0, HeaderBlock.ActualHeight) - 130;

        // The title drifts slightly against the pointer.
        var offset = point.X / HeaderBlock.ActualWidth - 0.5;
        HeaderTitleShift.X = -offset * 8;
    }

    private void FadeHeaderLight(bool isLit)
    {
        // The fade runs only when the lit state changes, so mouse moves do not restart it.
        if (isLit == _isHeaderLit) return;
        _isHeaderLit = isLit;

        HeaderLight.BeginAnimation(UIElement.OpacityProperty,
            Motion.Tween(HeaderLight.Opacity, isLit ? 1 : 0, Motion.Panel, Motion.Out));

        // Without the light the title returns to rest.
        if (!isLit)
        {
            // The current animation is removed so the tween starts from the title's real present
            // offset.
            HeaderTitleShift.BeginAnimation(TranslateTransform.XProperty, null);
            HeaderTitleShift.BeginAnimation(TranslateTransform.XProperty,
                Motion.Tween(HeaderTitleShift.X, 0, Motion.Panel, Motion.Decelerate));
        }
        else
        {
            HeaderTitleShift.BeginAnimation(TranslateTransform.XProperty, null);
        }
    }

    private void GlintWhenReady()
    {
        // The periodic glint plays only in an active, visible window, once ready, and not during
        // the intro or a departure.
        if (!Motion.Enabled || !IsActive || WindowState == WindowState.Minimized) return;
        if (_viewModel is not { IsReady: true } || _viewModel.IsDeparting || _isIntroPlaying) return;
        PlayGlint();
    }

    private void LiftPlayShadow(bool isLifted)
    {
        if (!Motion.Enabled) return;
        if (PlayButton.Template.FindName("Shadow", PlayButton) is not FrameworkElement shadow) return;

        // The template's transform may be frozen; it is replaced by one that
        // can be animated.
        if (shadow.RenderTransform is not TransformGroup { Children: [_, TranslateTransform { IsFrozen: false } lift] })
        {
            lift = new TranslateTransform();
            shadow.RenderTransform = new TransformGroup
            {
                Children = { new SkewTransform(-14, 0), lift },
            };
        }

        lift.BeginAnimation(TranslateTransform.XProperty,
            Motion.Tween(lift.X, isLifted ? 4 : 0, Motion.Micro, Motion.Out));
        lift.BeginAnimation(TranslateTransform.YProperty,
            Motion.Tween(lift.Y, isLifted ? 3 : 0, Motion.Micro, Motion.Out));
    }

    /// A page of the logbook turns over when the button is hovered or focused.
    private void TurnLogbookPage()
    {
        if (!Motion.Enabled) return;

        var pivot = new ScaleTransform(1, 1, 17, 0);
        JournalTurningPage.RenderTransform = pivot;
        pivot.BeginAnimation(ScaleTransform.ScaleXProperty,
            Motion.Tween(1, -1, Motion.Page, new SineEase { EasingMode = EasingMode.EaseInOut }));
        JournalTurningPage.BeginAnimation(UIElement.OpacityProperty,
            new DoubleAnimationUsingKeyFrames
            {
                Duration = Motion.Page + Motion.Micro,
                KeyFrames =
                {
                    new LinearDoubleKeyFrame(0.85, KeyTime.FromPercent(0.12)),
                    new LinearDoubleKeyFrame(0.5, KeyTime.FromPercent(0.76)),
                    new LinearDoubleKeyFrame(0, KeyTime.FromPercent(1)),
                },
            });
    }

    /// A new journal teaser makes the logbook glow; this takes effect only
    /// when the state actually changes.
    private bool? _isLogbookGlowing;
    private static readonly TimeSpan LogbookBreath = TimeSpan.FromSeconds(1.8);
    private const int LogbookBreaths = 3;
    private const double LogbookGlowAtRest = 0.30;

    private void UpdateLogbookGlow()
    {
        var isGlowing = _viewModel?.Journal.IsTeaserNew ?? false;
        // Nothing happens unless the glow state changes; the state is not recorded while the
        // template is missing, so a later call tries again.
        if (isGlowing == _isLogbookGlowing) return;
        if (JournalButton.Template?.FindName("Glow", JournalButton) is not FrameworkElement glow)
            return; // The template is not applied yet.

        _isLogbookGlowing = isGlowing;
        // Any running animation is removed first so the new value or tween is not overridden.
        glow.BeginAnimation(UIElement.OpacityProperty, null);
        if (!Motion.Enabled)
        {
            glow.Opacity = isGlowing ? LogbookGlowAtRest : 0;
            return;
        }
        if (!isGlowing)
        {
            glow.BeginAnimation(UIElement.OpacityProperty, Motion.Tween(glow.Opacity, 0, Motion.Panel, Motion.In));
            return;
        }

        // A few slow breaths, then the glow holds at its rest value.
        var ease = new SineEase { EasingMode = EasingMode.EaseInOut };
        var breathing = new DoubleAnimationUsingKeyFrames
        {
            Duration = LogbookBreath * LogbookBreaths,
            FillBehavior = FillBehavior.HoldEnd,
        };
        for (var breath = 0; breath < LogbookBreaths; breath++)
        {
            // Each breath peaks at full opacity halfway through and returns to rest: with three
            // 1.8-second breaths, peaks at 0.9, 2.7 and 4.5 seconds, ending at 5.4 held at 0.3.
            breathing.KeyFrames.Add(new EasingDoubleKeyFrame(1,
                KeyTime.FromTimeSpan(LogbookBreath * (breath + 0.5)), ease));
            breathing.KeyFrames.Add(new EasingDoubleKeyFrame(LogbookGlowAtRest,
                KeyTime.FromTimeSpan(LogbookBreath * (breath + 1)), ease));
        }
        // The slow breath is limited to 30 frames a second.
        Timeline.SetDesiredFrameRate(breathing, 30);
        glow.BeginAnimation(UIElement.OpacityProperty, breathing);
    }

    private void ComeAlive()
    {
        // The swell needs the play button's template, so it is skipped before the button has
        // loaded.
        if (!Motion.Enabled || !PlayButton.IsLoaded) return;

        // The play button swells once, settles back, and the glint passes.
        Motion.ScaleTo(PlayButton, 1.07, Motion.State, Motion.Out);
        // The swell back starts after the first scale's duration has passed.
        var back = new DispatcherTimer { Interval = Motion.State };
        back.Tick += (_, _) =>
        {
            back.Stop();
            Motion.ScaleTo(PlayButton, 1.0, Motion.Panel, Motion.Alive);
        };
        back.Start();
        PlayGlint();
    }

    /// <summary>One pass of the glint along the play button.</summary>
    private void PlayGlint()
    {
        if (PlayButton.Template.FindName("Glint", PlayButton) is not FrameworkElement glint) return;
        var pass = Seconds(0.65);
        glint.BeginAnimation(UIElement.OpacityProperty, new DoubleAnimationUsingKeyFrames
        {
            Duration = pass,
            KeyFrames =
            {
                new LinearDoubleKeyFrame(1, KeyTime.FromPercent(0.15)),
                new LinearDoubleKeyFrame(1, KeyTime.FromPercent(0.85)),
                new LinearDoubleKeyFrame(0, KeyTime.FromPercent(1)),
            },
        });
        var sweep = new TranslateTransform(-90, 0);
        glint.RenderTransform = sweep;
        sweep.BeginAnimation(TranslateTransform.XProperty,
            Motion.Tween(-90, PlayButton.ActualWidth + 40, pass, Motion.Out));
    }

    // ------------------------- Departure -------------------------

    private void BeginDeparture()
    {
        // The window's style, state and resize mode are saved only once, so a second departure
        // cannot overwrite them with the full-screen values.
        if (_viewModel?.UseFullScreenDeparture == true && _beforeFullScreen == null)
        {
            _beforeFullScreen = (WindowStyle, WindowState, ResizeMode);
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            WindowState = WindowState.Maximized;
        }

        Departure.Visibility = Visibility.Visible;
        Menu.IsHitTestVisible = false;

        // A suspended permit plays the suspension scene first; the departure follows in
        // AfterSuspendedScene only if still departing.
        if (_viewModel?.Journal.IsSuspended == true)
        {
            PlaySuspendedScene();
            return;
        }

        PlayDeparture();
    }

    private void PlaySuspendedScene()
    {
        _isSuspendedScenePlaying = true;
        SuspendedNote.Text = Messages.PermitSuspendedNote(JournalRules.BuiltIn.Saaq);
        DepartureText.Opacity = 0;
        DepartureTruck.Opacity = 0;
        Suspended.Visibility = Visibility.Visible;
        // Any leftover fade from a previous skip is removed so the scene shows fully.
        Suspended.BeginAnimation(UIElement.OpacityProperty, null);
        Suspended.Opacity = 1;
        Menu.Opacity = 0;

        Departure.BeginAnimation(UIElement.OpacityProperty,
            Motion.Enabled ? Motion.Tween(0, 1, Motion.Panel, Motion.Out) : null);
        Departure.Opacity = 1;
        PoliceStation.Play(Math.Max(ActualWidth, 800));

        if (Motion.Enabled)
        {
            var stampScale = new ScaleTransform(2.2, 2.2);
            SuspendedStamp.RenderTransform = new TransformGroup
            {
                Children = { stampScale, new RotateTransform(-4) },
            };
            SuspendedStamp.Opacity = 0;
            SuspendedStamp.BeginAnimation(UIElement.OpacityProperty,
                Motion.Tween(0, 1, Motion.Micro, Motion.Out, Seconds(0.5)));
            var drop = Motion.Tween(2.2, 1, Motion.State, Motion.In, Seconds(0.5));
            stampScale.BeginAnimation(ScaleTransform.ScaleXProperty, drop);
            stampScale.BeginAnimation(ScaleTransform.ScaleYProperty, drop);

            Motion.Reveal(SuspendedLine, Seconds(1.0));
            Motion.Reveal(SuspendedNote, Seconds(1.3));
        }
        else
        {
            // Without motion the stamp is shown at rest, tilted.
            SuspendedStamp.RenderTransform = new RotateTransform(-4);
        }

        // The scene ends by itself after the police scene's duration unless a click skips it
        // first.
        _suspendedTimer = new DispatcherTimer { Interval = PoliceScene.Duration };
        _suspendedTimer.Tick += (_, _) => SkipSuspendedScene();
        _suspendedTimer.Start();
    }

    private void SkipSuspendedScene()
    {
        // The flag guards against a timer tick and a click both ending the scene.
        if (!_isSuspendedScenePlaying) return;
        _isSuspendedScenePlaying = false;
        _suspendedTimer?.Stop();
        _suspendedTimer = null;

        if (!Motion.Enabled)
        {
            AfterSuspendedScene();
            return;
        }

        var fade = Motion.Tween(1, 0, Motion.State, Motion.In);
        fade.Completed += (_, _) => AfterSuspendedScene();
        Suspended.BeginAnimation(UIElement.OpacityProperty, fade);
    }

    private void AfterSuspendedScene()
    {
        Suspended.Visibility = Visibility.Collapsed;
        PoliceStation.Stop();
        DepartureText.Opacity = 1;
        DepartureTruck.Opacity = 1;
        // The departure may have ended while the scene played; the truck then does not leave.
        if (_viewModel?.IsDeparting == true)
            PlayDeparture();
    }

    private void PlayDeparture()
    {
        var width = Math.Max(ActualWidth, 800);
        var sideTravel = width * 0.04;
        DepartureTruck.BeginAnimation(TruckArt.TravelProperty, null);
        DepartureTruck.Travel = sideTravel;

        FrameworkElement[] lines = { DepartureKicker, DepartureTitle, DepartureWelcome };

        if (!Motion.Enabled)
        {
            Departure.BeginAnimation(UIElement.OpacityProperty, null);
            Departure.Opacity = 1;
            Menu.Opacity = 0;
            // Without motion the truck is shown centred, at half of the width less its length.
            DepartureTruck.Travel = (width - DepartureTruck.ArtLength) / 2;
            return;
        }

        Departure.BeginAnimation(UIElement.OpacityProperty, Motion.Tween(0, 1, Motion.Panel, Motion.Out));
        Menu.BeginAnimation(UIElement.OpacityProperty, Motion.Tween(1, 0, Motion.Panel, Motion.In));

        // The truck waits, eases back a little, then pulls away off the right edge.
        DepartureTruck.BeginAnimation(TruckArt.TravelProperty, new DoubleAnimationUsingKeyFrames
        {
            Duration = Seconds(4.2),
            KeyFrames =
            {
                new EasingDoubleKeyFrame(sideTravel, KeyTime.FromTimeSpan(Seconds(0))),
                new EasingDoubleKeyFrame(sideTravel, KeyTime.FromTimeSpan(Seconds(0.7))),
                new EasingDoubleKeyFrame(sideTravel - 10, KeyTime.FromTimeSpan(Seconds(1.0)), Motion.Out),
                new EasingDoubleKeyFrame(width + 80, KeyTime.FromTimeSpan(Seconds(4.2)),
                    new PowerEase { EasingMode = EasingMode.EaseIn, Power = 2.6 }),
            },
        });

        // The words appear one after another, then the steps.
        for (var index = 0; index < lines.Length; index++)
            Motion.Reveal(lines[index], Seconds(0.2) + Motion.Stagger * 3.0 * index);
        Motion.Reveal(DepartureSteps, Seconds(2.3));
    }

    /// <summary>
    /// The departure fades out and the menu returns.
    /// </summary>
    private void EndDeparture()
    {
        // Ending the departure also ends a suspension scene still playing, without running
        // AfterSuspendedScene.
        _isSuspendedScenePlaying = false;
        _suspendedTimer?.Stop();

        if (!Motion.Enabled)
        {
            AfterDeparture();
            return;
        }

        var fade = Motion.Tween(1, 0, Motion.Panel, Motion.In);
        fade.Completed += (_, _) => AfterDeparture();
        Departure.BeginAnimation(UIElement.OpacityProperty, fade);
    }

    private void AfterDeparture()
    {
        Departure.Visibility = Visibility.Collapsed;
        Suspended.Visibility = Visibility.Collapsed;
        PoliceStation.Stop();
        DepartureText.Opacity = 1;
        DepartureTruck.Opacity = 1;
        DepartureTruck.BeginAnimation(TruckArt.TravelProperty, null);
        Menu.BeginAnimation(UIElement.OpacityProperty, null);
        Menu.Opacity = 1;
        Menu.IsHitTestVisible = true;

        if (_beforeFullScreen is { } before)
        {
            // The state is restored last, after the style and resize mode, so the window returns
            // to its earlier size with its frame back.
            WindowStyle = before.Item1;
            ResizeMode = before.Item3;
            WindowState = before.Item2;
            _beforeFullScreen = null;
        }

        // Minimising comes after the restore so the saved state is not lost.
        if (_viewModel?.MinimiseAfterDeparture == true)
            WindowState = WindowState.Minimized;
    }

    // ----------------------- Scene swap -----------------------

    /// <summary>
    /// Rebuilds the road when the seasonal theme changes. Swapping in place
    /// keeps the z-order and leaves the cover state alone.
    /// </summary>
    private void RebuildScene()
    {
        var index = RootGrid.Children.IndexOf(Scene);
        if (index < 0) return;

        // The old scene is stopped before it leaves the tree.
        Scene.Start(false); // detach any Rendering handler it still owns
        // A fresh scene replaces the old one rather than restyling it; it is put back at the same
        // child index so it stays under the menu and covers.
        var replacement = new RoadScene();
        RootGrid.Children.RemoveAt(index);
        RootGrid.Children.Insert(index, replacement);
        Scene = replacement;
        // The new scene inherits the current hide state, because ApplyCover only acts when that
        // state changes and would otherwise leave it visible under the rankings.
        Scene.Visibility = _isUnderHidden ? Visibility.Hidden : Visibility.Visible;
        Scene.ClearHeader(HeaderBlock.Margin.Top + HeaderBlock.ActualHeight);

        // Before the window has loaded, Open starts the scene; starting here too would start it
        // twice.
        if (IsLoaded)
        {
            Scene.Start(Motion.Enabled);
            ApplyVisibility();
        }
    }

    // ------------------------- Visibility -------------------------

    /// <summary>
    /// Ambient motion and the scenery run only while the window is in the
    /// foreground and not sitting behind a running game.
    /// </summary>
    private void ApplyVisibility()
    {
        // A window painting offscreen for capture with motion counts as visible.
        var isForeground = (IsVisible || _offscreenMotion) && WindowState != WindowState.Minimized;

        // An inactive window with the game running is taken to be behind the game.
        var isUnderGame = isForeground && !IsActive && _viewModel?.IsGameRunning() == true;

        // Ambient motion pauses whenever the window is not in the foreground or sits behind the
        // game, even with nothing open over the scenery.
        Motion.AmbientPaused = !isForeground || isUnderGame;

        // The scenery turns only when nothing covers it.
        if (isForeground && !isUnderGame && _viewModel?.Journal.IsOpen != true
            && _viewModel?.Rankings.IsOpen != true)
            Scene.Resume();
        else
            Scene.Pause();

        CoverUnderPages();
        _viewModel?.SetWindowVisible(isForeground);
    }

    /// <summary>
    /// Applies the covers; a cover that is rolling in with motion takes effect
    /// once its animation has finished.
    /// </summary>
    private void CoverUnderPages()
    {
        var (hide, wait) = Covering();

        // A cover is rolling when motion is on and the hide or wait state is being switched on
        // now; switching off is never delayed.
        var rolling = Motion.Enabled
                      && ((hide && !_isUnderHidden) || (wait && !_isUnderWaiting));

        // Any earlier pending cover is cancelled so that only the latest state is applied.
        _coverLater.Stop();
        // While rolling, a newly wanted cover is held back and only covers already in place are
        // kept, so the scenery stays visible under the panel's entrance.
        ApplyCover(hide && (_isUnderHidden || !rolling),
            wait && (_isUnderWaiting || !rolling));
        if (rolling)
            _coverLater.Start();
    }

    private (bool Hide, bool Wait) Covering()
    {
        var hide = _viewModel?.Rankings.IsOpen == true;
        // Hiding implies waiting: the rankings both hide the scenery and hold the menu, while the
        // journal only holds it.
        var wait = hide || _viewModel?.Journal.IsOpen == true;
        return (hide, wait);
    }

    private void ApplyCover(bool hide, bool wait)
    {
        // Each cover is applied only on a change, so repeated visibility checks do not restart the
        // menu's cover animation.
        if (hide != _isUnderHidden)
        {
            _isUnderHidden = hide;
            var visibility = hide ? Visibility.Hidden : Visibility.Visible;
            Scene.Visibility = visibility;
            Menu.Visibility = visibility;
            JournalPages.Visibility = visibility;
        }

        if (wait != _isUnderWaiting)
        {
            _isUnderWaiting = wait;
            Motion.Cover(Menu, wait);
        }
    }

    // ------------------------- Helpers -------------------------

    private static TimeSpan Seconds(double seconds) => TimeSpan.FromSeconds(seconds);

    private void UseDarkTitleBar()
    {
        var handle = new WindowInteropHelper(this).Handle;

        // The attribute takes a 4-byte boolean; 1 switches the dark title bar on.
        int dark = 1;
        DwmSetWindowAttribute(handle, UseImmersiveDarkMode, ref dark, sizeof(int));

        // The non-client frame shows the HWND's clear colour.
        var target = HwndSource.FromHwnd(handle)?.CompositionTarget;
        if (target != null)
            target.BackgroundColor = (Color)FindResource("NightDeep");
    }

    /// <summary>Hides or reveals the window without touching its rendering or state.</summary>
    private void SetCloaked(bool isCloaked)
    {
        var cloaked = isCloaked ? 1 : 0;
        DwmSetWindowAttribute(new WindowInteropHelper(this).Handle, Cloak, ref cloaked, sizeof(int));
    }

    [System.Runtime.InteropServices.DllImport("user32.dll")]
    private static extern bool RegisterHotKey(nint window, int id, uint modifiers, uint key);

    [System.Runtime.InteropServices.DllImport("user32.dll")]
    private static extern bool UnregisterHotKey(nint window, int id);

    [System.Runtime.InteropServices.DllImport("dwmapi.dll")]
    private static extern int DwmSetWindowAttribute(nint window, int attribute, ref int value, int size);
}
