using System;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using EvsaNex.App.ViewModels;

namespace EvsaNex.App.Views;

/// <summary>Guided tour overlay: dims the window, cuts a spotlight around the element the
///  current step points at, and moves the card to the half of the window the spotlight
///  leaves free. A step whose target cannot be found draws no ring and centres the card.</summary>
public partial class TutorialView : UserControl
{
    // Padding around the inflated spotlight.
    private const double RingPadding = 8;

    private TutorialViewModel? _tutorial;

    // _ringShown is the rect actually drawn (written at exactly one point, inside Place), so
    // the skip-if-unchanged check compares against output.
    private Rect? _ringShown;
    private bool _placedWithoutRing;

    // FindTarget caches the element it last resolved, keyed by the target id, and reuses it
    // while it stays visible inside this window's visual tree.
    private string? _targetKey;
    private FrameworkElement? _target;

    // Re-places the ring periodically so it follows a target that moves.
    private readonly DispatcherTimer _follow = new() { Interval = TimeSpan.FromMilliseconds(350) };

    public TutorialView()
    {
        InitializeComponent();
        _follow.Tick += (_, _) => Place();
        DataContextChanged += (_, _) => Attach(DataContext as TutorialViewModel);
        SizeChanged += (_, _) => Place();
        IsVisibleChanged += (_, _) =>
        {
            if (IsVisible)
            {
                // On every open: forget what was last drawn, the layout may have changed since.
                _ringShown = null;
                _placedWithoutRing = false;
                Place();
                FocusMainButton();
                _follow.Start();
            }
            else
            {
                _follow.Stop();
                Halo.BeginAnimation(OpacityProperty, null);
            }
        };
        PreviewKeyDown += OnKey;
        // Turning motion on or off must restart or stop the pulse. Clearing the drawn state keeps
        // the unchanged-picture check in Place from skipping that redraw.
        Motion.StateChanged += () => Dispatcher.BeginInvoke(() =>
        {
            _ringShown = null;
            _placedWithoutRing = false;
            Place();
        });
    }

    private void Attach(TutorialViewModel? tutorial)
    {
        // The handler is detached from the previous view model so its screen changes no longer
        // move this overlay.
        if (_tutorial is not null)
            _tutorial.ScreenChanged -= OnScreenChanged;
        _tutorial = tutorial;
        if (_tutorial is not null)
            _tutorial.ScreenChanged += OnScreenChanged;
    }

    // Deferred to Loaded priority so Place measures the new screen's settled layout.
    private void OnScreenChanged() => Dispatcher.BeginInvoke(() =>
    {
        _ringShown = null;
        _placedWithoutRing = false;
        Place();
        FocusMainButton();
    }, DispatcherPriority.Loaded);

    private void OnKey(object sender, KeyEventArgs pressed)
    {
        var vm = _tutorial;
        if (vm?.IsOpen != true) return;
        ICommand? command = pressed.Key switch
        {
            Key.Escape => vm.LaterCommand,
            // Right = advance, Left = go back, never stolen from a focused text box.
            Key.Right when Keyboard.FocusedElement is not TextBox => vm.NextCommand,
            Key.Left when Keyboard.FocusedElement is not TextBox => vm.BackCommand,
            _ => null,
        };
        // Escape is always marked handled, even when LaterCommand cannot run, so the key never
        // reaches controls underneath the overlay.
        if (command?.CanExecute(null) == true)
        {
            command.Execute(null);
            pressed.Handled = true;
        }
        else if (pressed.Key == Key.Escape)
        {
            pressed.Handled = true;
        }
    }

    private void FocusMainButton()
    {
        if (!IsVisible || _tutorial is null) return;
        // Exactly one of Next and Done is visible, depending on IsLast, so focus goes to the
        // visible one.
        var main = _tutorial.IsLast ? DoneButton : NextButton;
        main.Focus();
        Keyboard.Focus(main);
    }

