using System.Text.Json.Serialization;

namespace EvsaNex.Core.Overlay;

/// <summary>
/// Raccourci réglable de l'overlay, un modèle pur partagé avec les tests.
/// </summary>
public sealed record OverlayHotkey(
    string Key = "F7",
    bool Control = false,
    bool Alt = false,
    bool Shift = false)
{
    // Les modificateurs passés à RegisterHotKey.
    private const uint ModAlt = 0x0001, ModControl = 0x0002, ModShift = 0x0004, ModNoRepeat = 0x4000;

    /// <summary>
    /// Les touches choisissables dans le panneau : les lettres J à L, les sept touches de fonction
    /// F6 à F12 et les touches de navigation.
    /// </summary>
    public static readonly IReadOnlyList<(string Name, uint VirtualKey)> Keys =
    [
        ("J", 0x4A), ("K", 0x4B), ("L", 0x4C),
        ("F6", 0x75), ("F7", 0x76), ("F8", 0x77), ("F9", 0x78), ("F10", 0x79), ("F11", 0x7A), ("F12", 0x7B),
        ("Pause", 0x13), ("Arrêt défil", 0x91), ("Inser", 0x2D), ("Origine", 0x24), ("Fin", 0x23), ("Page préc", 0x21), ("Page suiv", 0x22),
    ];

    /// <summary>
    /// Le raccourci par défaut : Alt+J.
    /// </summary>
    public static readonly OverlayHotkey Default = new("J", Alt: true);

    /// <summary>L'ancien raccourci par défaut, Ctrl+Alt+J.</summary>
    public static readonly OverlayHotkey PreviousDefault = new("J", Control: true, Alt: true);

    /// <summary>Le raccourci conseillé sur tablette : Ctrl+Alt+K.</summary>
    public static readonly OverlayHotkey TabletDefault = new("K", Control: true, Alt: true);

    /// <summary>
    /// Raccourcis proposés dans l'ordre de la rotation : Alt+J, Ctrl+Alt+J, Ctrl+Alt+K, Ctrl+Alt+L,
    /// puis chaque touche au nom de plus d'un caractère, sans modificateur.
    /// </summary>
    public static readonly IReadOnlyList<OverlayHotkey> Presets =
    [
        Default, PreviousDefault, TabletDefault,
        new("L", Control: true, Alt: true),
        ..Keys.Where(key => key.Name.Length > 1).Select(key => new OverlayHotkey(key.Name)),
    ];

    /// <summary>Touche principale (une lettre J à L, une touche de fonction ou de navigation).</summary>
    public string Key { get; init; } = Key;

    /// <summary>Le raccourci inclut Ctrl.</summary>
    public bool Control { get; init; } = Control;

    /// <summary>Le raccourci inclut Alt.</summary>
    public bool Alt { get; init; } = Alt;

    /// <summary>
    /// Le raccourci inclut Maj.
    /// </summary>
    public bool Shift { get; init; } = Shift;

    /// <summary>
    /// Vrai si ce raccourci <em>est</em> <paramref name="overlay"/> ou sa variante d'édition.
    /// </summary>
    public bool Collides(OverlayHotkey overlay) => Same(this, overlay) || Same(this, overlay.EditVariant);

    /// <summary>
    /// Compares only the four user-visible settings. Collides uses it to reject a hotkey equal to
    /// the overlay's own hotkey or its edit variant. For example, Ctrl+Alt+J also collides with
    /// Ctrl+Alt+Maj+J.
    /// </summary>
    private static bool Same(OverlayHotkey a, OverlayHotkey b) =>
        a.Key == b.Key && a.Control == b.Control && a.Alt == b.Alt && a.Shift == b.Shift;

    /// <summary>Vrai si la touche figure dans <see cref="Keys"/> et que le raccourci ne repose pas sur la frappe simple d'une lettre.</summary>
    [JsonIgnore]
    public bool IsValid => Keys.Any(key => key.Name == Key) && (Key.Length > 1 || Control || Alt);

    /// <summary>Code virtuel de la touche.</summary>
    [JsonIgnore]
    public uint VirtualKey => Keys.FirstOrDefault(key => key.Name == Key).VirtualKey;

    /// <summary>Modificateurs passés à RegisterHotKey, NOREPEAT pour qu'un maintien de touche n'enchaîne pas les bascules.</summary>
    [JsonIgnore]
    public uint Modifiers => (Alt ? ModAlt : 0) | (Control ? ModControl : 0) | (Shift ? ModShift : 0) | ModNoRepeat;

    /// <summary>La variante d'édition : Ctrl ajouté s'il manque, sinon Maj.</summary>
    [JsonIgnore]
    public OverlayHotkey EditVariant => Control ? this with { Shift = true } : this with { Control = true };

    /// <summary>Libellé du raccourci : Ctrl+Alt+K, F7…</summary>
    [JsonIgnore]
    public string Display => (Control ? "Ctrl+" : "") + (Alt ? "Alt+" : "") + (Shift ? "Maj+" : "") + Key;

    /// <summary>
    /// Raccourci suivant (<c>+1</c>) ou précédent (<c>-1</c>) dans la rotation de <see cref="Presets"/>, Maj exclue :
    /// à défaut d'un préréglage identique, le premier préréglage de la même touche sert de point de départ,
    /// et une touche absente des préréglages retombe sur <see cref="Default"/>.
    /// </summary>
    public OverlayHotkey Step(int direction)
    {
        // The lookup uses record equality with Shift cleared, so Alt+Maj+J starts from Default at
        // index 0. The result is always a preset without Shift. There are 18 presets: 4 letter
        // combinations and 14 keys with longer names. For example, Ctrl+Alt+L (index 3) stepped by
        // +1 gives F6. Default stepped by -1 gives (0 - 1 + 18) % 18 = 17, which is Page suiv.
        var index = Presets.ToList().IndexOf(this with { Shift = false });
        // When the modifiers match no preset, the first preset with the same key is used. Ctrl+F7
        // starts from plain F7, and any J starts from Default. A key that appears in no preset
        // falls back to Default.
        if (index < 0) index = Presets.Select(preset => preset.Key).ToList().IndexOf(Key);
        return index < 0
            ? Default
            : Presets[(index + Math.Sign(direction) + Presets.Count) % Presets.Count];
    }
}
