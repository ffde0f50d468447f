using EvsaNex.Core.Graphics;
using EvsaNex.Core.Localization;

namespace EvsaNex.App.ViewModels;

/// <summary>
/// One row of the recommended scale table. The ratio is also exposed as a percentage.
/// </summary>
public sealed class ScaleRowViewModel
{
    public ScaleRowViewModel(UpscaleMode mode)
    {
        Mode = Messages.UpscaleModeName(mode);
        Ratio = Messages.UpscaleRatioText(mode);
        // The exact scale for the mode, shown as a percentage beside the ratio.
        Exact = Messages.Percent(UpscaleModes.ExactScale(mode));
        Menu = Messages.UpscaleMenuText(mode);
    }

    /// <summary>The quality mode's name.</summary>
    public string Mode { get; }

    /// <summary>The rendering ratio, to put beside the quality mode.</summary>
    public string Ratio { get; }

    /// <summary>The same ratio as a percentage.</summary>
    public string Exact { get; }

    /// <summary>
    /// How the mode appears in the game's own menu.
    /// </summary>
    public string Menu { get; }
}
