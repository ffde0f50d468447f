using System.Windows.Input;
using EvsaNex.App.Mvvm;
using EvsaNex.Core.Graphics;
using EvsaNex.Core.Localization;

namespace EvsaNex.App.ViewModels;

/// <summary>
/// One row of the tools list: the tool, who makes it and under which licence, what it does
/// for the member, and links to its official page and to its release page.
/// </summary>
public sealed class UpscalingToolViewModel
{
    private readonly UpscalingTool tool;

    public UpscalingToolViewModel(UpscalingTool tool, System.Action<string> open)
    {
        this.tool = tool;
        // Resolved once, because the tool's id does not change over the row's life.
        Role = Messages.UpscalingToolRole(tool.Id);

        // Each link goes through the host's open delegate; the row does not start a browser
        // itself.
        OpenOfficialCommand = new RelayCommand(() => open(tool.OfficialPage));
        OpenReleaseCommand = new RelayCommand(() => open(tool.ReleasePage));
    }

    public string Name => tool.Name;

    /// <summary>
    /// Author and licence joined on one line, such as "Name · Licence".
    /// </summary>
    public string Author => tool.Author + " · " + tool.Licence;

    /// <summary>What the tool does for the member, in a sentence brief enough for a list.</summary>
    public string Role { get; }

    public string OfficialLabel => "Page officielle";
    public string ReleaseLabel => "Page de téléchargement";
    public ICommand OpenOfficialCommand { get; }
    public ICommand OpenReleaseCommand { get; }
}

/// <summary>
/// One GPU, as the table shows it: what the card is, what the member can get out of it, and
/// why that is the case. <see cref="AvailabilityText"/> names the tier next to the colour, so
/// nothing is left to the colour alone.
/// </summary>
public sealed class UpscalingRowViewModel
{
    private readonly UpscalingRow row;

    public UpscalingRowViewModel(UpscalingRow row, bool isYours)
    {
        this.row = row;
        IsYours = isYours;
        // Fixed at construction, because a row's availability does not change.
        AvailabilityText = Messages.UpscalingAvailabilityName(row.Availability);
    }

    public string Cards => row.Cards;
    public UpscalingAvailability Availability => row.Availability;
    public string AvailabilityText { get; }
    public string What => row.What;
    public string Why => row.Why;
    /// <summary>
    /// True for the member's own card; the view marks that row with YourCard as well as colour.
    /// </summary>
    public bool IsYours { get; }

    /// <summary>Said aloud as well as shown, so the highlight does not rest on colour alone.</summary>
    public string YourCard => "TA CARTE";
}
