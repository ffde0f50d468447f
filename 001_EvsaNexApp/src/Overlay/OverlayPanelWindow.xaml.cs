using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using EvsaNex.Core.Overlay;

namespace EvsaNex.App.Overlay;

/// <summary>Une fenêtre de l'overlay pour un panneau : sans cadre, au-dessus du jeu, sans prendre la
/// main. Elle glisse depuis le bord choisi, se déplace et se redimensionne à la souris quand
/// l'overlay le permet, et dit où elle a été lâchée.</summary>
public sealed partial class OverlayPanelWindow : Window
{
    private const int ExNoActivate = 0x08000000;
    private const int ExToolWindow = 0x00000080;
    private const int ExTransparent = 0x00000020;

    private readonly ScaleTransform _zoom = new(1, 1);
    private readonly TranslateTransform _slide = new();
    private double _scale = 1.0;
    private double _fit = 1.0;
    private double _resizeScale;
    private double _resizeWidth;
    private double _resizeFrom;
    private bool _canDrag;

    public OverlayPanelWindow(string id, string title, bool isTool)
    {
        Id = id;
        InitializeComponent();
        Title = title;
        Zoomed.LayoutTransform = _zoom;
        Root.RenderTransform = _slide;
        // Each panel shows the part of the overlay named after it; the settings panel is the tool
        // among them.
        Body.ContentTemplate = (DataTemplate)FindResource(isTool ? OverlayLayout.Settings : id);
        SourceInitialized += (_, _) => NativeOverlay.SetExtendedStyle(Handle, ExNoActivate | ExToolWindow, 0);
        MouseLeftButtonDown += OnPressed;
        Grip.DragStarted += (_, _) =>
        {
            IsDragging = true;
            _resizeScale = _scale;
            _resizeWidth = Zoomed.ActualWidth * _zoom.ScaleX;
            _resizeFrom = Mouse.GetPosition(this).X;
        };
        // The window keeps its left edge while it grows, so the pointer's distance from it is read
        // against the window rather than through the grip, which moves with the size.
        Grip.DragDelta += (_, _) =>
        {
            var width = Math.Max(1, _resizeWidth + Mouse.GetPosition(this).X - _resizeFrom);
            Scale = OverlayLayout.ScaleAfterResize(_resizeScale, _resizeWidth, width);
        };
        Grip.DragCompleted += (_, _) =>
        {
            IsDragging = false;
            Released?.Invoke(this, true);
        };
    }

    /// <summary>Lâchée après un déplacement (<c>false</c>) ou un redimensionnement (<c>true</c>).</summary>
    public event Action<OverlayPanelWindow, bool>? Released;

    public string Id { get; }

    public IntPtr Handle => new WindowInteropHelper(this).Handle;

    /// <summary>True while the driver moves or resizes the panel.</summary>
    public bool IsDragging { get; private set; }

    /// <summary>Whether the panel may be moved and resized now; the resize grip only shows then.</summary>
    public bool CanDrag
    {
        get => _canDrag;
        set
        {
            _canDrag = value;
            Grip.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
        }
    }

    /// <summary>The driver's preset scale; the panel is drawn at this scale times the fit to its screen.</summary>
    public double Scale
    {
        get => _scale;
        set
        {
            _scale = OverlayLayout.ClampScale(value);
            ApplyZoom();
        }
    }

    /// <summary>Fits the panel to a screen of the given size (device-independent units), at most
    /// <paramref name="maxShare"/> of its width.</summary>
    public void Fit(double monitorWidth, double monitorHeight, double maxShare)
    {
        Body.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
        _fit = OverlayLayout.AutoScale(Body.DesiredSize.Width, Body.DesiredSize.Height,
            monitorWidth, monitorHeight, _scale, maxShare);
        ApplyZoom();
    }

    /// <summary>Slides the panel in from the side (<paramref name="show"/>) up to the given opacity, or
    /// out to it; <paramref name="done"/> runs when the slide ends.</summary>
    public void Slide(bool show, DrawerSide side, double opacity, Action? done = null)
    {
        UpdateLayout();
        var (x, y) = OverlayLayout.SlideOffset(side, Root.ActualWidth, Root.ActualHeight);
        if (!Motion.Enabled)
        {
            StopSlide();
            _slide.X = show ? 0 : x;
            _slide.Y = show ? 0 : y;
            Opacity = opacity;
            done?.Invoke();
            return;
        }
        var duration = Motion.Panel;
        var easing = show ? Motion.Decelerate : Motion.In;
        var fade = Motion.Tween(Opacity, opacity, duration, easing);
        if (done is not null) fade.Completed += (_, _) => done();
        _slide.BeginAnimation(TranslateTransform.XProperty, Motion.Tween(show ? x : _slide.X, show ? 0 : x, duration, easing));
        _slide.BeginAnimation(TranslateTransform.YProperty, Motion.Tween(show ? y : _slide.Y, show ? 0 : y, duration, easing));
        BeginAnimation(OpacityProperty, fade);
    }

    /// <summary>A new opacity at once, for a panel already in place.</summary>
    public void SetOpacity(double opacity)
    {
        BeginAnimation(OpacityProperty, null);
        Opacity = opacity;
    }

    /// <summary>Lets the mouse through to the game, or takes it.</summary>
    public void SetClickThrough(bool through) =>
        NativeOverlay.SetExtendedStyle(Handle, through ? ExTransparent : 0, through ? 0 : ExTransparent);

    /// <summary>Whether the window may take the foreground (the tablet), or never does.</summary>
    public void SetActivatable(bool activatable) =>
        NativeOverlay.SetExtendedStyle(Handle, activatable ? 0 : ExNoActivate, activatable ? ExNoActivate : 0);

    /// <summary>Scrolls the page by one screen down (1) or up (-1); 0 goes back to the top.</summary>
    public void ScrollPage(int direction)
    {
        if (FindScroll(Body) is not { } scroll) return;
        if (direction == 0) scroll.ScrollToTop();
        else if (direction > 0) scroll.PageDown();
        else scroll.PageUp();
    }

    private void ApplyZoom()
    {
        _zoom.ScaleX = _scale * _fit;
        _zoom.ScaleY = _scale * _fit;
    }

    private void StopSlide()
    {
        _slide.BeginAnimation(TranslateTransform.XProperty, null);
        _slide.BeginAnimation(TranslateTransform.YProperty, null);
        BeginAnimation(OpacityProperty, null);
    }

    private void OnPressed(object sender, MouseButtonEventArgs e)
    {
        if (!_canDrag || e.ButtonState != MouseButtonState.Pressed) return;
        IsDragging = true;
        try
        {
            DragMove();
        }
        finally
        {
            IsDragging = false;
        }
        Released?.Invoke(this, false);
    }

    private static ScrollViewer? FindScroll(DependencyObject parent)
    {
        for (var i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
        {
            var child = VisualTreeHelper.GetChild(parent, i);
            if (child is ScrollViewer scroll) return scroll;
            if (FindScroll(child) is { } found) return found;
        }
        return null;
    }
}
