using System.Windows.Input;
using EvsaNex.App;
using EvsaNex.App.Mvvm;

namespace EvsaNex.App.ViewModels;

/// <summary>One navigable page of the shell.</summary>
public sealed class PageChoice : ObservableObject
{
    private bool _isSelected;

    public PageChoice(string key, string title, string? hint = null, string? icon = null)
    {
        Key = key;
        Title = title;
        Hint = hint;
        Icon = icon;
    }

    public string Key { get; }

    public string Title { get; private set; }

    /// <summary>Secondary line in the rail; null keeps the entry on one line.</summary>
    public string? Hint { get; private set; }

    /// <summary>
    /// Small glyph drawn at the left of the rail entry; null for none.
    /// </summary>
    public string? Icon { get; }

    /// <summary>
    /// Settable from outside so the shell can move the selection between pages.
    /// </summary>
    public bool IsSelected
    {
        get => _isSelected;
        set => Set(ref _isSelected, value);
    }

    /// <summary>
    /// Title and Hint have no notifying setters, so both changes are raised here by hand.
    /// </summary>
    public void Retitle(string title, string? hint = null)
    {
        Title = title;
        Hint = hint;
        Raise(nameof(Title));
        Raise(nameof(Hint));
    }
}
