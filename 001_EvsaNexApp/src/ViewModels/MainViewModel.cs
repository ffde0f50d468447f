/*
 * Holds display data for profile choices and journal tabs; a tab's index, title, hint and icon are
 * fixed at construction, while its selection and badge fields change through the base class's Set
 * helper.
 */
using EvsaNex.App.Mvvm;
using EvsaNex.App.Services;

namespace EvsaNex.App.ViewModels;

/// <summary>
/// Selectable profile choice.
/// </summary>
public sealed record ProfileChoice(string Key, string Label, bool IsSelected);

/// <summary>
/// Navigation tab definition.
/// </summary>
public sealed class JournalTab : ObservableObject
{
    public JournalTab(int index, string title, string hint, string icon)
    {
        // Formatted with the invariant culture, so index 3 becomes "3" whatever the user's locale.
        Index = index.ToString(System.Globalization.CultureInfo.InvariantCulture);
        Title = title;
        Hint = hint;
        Icon = icon;
    }

    public string Index { get; }
    public string Title { get; }
    public string Hint { get; }
    public string Icon { get; }

    private bool _isSelected;
    public bool IsSelected { get => _isSelected; set => Set(ref _isSelected, value); }

    private string _badge = "";
    public string Badge { get => _badge; set => Set(ref _badge, value); }

    /// <summary>
    /// Paired with Badge, which starts empty, this hint starts as "neutral".
    /// </summary>
    private string _badgeHint = "neutral";
    public string BadgeHint { get => _badgeHint; set => Set(ref _badgeHint, value); }
}
