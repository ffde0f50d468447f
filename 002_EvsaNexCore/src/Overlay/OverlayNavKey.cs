namespace EvsaNex.Core.Overlay;

/// <summary>
/// Une touche de navigation du <em>logbook</em> virtuel (← et → pour tourner les pages, ↑ et ↓ pour
/// défiler, Page préc./suiv. pour reculer ou avancer, la touche Entrée pour basculer l'affichage compact).
/// <see cref="Repeats"/> indique si la touche continue de répondre tant qu'elle est maintenue
/// (↑ et ↓ seulement).
/// </summary>
/// <param name="VirtualKey">Code de la touche virtuelle passé à RegisterHotKey.</param>
/// <param name="Display">Étiquette lisible (« ← », « Entrée », …).</param>
/// <param name="Action">Action exécutée quand la touche est pressée.</param>
/// <param name="Repeats">Vrai si la touche est répétée tant qu'on la maintient (↑ et ↓).</param>
public sealed record OverlayNavKey(uint VirtualKey, string Display, OverlayNavAction Action, bool Repeats)
{
    /// <summary>
    /// These are the RegisterHotKey modifier flags. Every navigation key needs both Ctrl and Alt.
    /// MOD_NOREPEAT is left off only for keys with Repeats set (↑ and ↓), so that holding them
    /// keeps scrolling.
    /// </summary>
    private const uint ModAlt = 0x0001;
    private const uint ModControl = 0x0002;
    private const uint ModNoRepeat = 0x4000;

    /// <summary>Modificateurs passés à RegisterHotKey : Alt + Ctrl, + MOD_NOREPEAT si la touche ne se répète pas.</summary>
    public uint Modifiers => ModAlt | ModControl | (Repeats ? 0 : ModNoRepeat);
}
