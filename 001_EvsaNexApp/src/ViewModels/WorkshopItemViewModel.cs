using System.Windows.Input;
using System.Windows.Media;
using EvsaNex.App.Mvvm;
using EvsaNex.Core.Localization;
using EvsaNex.Core.Workshop;

namespace EvsaNex.App.ViewModels;

/// <summary>
/// A Workshop file, on screen, with its name, its weight, the date and its state.
/// </summary>
public sealed class WorkshopItemViewModel : ObservableObject
{
    private readonly Action<string> _openPage;
    private string _title;
    private string _meta;
    private ImageSource _preview;
    private WorkshopItemState _state;
    private ICommand _open;

    public WorkshopItemViewModel(string id, string title, bool isRequired, Action<string> openPage)
    {
        _openPage = openPage;
        _title = title;
        // Optional files start with a placeholder line of size 0 and no date; required ones start
        // blank until Describe fills them.
        _meta = isRequired ? string.Empty : Messages.WorkshopMeta(0, null, true);
        Id = id;
        IsRequired = isRequired;
    }

    /// <summary>The Workshop identifier.</summary>
    public string Id { get; }

    /// <summary>Whether the file is mandatory.</summary>
    public bool IsRequired { get; }

    /// <summary>Opens the Workshop page of the file.</summary>
    public ICommand OpenCommand => _open ??= new RelayCommand(() => _openPage(Id));

    public string Title
    {
        get => _title;
        private set => Set(ref _title, value);
    }

    public string Meta
    {
        get => _meta;
        private set => Set(ref _meta, value);
    }

    public ImageSource Preview
    {
        get => _preview;
        set => Set(ref _preview, value);
    }

    public WorkshopItemState State
    {
        get => _state;
        set
        {
            // The dependent properties are raised only when the state really changed.
            if (!Set(ref _state, value))
                return;

            Raise(nameof(StateText));
            Raise(nameof(IsInstalled));
            Raise(nameof(IsLeftToTheGame));
        }
    }

    public string StateText
        => IsLeftToTheGame && State is WorkshopItemState.Absent
            ? "À la connexion"
            : Messages.WorkshopState(State);

    /// <summary>
    /// A file with an update waiting on Steam counts as installed too: its older files are on disk.
    /// </summary>
    public bool IsInstalled => State is WorkshopItemState.Installed or WorkshopItemState.UpdatePending;

    /// <summary>A mandatory file the game still lays down at sign-in.</summary>
    public bool IsLeftToTheGame => IsRequired && !IsInstalled;

    /// <summary>Writes what the Workshop told about the file.</summary>
    public void Describe(WorkshopFileInfo info)
    {
        Title = info.Title;
        // The last argument asks for the optional-file form of the text, the inverse of
        // IsRequired.
        Meta = Messages.WorkshopMeta(info.SizeBytes, info.Updated, !IsRequired);
    }
}
