using EvsaNex.App.Mvvm;
using EvsaNex.Core.Overlay;

namespace EvsaNex.App.ViewModels;

/// <summary>One size offered by the settings card: a button with its hint under it.</summary>
public sealed class OverlayChoice : ObservableObject
{
    private bool _isSelected;
    private string _hint;

    public OverlayChoice(string key, string label, string hint, Action<string> choose)
    {
        Key = key;
        Label = label;
        _hint = hint;
        // The key is captured, so the card is told which size was chosen without knowing about
        // this object.
        Command = new RelayCommand(() => choose(key));
    }

    public string Key { get; }

    public string Label { get; }

    public string Hint
    {
        get => _hint;
        // Settable unlike Label, so the hint under a button can be changed after the choice is
        // built.
        set => Set(ref _hint, value);
    }

    public bool IsSelected
    {
        get => _isSelected;
        // Selection is set from outside; choosing a size doesn't mark this one selected by itself.
        set => Set(ref _isSelected, value);
    }

    public System.Windows.Input.ICommand Command { get; }
}

/// <summary>One tab of the logbook overlay: its name, what it holds, its icon,
/// whether it is the open one.</summary>
public sealed class OverlayPageTab : ObservableObject
{
    private bool _isSelected;

    public OverlayPageTab(OverlayLogbookPage page, string icon, Action<string> select)
    {
        Id = page.Id;
        Title = page.Title;
        Hint = page.Hint;
        Icon = icon;
        // The tab reports only its page id; the owner decides which tab becomes the open one.
        Command = new RelayCommand(() => select(page.Id));
    }

    public string Id { get; }

    public string Title { get; }

    public string Hint { get; }

    public string Icon { get; }

    public bool IsSelected
    {
        get => _isSelected;
        set => Set(ref _isSelected, value);
    }

    public System.Windows.Input.ICommand Command { get; }
}