    private void Place()
    {
        // Nothing is drawn while hidden or before the view has a size, since the scrim is sized
        // from ActualWidth and ActualHeight.
        if (!IsVisible || ActualWidth <= 0 || ActualHeight <= 0) return;

        var pointsAt = _tutorial?.PointsAt;
        var target = pointsAt is null ? null : FindTarget(pointsAt);

        // Same picture as what is already on screen: nothing to redraw.
        if (_ringShown is { } shown && target is { } same
            && Math.Abs(shown.X - same.X) < 0.5 && Math.Abs(shown.Y - same.Y) < 0.5
            && Math.Abs(shown.Width - same.Width) < 0.5 && Math.Abs(shown.Height - same.Height) < 0.5
            && Scrim.Data is not null)
            return;

        // Fallback placements are keyed on size alone.
        if (target is null && _placedWithoutRing
            && Scrim.Data is RectangleGeometry sized
            && sized.Rect.Width == ActualWidth && sized.Rect.Height == ActualHeight)
            return;
        // This is the only place _ringShown is written, so it always holds the target rect last
        // placed, or null when no target was found.
        _ringShown = target;
        _placedWithoutRing = target is null;

        var full = new RectangleGeometry(new Rect(0, 0, ActualWidth, ActualHeight));
        // The hole is the target grown by 8 on each side. For example, a 100x40 target at (50,20)
        // gives a 116x56 hole at (42,12). The hole is then clipped to the view so the halo never
        // extends past the edge.
        var hole = target is { } found ? Rect.Inflate(found, RingPadding, RingPadding) : Rect.Empty;
        hole.Intersect(new Rect(0, 0, ActualWidth, ActualHeight));
        if (hole.IsEmpty)
        {
            // No matching element, or one wholly outside the view: full scrim, card centred, no
            // ring.
            Scrim.Data = full;
            Halo.Visibility = Visibility.Collapsed;
            Halo.BeginAnimation(OpacityProperty, null);
            Card.VerticalAlignment = VerticalAlignment.Center;
            return;
        }

        Scrim.Data = new CombinedGeometry(GeometryCombineMode.Exclude, full,
            new RectangleGeometry(hole, 6, 6));

        Halo.Margin = new Thickness(hole.Left, hole.Top, 0, 0);
        Halo.Width = hole.Width;
        Halo.Height = hole.Height;
        Halo.Visibility = Visibility.Visible;

        // The card goes to the half the hole leaves free. A hole whose centre is below the middle
        // puts the card at the top; a hole centred exactly on the middle puts it at the bottom.
        Card.VerticalAlignment = hole.Top + hole.Height / 2 > ActualHeight / 2
            ? VerticalAlignment.Top
            : VerticalAlignment.Bottom;

        // Opacity pulse, 0.45 <-> 1.0, 0.9s each way; only while motion is enabled and not paused.
        if (Motion.Enabled && !Motion.AmbientPaused)
        {
            var pulse = new DoubleAnimation(0.45, 1, TimeSpan.FromMilliseconds(900))
            {
                AutoReverse = true,
                RepeatBehavior = RepeatBehavior.Forever,
                EasingFunction = new SineEase { EasingMode = EasingMode.EaseInOut },
            };
            // The pulse is capped at 30 fps because a slow opacity fade needs no more frames.
            Timeline.SetDesiredFrameRate(pulse, 30);
            Halo.BeginAnimation(OpacityProperty, pulse);
        }
        else
        {
            // The animation is cleared first, because a running animation would override the local
            // Opacity value set next.
            Halo.BeginAnimation(OpacityProperty, null);
            Halo.Opacity = 1;
        }
    }

    private Rect? FindTarget(string key)
    {
        // Targets are found by element Name, or by a unique AutomationProperties.Name for
        // rows that carry no element Name.
        var (name, automationName) = key switch
        {
            "play" => ("PlayButton", null),
            "signin" => ("SignInButton", null),
            "gift" => ("GiftTile", null),
            "driving" => (null, "Expérience de conduite"),
            "site" => ("SiteMenuToggle", null),
            "logbook" => (null, "Ouvrir mon Logbook"),
            _ => ((string?)null, (string?)null),
        };
        // An unknown or unmapped key yields no target, and the step shows a centred card with no
        // ring.
        if (name is null && automationName is null) return null;

        // Walk to the topmost ancestor so the downward search covers this window's tree.
        DependencyObject host = this;
        while (VisualTreeHelper.GetParent(host) is { } up) host = up;

        FrameworkElement? hit;
        // The cached element is reused only for the same key, and only while it is visible, has a
        // size and is still inside this window's tree.
        if (_targetKey == key && _target is { } cached
            && cached.IsVisible && cached.ActualWidth > 0 && cached.ActualHeight > 0
            && cached.IsDescendantOf(host))
        {
            // Still alive and still visible: reuse it instead of re-walking the tree.
            hit = cached;
        }
        else
        {
            hit = Search(host, name, automationName);
            _targetKey = key;
            _target = hit;
        }
        if (hit is null) return null;
        try
        {
            return hit.TransformToVisual(this).TransformBounds(
                new Rect(0, 0, hit.ActualWidth, hit.ActualHeight));
        }
        // The two elements can momentarily live in different Visual trees mid-unload.
        catch (InvalidOperationException) { return null; }
    }

    private FrameworkElement? Search(DependencyObject parent, string? name, string? automationName)
    {
        for (var i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
        {
            var child = VisualTreeHelper.GetChild(parent, i);
            // The overlay itself is skipped, so its own elements can never be taken for the
            // target.
            if (ReferenceEquals(child, this)) continue;
            if (child is FrameworkElement fe && fe.IsVisible
                && fe.ActualWidth > 0 && fe.ActualHeight > 0)
            {
                if (name is not null && fe.Name == name) return fe;
                if (automationName is not null
                    && AutomationProperties.GetName(fe) == automationName) return fe;
            }
            // The search is depth-first in child order, and the first visible match wins.
            if (Search(child, name, automationName) is { } found) return found;
        }
        return null;
    }
}
