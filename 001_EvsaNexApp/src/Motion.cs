using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace EvsaNex.App;

/// <summary>
/// Overdrive's motion language, one vocabulary for the whole window. Three
/// times decide most animations: Micro for a press, State for a change that
/// happens in place, Panel for anything that travels. Entrances ease out so
/// they arrive with momentum, exits ease in and go.
///
/// Everything animates transforms and opacity only, and every entry point
/// skips its animation when motion is disabled.
/// </summary>
public static class Motion
{
    /// <summary>
    /// Micro is used for presses and hover, State for fades and pulses in place, and Panel and Page
    /// for movement across the window.
    /// </summary>
    public static readonly TimeSpan Micro = TimeSpan.FromMilliseconds(120);
    public static readonly TimeSpan State = TimeSpan.FromMilliseconds(260);
    public static readonly TimeSpan Panel = TimeSpan.FromMilliseconds(340);
    public static readonly TimeSpan Page = TimeSpan.FromMilliseconds(380);

    /// <summary>Delay between the items of a cascaded entrance.</summary>
    public static readonly TimeSpan Stagger = TimeSpan.FromMilliseconds(45);

    /// <summary>
    /// Travel is the horizontal distance a Reveal starts from, in device-independent units, to the
    /// left of its place.
    /// </summary>
    public const double Travel = 18;
    private const int MaxStaggeredItems = 8;

    /// <summary>
    /// The easings are frozen so that one instance can be shared by every animation in the window.
    /// </summary>
    public static readonly IEasingFunction Out = Freeze(new CubicEase { EasingMode = EasingMode.EaseOut });
    public static readonly IEasingFunction In = Freeze(new CubicEase { EasingMode = EasingMode.EaseIn });
    public static readonly IEasingFunction Alive = Freeze(new BackEase { EasingMode = EasingMode.EaseOut, Amplitude = 0.6 });
    public static readonly IEasingFunction Decelerate = Freeze(new ExponentialEase { EasingMode = EasingMode.EaseOut, Exponent = 5 });

    /// <summary>
    /// Master switch. False is the calm mode: every entry point below skips its
    /// animation, so nothing downstream needs to ask.
    /// </summary>
    /// <remarks>
    /// Changing it also raises <see cref="StateChanged"/> and re-reads every
    /// beckoning element, so ambient animations start or stop at once.
    /// </remarks>
    private static bool _enabled = true;
    public static bool Enabled
    {
        get => _enabled;
        set
        {
            if (_enabled != value)
            {
                _enabled = value;
                StateChanged?.Invoke();
                // The snapshot is needed because UpdateBeckon removes an element from Beckoning
                // when its Beckon is off. Changing the set during the loop would throw.
                foreach (var target in Beckoning.ToList()) UpdateBeckon(target);
            }
        }
    }

    /// <summary>
    /// Users can pause ambient breathing independently of the app's motion
    /// preference: motion that runs indefinitely should still have a quiet switch.
    /// </summary>
    private static bool _ambientPaused;
    public static bool AmbientPaused
    {
        get => _ambientPaused;
        set
        {
            if (_ambientPaused != value)
            {
                _ambientPaused = value;
                StateChanged?.Invoke();
                // The snapshot here follows the same rule as in Enabled: UpdateBeckon may remove
                // an element from the set.
                foreach (var target in Beckoning.ToList()) UpdateBeckon(target);
            }
        }
    }

    /// <summary>Raised when enabling, pausing or covering changes, so ambient animations re-read their state.</summary>
    public static event Action? StateChanged;

