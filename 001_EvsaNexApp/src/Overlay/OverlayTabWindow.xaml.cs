using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using EvsaNex.Core.Overlay;

namespace EvsaNex.App.Overlay;

/// <summary>La languette de l'overlay : une petite fenêtre collée au bord choisi, au-dessus du jeu,
/// qui ouvre et ferme l'overlay d'un clic sans prendre la main.</summary>
public sealed partial class OverlayTabWindow : Window
{
    private const int ExNoActivate = 0x08000000;
    private const int ExToolWindow = 0x00000080;

    public OverlayTabWindow()
    {
        InitializeComponent();
        SourceInitialized += (_, _) => NativeOverlay.SetExtendedStyle(Handle, ExNoActivate | ExToolWindow, 0);
    }

    public IntPtr Handle => new WindowInteropHelper(this).Handle;

    /// <summary>Stands the tab along the edge it waits on: upright on the left and right, lying on the
    /// top and bottom, rounded on the side facing the screen.</summary>
    public void SetSide(DrawerSide side)
    {
        var upright = side is DrawerSide.Left or DrawerSide.Right;
        Tab.Width = upright ? 26 : 96;
        Tab.Height = upright ? 96 : 26;
        Label.LayoutTransform = upright ? new System.Windows.Media.RotateTransform(side == DrawerSide.Left ? 90 : -90) : null;
        Tab.CornerRadius = side switch
        {
            DrawerSide.Left => new CornerRadius(0, 8, 8, 0),
            DrawerSide.Top => new CornerRadius(0, 0, 8, 8),
            DrawerSide.Bottom => new CornerRadius(8, 8, 0, 0),
            _ => new CornerRadius(8, 0, 0, 8),
        };
    }
}
