using System.Runtime.InteropServices;
using System.Windows.Threading;

namespace EvsaNex.App.Overlay;

/// <summary>Réessaie de donner le premier plan à l'une de nos fenêtres tant qu'elle ne l'a pas. Windows
/// refuse le premier plan à un processus qui n'a pas reçu la dernière saisie, sauf juste après un appui
/// sur Alt : chaque essai tape donc Alt avant de redemander la main.</summary>
public sealed class ForegroundKey : IDisposable
{
    /// <summary>Ten tries a tenth of a second apart: the tablet's one-second grace
    /// (OverlayInput.TabletFocusGrace) is over by then.</summary>
    private const int MaxTries = 10;
    private const byte VkMenu = 0x12;
    private const uint KeyEventKeyUp = 0x0002;

    private readonly DispatcherTimer _timer = new(DispatcherPriority.Normal) { Interval = TimeSpan.FromMilliseconds(100) };
    private Action? _attempt;
    private int _tries;

    public ForegroundKey() => _timer.Tick += (_, _) => Try();

    /// <summary>Starts over with a new attempt; a run already going is replaced.</summary>
    public void Run(Action attempt)
    {
        _attempt = attempt;
        _tries = 0;
        _timer.Stop();
        _timer.Start();
    }

    public void Cancel()
    {
        _timer.Stop();
        _attempt = null;
    }

    public void Dispose() => Cancel();

    private void Try()
    {
        // Stops once one of our windows is in front, or after the last try.
        if (_attempt is not { } attempt || NativeOverlay.IsOurs(NativeOverlay.Foreground()) || ++_tries > MaxTries)
        {
            Cancel();
            return;
        }
        keybd_event(VkMenu, 0, 0, UIntPtr.Zero);
        keybd_event(VkMenu, 0, KeyEventKeyUp, UIntPtr.Zero);
        attempt();
    }

    [DllImport("user32.dll")]
    private static extern void keybd_event(byte key, byte scan, uint flags, UIntPtr extra);
}