    /// <summary>Marks a part of the window as covered; the value is inherited by its descendants.</summary>
    public static readonly DependencyProperty CoveredProperty =
        DependencyProperty.RegisterAttached("Covered", typeof(bool), typeof(Motion), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.Inherits));

    public static void SetCovered(DependencyObject element, bool value) => element.SetValue(CoveredProperty, value);
    public static bool GetCovered(DependencyObject element) => (bool)element.GetValue(CoveredProperty);

    /// <summary>
    /// Covers or uncovers a part of the window; ambient motion inside a covered
    /// part holds still.
    /// </summary>
    public static void Cover(FrameworkElement part, bool covered)
    {
        // Returning early when nothing changed keeps StateChanged from firing, so no ambient
        // animation restarts for nothing.
        if (GetCovered(part) == covered) return;
        SetCovered(part, covered);
        StateChanged?.Invoke();
        // Only beckoning elements inside the part are re-read, because coverage is inherited
        // downward. Shimmer elements re-read through StateChanged instead.
        foreach (var target in Beckoning.ToList())
            if (part.IsAncestorOf(target)) UpdateBeckon(target);
    }

    /// <summary>Changes under a thousandth are ignored; any change re-rasterizes every cached element.</summary>
    private static double _cacheScale = 1;
    public static double CacheScale
    {
        get => _cacheScale;
        set
        {
            // Zero, negative and near-equal values are ignored. For example, going from 1 to
            // 1.0005 changes nothing, so no cached element re-rasterizes.
            if (value > 0 && Math.Abs(value - _cacheScale) > 0.001)
            {
                _cacheScale = value;
                CacheScaleChanged?.Invoke();
            }
        }
    }

    /// <summary>Re-stamp <see cref="CachedProperty"/> holders with the current cache scale.</summary>
    private static event Action? CacheScaleChanged;

    /// <summary>
    /// While on, the element keeps a bitmap cache of itself at
    /// <see cref="CacheScale"/> while it is loaded, re-stamped whenever the
    /// cache scale changes.
    /// </summary>
    public static readonly DependencyProperty CachedProperty =
        DependencyProperty.RegisterAttached("Cached", typeof(bool), typeof(Motion), new PropertyMetadata(false, OnCachedChanged));

    public static void SetCached(DependencyObject element, bool value) => element.SetValue(CachedProperty, value);
    public static bool GetCached(DependencyObject element) => (bool)element.GetValue(CachedProperty);

    private static void OnCachedChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
    {
        // Only the change from off to on subscribes. Setting true again would otherwise add a
        // second pair of Loaded and Unloaded handlers, and every cache-scale change would then
        // stamp the element twice.
        if (target is not FrameworkElement element || e.NewValue is not true || e.OldValue is true) return;
        void Stamp() => element.CacheMode = new BitmapCache(CacheScale) { SnapsToDevicePixels = true };
        // The stamp subscribes on Loaded and unsubscribes on Unloaded. While the element is
        // unloaded, the static event holds no reference to it, and it gets a fresh stamp at the
        // current scale when it returns.
        element.Loaded += (_, _) => { CacheScaleChanged += Stamp; Stamp(); };
        element.Unloaded += (_, _) => CacheScaleChanged -= Stamp;
    }

    /// <summary>
    /// This reads the system's client-area animation setting. Enabled does not consult it.
    /// </summary>
    public static bool SystemAnimationsEnabled => SystemParameters.ClientAreaAnimation;

    /// <summary>The tactile squeeze-and-settle, on buttons and anything pressable.</summary>
    public static readonly DependencyProperty PressProperty =
        DependencyProperty.RegisterAttached("Press", typeof(bool), typeof(Motion), new PropertyMetadata(false, OnPressChanged));

    public static void SetPress(DependencyObject element, bool value) => element.SetValue(PressProperty, value);
    public static bool GetPress(DependencyObject element) => (bool)element.GetValue(PressProperty);

    private static void OnPressChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
    {
        if (target is not FrameworkElement element || e.NewValue is not true) return;

        element.RenderTransformOrigin = new Point(0.5, 0.5);
        element.PreviewMouseLeftButtonDown += (_, _) => ScaleTo(element, 0.96, Micro, Out);
        element.PreviewMouseLeftButtonUp += (_, _) => ScaleTo(element, 1, Micro, Out);
        element.MouseEnter += (_, _) => ScaleTo(element, 1.03, Micro, Out);
        element.MouseLeave += (_, _) => ScaleTo(element, 1, Micro, Out);
    }

    /// <summary>
    /// One shared Loaded handler springs every entrance at its own offset, so a
    /// cascade costs a single property rather than a handler per element.
    /// </summary>
    public static readonly DependencyProperty RevealIndexProperty =
        DependencyProperty.RegisterAttached("RevealIndex", typeof(int), typeof(Motion), new PropertyMetadata(-1, OnRevealIndexChanged));

    public static void SetRevealIndex(DependencyObject element, int value) => element.SetValue(RevealIndexProperty, value);
    public static int GetRevealIndex(DependencyObject element) => (int)element.GetValue(RevealIndexProperty);

    private static void OnRevealIndexChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
    {
        // Only the first move from the unset -1 to a valid index subscribes, so each element gets
        // one Loaded handler.
        if (target is FrameworkElement element && (int)e.NewValue >= 0 && (int)e.OldValue < 0)
            element.Loaded += (_, _) => Reveal(element, Stagger * Math.Min(GetRevealIndex(element), MaxStaggeredItems));
    }

    public static void Reveal(FrameworkElement element, TimeSpan delay)
    {
        if (!Enabled) return;

        var shift = new TranslateTransform(-Travel, 0);
        element.RenderTransform = shift;
        element.Opacity = 0;
        element.BeginAnimation(UIElement.OpacityProperty, Tween(0, 1, Panel, Out, delay));
        shift.BeginAnimation(TranslateTransform.XProperty, Tween(-Travel, 0, Panel, Decelerate, delay));
    }

    /// <summary>
    /// Set to a value that changes when something should react: the value is
    /// compared, not watched for events, so a count or a string both work.
    /// With <see cref="PulseOnLoadProperty"/>, every load counts.
    /// </summary>
    public static readonly DependencyProperty PulseOnProperty =
        DependencyProperty.RegisterAttached("PulseOn", typeof(object), typeof(Motion), new PropertyMetadata(null, OnPulseValueChanged));

    public static void SetPulseOn(DependencyObject element, object? value) => element.SetValue(PulseOnProperty, value);
    public static object? GetPulseOn(DependencyObject element) => element.GetValue(PulseOnProperty);

    private static void OnPulseValueChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
    {
        // A first value is initial state; animating it would pulse on every load.
        if (target is FrameworkElement element && element.IsLoaded && e.OldValue is not null && !Equals(e.OldValue, e.NewValue))
            Pulse(element);
    }

    public static readonly DependencyProperty PulseOnLoadProperty =
        DependencyProperty.RegisterAttached("PulseOnLoad", typeof(bool), typeof(Motion), new PropertyMetadata(false, OnPulseOnLoadChanged));

    public static void SetPulseOnLoad(DependencyObject element, bool value) => element.SetValue(PulseOnLoadProperty, value);
    public static bool GetPulseOnLoad(DependencyObject element) => (bool)element.GetValue(PulseOnLoadProperty);

    private static void OnPulseOnLoadChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
    {
        if (target is FrameworkElement element && e.NewValue is true)
            element.Loaded += (_, _) => Pulse(element);
    }

    /// <summary>
    /// An attention pulse, peaking at 1.35 for a pill (a live badge); callers
    /// pass a lower peak where a large swell would read as too loud.
    /// </summary>
    public static void Pulse(FrameworkElement element) => Pulse(element, 1.35);

    public static void Pulse(FrameworkElement element, double peak)
    {
        if (!Enabled) return;

        element.RenderTransformOrigin = new Point(0.5, 0.5);
        var scale = new ScaleTransform(1, 1);
        element.RenderTransform = scale;

        // The pulse lasts two State lengths, 520 ms. It reaches the peak at 35%, about 182 ms,
        // easing out, then eases back in to 1.
        var animation = new DoubleAnimationUsingKeyFrames { Duration = State + State };
        animation.KeyFrames.Add(new EasingDoubleKeyFrame(peak, KeyTime.FromPercent(0.35), Out));
        animation.KeyFrames.Add(new EasingDoubleKeyFrame(1, KeyTime.FromPercent(1), In));
        // One frozen-free timeline drives both axes, so the scale stays uniform.
        scale.BeginAnimation(ScaleTransform.ScaleXProperty, animation);
        scale.BeginAnimation(ScaleTransform.ScaleYProperty, animation);
    }

    /// <summary>
    /// Holds a normally hidden overlay in the tree while it animates, because a
    /// collapsed element has nothing to fade. Proper animated visibility.
    /// </summary>
    public static readonly DependencyProperty ShowWhenProperty =
        DependencyProperty.RegisterAttached("ShowWhen", typeof(bool), typeof(Motion), new PropertyMetadata(false, OnShowWhenChanged));

    public static void SetShowWhen(DependencyObject element, bool value) => element.SetValue(ShowWhenProperty, value);
    public static bool GetShowWhen(DependencyObject element) => (bool)element.GetValue(ShowWhenProperty);

    private static void OnShowWhenChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
    {
        if (target is not FrameworkElement overlay) return;
        var show = (bool)e.NewValue;
        // The overlay's first child, if it is a FrameworkElement, is treated as the sliding panel.
        // Any other first child just fades with the overlay.
        var panel = overlay is System.Windows.Controls.Panel { Children: { Count: > 0 } children } ? children[0] as FrameworkElement : null;

        if (!Enabled)
        {
            // Any running fade is removed before snapping, or its Completed handler could still
            // collapse the overlay afterwards.
            overlay.BeginAnimation(UIElement.OpacityProperty, null);
            overlay.Opacity = 1;
            overlay.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
            return;
        }

        if (show)
        {
            overlay.Visibility = Visibility.Visible;
            overlay.BeginAnimation(UIElement.OpacityProperty, Tween(0, 1, State, Out));

            if (panel is not null)
            {
                var shift = new TranslateTransform(-36, 0);
                var resize = new ScaleTransform(0.985, 0.985);
                panel.RenderTransformOrigin = new Point(0.5, 0.5);
                // The scale is listed before the translation, so the 36 px shift is applied after
                // scaling and is not shrunk by it.
                panel.RenderTransform = new TransformGroup { Children = { resize, shift } };
                CacheWhileMoving(panel, Panel);
                shift.BeginAnimation(TranslateTransform.XProperty, Tween(-36, 0, Panel, Decelerate));
                resize.BeginAnimation(ScaleTransform.ScaleXProperty, Tween(0.985, 1, Panel, Decelerate));
                resize.BeginAnimation(ScaleTransform.ScaleYProperty, Tween(0.985, 1, Panel, Decelerate));
            }
        }
        else
        {
            // The fade starts from the current opacity, so hiding in the middle of a show does not
            // jump back to full.
            var fade = Tween(overlay.Opacity, 0, State, In);
            // If the overlay was shown again while fading out, it stays visible.
            fade.Completed += (_, _) => { if (!GetShowWhen(overlay)) overlay.Visibility = Visibility.Collapsed; };
            overlay.BeginAnimation(UIElement.OpacityProperty, fade);
        }
    }

    /// <summary>
    /// Bitmap-caches an element for the length of an animation, so its subtree
    /// is not re-rendered every frame.
    /// </summary>
    /// <remarks>
    /// An element that already carries a cache mode of its own is left alone,
    /// and the cache is released only while it is still the one this call set.
    /// </remarks>
    private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<CacheMode, CacheMode> MovingCaches = [];

    public static void CacheWhileMoving(UIElement element, TimeSpan duration)
    {
        // A cache mode that this method did not create belongs to someone else and is left in
        // place. One it did create is still replaced, so a new movement restarts the release timer
        // with a fresh cache.
        if (element.CacheMode is { } owned && !MovingCaches.TryGetValue(owned, out _)) return;
        var cache = new BitmapCache(CacheScale) { SnapsToDevicePixels = true };
        // The table holds its keys weakly, so an entry lasts only as long as the cache object
        // itself. Membership means this method created the cache.
        MovingCaches.AddOrUpdate(cache, cache);
        element.CacheMode = cache;
        // The release waits a Micro beyond the animation. For example, a Panel move keeps its
        // cache for 340 + 120 = 460 ms, so the last frames still draw from the bitmap.
        var release = new DispatcherTimer(DispatcherPriority.Background) { Interval = duration + Micro };
        release.Tick += (_, _) =>
        {
            release.Stop();
            // Something else may have set its own cache mode in the meantime, and that one must
            // survive. A later call's cache is also different by reference, so the older timer
            // cannot remove it.
            if (ReferenceEquals(element.CacheMode, cache))
                element.CacheMode = null;
        };
        release.Start();
    }

    /// <summary>
    /// Brings a new page in from the side: a forward direction slides it in
    /// from the right, a backward one from the left.
    /// </summary>
    public static void TurnPage(FrameworkElement page, int direction)
    {
        if (!Enabled) return;

        // A direction of 0 counts as forward. Any positive value travels +56 and any negative
        // value −56, whatever its size.
        var travel = 56 * Math.Sign(direction == 0 ? 1 : direction);
        var resize = new ScaleTransform(0.965, 0.965);
        var shift = new TranslateTransform(travel, 0);
        // The origin sits near the edge the page enters from: 15% across for forward and 85% for
        // backward.
        page.RenderTransformOrigin = new Point(direction >= 0 ? 0.15 : 0.85, 0.5);
        page.RenderTransform = new TransformGroup { Children = { resize, shift } };
        CacheWhileMoving(page, Page);
        page.BeginAnimation(UIElement.OpacityProperty, Tween(0, 1, Page, Out));
        shift.BeginAnimation(TranslateTransform.XProperty, Tween(travel, 0, Page, Decelerate));
        resize.BeginAnimation(ScaleTransform.ScaleXProperty, Tween(0.965, 1, Page, Decelerate));
        resize.BeginAnimation(ScaleTransform.ScaleYProperty, Tween(0.965, 1, Page, Decelerate));
    }

    /// <summary>
    /// Fades and lifts an element into place each time it becomes visible.
    /// </summary>
    public static readonly DependencyProperty AppearProperty =
        DependencyProperty.RegisterAttached("Appear", typeof(bool), typeof(Motion), new PropertyMetadata(false, OnAppearChanged));

    public static void SetAppear(DependencyObject element, bool value) => element.SetValue(AppearProperty, value);
    public static bool GetAppear(DependencyObject element) => (bool)element.GetValue(AppearProperty);

    private static void OnAppearChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
    {
        if (target is not FrameworkElement element || e.NewValue is not true || e.OldValue is true) return;

        // Arrive when shown, not when set: an element built while hidden would
        // otherwise play its entrance unseen.
        element.IsVisibleChanged += (_, change) => { if (change.NewValue is true && element.IsLoaded) Appear(element); };
    }

    public static void Appear(FrameworkElement element)
    {
        if (!Enabled) return;

        var shift = new TranslateTransform(0, 9);
        element.RenderTransform = shift;
        element.BeginAnimation(UIElement.OpacityProperty, Tween(0, 1, State, Out));
        shift.BeginAnimation(TranslateTransform.YProperty, Tween(9, 0, Panel, Decelerate));
    }

    /// <summary>
    /// Pulse the element whenever the bound value becomes true (the dot going
    /// live, a store reading ready), not on every change. Off switches nothing.
    /// </summary>
    public static readonly DependencyProperty PulseWhenTrueProperty =
        DependencyProperty.RegisterAttached(
            "PulseWhenTrue",
            typeof(bool),
            typeof(Motion),
            new PropertyMetadata(false, OnPulseWhenTrueChanged));

    public static void SetPulseWhenTrue(DependencyObject element, bool value) => element.SetValue(PulseWhenTrueProperty, value);

    public static bool GetPulseWhenTrue(DependencyObject element) => (bool)element.GetValue(PulseWhenTrueProperty);

    private static void OnPulseWhenTrueChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
    {
        // Only a change to true while loaded pulses, so a value that is already true at load does
        // not.
        if (target is FrameworkElement element && element.IsLoaded && e.NewValue is true)
            Pulse(element, 1.18);   // polite amplitude, unlike the live badge's pill pulse
    }

    /// <summary>
    /// Breathes the element's opacity while it is visible, motion is enabled,
    /// ambient motion is not paused and it is not covered; otherwise it holds
    /// at half opacity.
    /// </summary>
    public static readonly DependencyProperty ShimmerProperty =
        DependencyProperty.RegisterAttached("Shimmer", typeof(bool), typeof(Motion), new PropertyMetadata(false, OnShimmerChanged));

    public static void SetShimmer(DependencyObject element, bool value) => element.SetValue(ShimmerProperty, value);
    public static bool GetShimmer(DependencyObject element) => (bool)element.GetValue(ShimmerProperty);

    private static void OnShimmerChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
    {
        if (target is not FrameworkElement element || e.NewValue is not true) return;

        var isBreathing = false;
        void Stroke()
        {
            // All four conditions must hold to breathe. Any one failing stops the breath and holds
            // the element at 0.5.
            if (Enabled && element.IsVisible && !AmbientPaused && !GetCovered(element))
            {
                // Repeated StateChanged calls while already breathing leave the running animation
                // alone instead of restarting its cycle.
                if (isBreathing) return;
                isBreathing = true;

                // Ambient motion runs at 24 fps: a slow breath needs no 60
                // frames a second.
                var breathing = new DoubleAnimation(0.35, 0.8, TimeSpan.FromMilliseconds(700))
                {
                    AutoReverse = true,
                    RepeatBehavior = RepeatBehavior.Forever,
                    EasingFunction = InOut,
                };
                Timeline.SetDesiredFrameRate(breathing, 24);
                element.BeginAnimation(UIElement.OpacityProperty, breathing);
                return;
            }

            isBreathing = false;
            element.BeginAnimation(UIElement.OpacityProperty, null);
            element.Opacity = 0.5;
        }

        element.IsVisibleChanged += (_, _) => Stroke();
        // The element subscribes to the static event only while loaded, as the cache stamp does,
        // so an unloaded element is not held by it.
        element.Loaded += (_, _) => { StateChanged += Stroke; Stroke(); };
        element.Unloaded += (_, _) => StateChanged -= Stroke;
    }

    private static readonly IEasingFunction InOut = Freeze(new SineEase { EasingMode = EasingMode.EaseInOut });

    /// <summary>
    /// Breathes an element's opacity while it is visible, motion is enabled,
    /// ambient motion is not paused and it is not covered; otherwise it holds at
    /// <see cref="BeckonSteady"/>. Turning it off hides the element.
    /// </summary>
    public static readonly DependencyProperty BeckonProperty =
        DependencyProperty.RegisterAttached("Beckon", typeof(bool), typeof(Motion), new PropertyMetadata(false, OnBeckonChanged));

    /// <summary>The opacity a beckoning element holds while it is not breathing.</summary>
    public const double BeckonSteady = 0.75;

    private static readonly HashSet<FrameworkElement> Beckoning = [];

    public static void SetBeckon(DependencyObject element, bool value) => element.SetValue(BeckonProperty, value);
    public static bool GetBeckon(DependencyObject element) => (bool)element.GetValue(BeckonProperty);

    private static void OnBeckonChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
    {
        if (target is not FrameworkElement element) return;
        // The handler is attached only on the change from false to true. The HashSet also ignores
        // a repeated Add.
        if (e.OldValue is false && e.NewValue is true)
        {
            element.IsVisibleChanged += BeckonVisibilityChanged;
            Beckoning.Add(element);
        }
        UpdateBeckon(element);
    }

    private static void BeckonVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
        => UpdateBeckon((FrameworkElement)sender);

    private static void UpdateBeckon(FrameworkElement element)
    {
        // Clear first: an animation holds its property until the timeline is
        // removed, and a value set over one is not the one that shows.
        element.BeginAnimation(UIElement.OpacityProperty, null);
        // Turning Beckon off detaches the element from all future updates and hides it at opacity
        // 0.
        if (!GetBeckon(element))
        {
            element.IsVisibleChanged -= BeckonVisibilityChanged;
            Beckoning.Remove(element);
            element.Opacity = 0;
            return;
        }
        // Any one of these conditions holds the element steady at BeckonSteady instead of
        // breathing.
        if (!Enabled || !element.IsVisible || AmbientPaused || GetCovered(element))
        {
            element.Opacity = BeckonSteady;
            return;
        }
        var breathing = new DoubleAnimation(0.25, 1, TimeSpan.FromMilliseconds(1600))
        {
            AutoReverse = true,
            RepeatBehavior = RepeatBehavior.Forever,
            EasingFunction = InOut,
        };
        // An ambient 24 fps cap, as the shimmer caps: less composition work for
        // this breath, imperceptible at a 1.6 s cycle.
        Timeline.SetDesiredFrameRate(breathing, AmbientFrameRate);
        element.BeginAnimation(UIElement.OpacityProperty, breathing);
    }

    /// <summary>
    /// A rate cap for perpetual ambient animations. Composition pays per frame
    /// while an animation runs, and no slow breath needs 60 samples a second.
    /// </summary>
    public const int AmbientFrameRate = 24;

    /// <summary>
    /// The tween holds its end value once it ends, until the property's animation is replaced or
    /// removed. Without a delay, the tween begins at once.
    /// </summary>
    public static DoubleAnimation Tween(double from, double to, TimeSpan duration, IEasingFunction easing, TimeSpan? delay = null) => new(from, to, duration)
    {
        From = from,
        To = to,
        EasingFunction = easing,
        BeginTime = delay ?? TimeSpan.Zero,
        FillBehavior = FillBehavior.HoldEnd,
    };

    public static void ScaleTo(FrameworkElement element, double scale, TimeSpan duration, IEasingFunction easing)
    {
        if (!Enabled) return;

        // A frozen transform cannot be animated, so it is replaced like any
        // transform that is not a scale.
        if (element.RenderTransform is not ScaleTransform originalScale || originalScale.IsFrozen)
        {
            originalScale = new ScaleTransform(1, 1);
            element.RenderTransform = originalScale;
        }

        // Without a From value, each press animation starts from the current animated scale. An
        // interrupted press or hover continues smoothly instead of snapping.
        var animation = new DoubleAnimation { To = scale, Duration = duration, EasingFunction = easing };
        originalScale.BeginAnimation(ScaleTransform.ScaleXProperty, animation);
        originalScale.BeginAnimation(ScaleTransform.ScaleYProperty, animation);
    }

    private static T Freeze<T>(T freezable) where T : Freezable
    {
        freezable.Freeze();
        return freezable;
    }
}
