using System.ComponentModel;
using System.Windows.Input;
using EvsaNex.App.Mvvm;
using EvsaNex.Core.Overlay;

namespace EvsaNex.App.ViewModels;

/// Which driver's page the reserve shows and how to get to either page. The roster is the sheet
/// you land on. Going back always lands on the roster.
public sealed class DriverFileViewModel : ObservableObject
{
    private readonly BooksViewModel _books;
    /// <summary>
    /// A state asked for by Restore that cannot be shown yet because the books have not listed
    /// enough hired files.
    /// </summary>
    private DriverFileState? _wanted;

    private DriverFileState _state = DriverFileState.Roster;

    public DriverFileViewModel(BooksViewModel books)
    {
        _books = books;

        OpenMineCommand = new RelayCommand(() => Choose(DriverFileState.Mine));
        // The parameter is the position of the driver in HiredFiles.
        OpenHiredCommand = new RelayCommand<int>(index => Choose(DriverFileState.Hired(index)));
        BackCommand = new RelayCommand(Reset);

        _books.PropertyChanged += OnBooksChanged;
    }

    /// What the reserve needs to carry with it when the window is closed with a driver's page open.
    public event Action<DriverFileState>? Chosen;

    public ICommand OpenMineCommand { get; }
    public ICommand OpenHiredCommand { get; }
    public ICommand BackCommand { get; }

    public bool IsRoster => _state.Kind == DriverFileKind.Roster;
    public bool IsMine => _state.Kind == DriverFileKind.Mine;
    public bool IsHired => _state.Kind == DriverFileKind.Hired;

    /// The file behind the open sheet, or null when the roster is what is open or its file has gone.
    public HiredDriverFile? Hired => _state.Kind == DriverFileKind.Hired && _state.Index < _books.HiredFiles.Count
        ? _books.HiredFiles[_state.Index]
        : null;

    public void Reset() => Choose(DriverFileState.Roster);

    /// Open whatever was open when the window was last closed. The roster is what is open until the
    /// books have been read, so a driver who is gone when they arrive means the roster, not nothing.
    public void Restore(string? key)
    {
        _wanted = DriverFileState.Parse(key);
        Apply();
    }

    private void Choose(DriverFileState next)
    {
        // A user's choice overrides any pending restore, so a later books update cannot jump to
        // the old page.
        _wanted = null;
        Go(next);
        // Fired even when the state did not change, so the reserve always stores the latest
        // choice.
        Chosen?.Invoke(_state);
    }

    private void Apply()
    {
        // A hired page is applied only once its index exists; otherwise it waits here for the next
        // HiredFiles change.
        if (_wanted is { } wanted && (wanted.Kind != DriverFileKind.Hired || wanted.Index < _books.HiredFiles.Count))
        {
            _wanted = null;
            Go(wanted);
        }
    }

    private void Go(DriverFileState next)
    {
        // Resolve takes the current file count, so an index that no longer exists is turned into a
        // valid state before comparing.
        next = next.Resolve(_books.HiredFiles.Count);
        if (next == _state)
        {
            return;
        }

        _state = next;
        Announce();
    }

    /// A driver's page has to come to nothing the moment their file does.
    private void OnBooksChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName != nameof(BooksViewModel.HiredFiles))
        {
            return;
        }

        // A restore waiting for the books is tried first, before the current page is checked
        // against the new list.
        Apply();

        var resolved = _state.Resolve(_books.HiredFiles.Count);
        if (resolved != _state)
        {
            _state = resolved;
            Announce();
            return;
        }

        // Same state but a new list: the file at that index may be a different object, so the page
        // is refreshed.
        if (IsHired)
        {
            Raise(nameof(Hired));
        }
    }

    private void Announce()
    {
        Raise(nameof(IsRoster));
        Raise(nameof(IsMine));
        Raise(nameof(IsHired));
        Raise(nameof(Hired));
    }
}
