using System.IO;
using System.Windows.Input;
using EvsaNex.App.Mvvm;
using EvsaNex.Core.Localization;
using EvsaNex.Core.Manifest;

namespace EvsaNex.App.ViewModels;

/// <summary>The reader opened over a news item's notes: the item names the page, it is downloaded through<see
/// cref="NewsNotesLibrary"/>, split into lines (see <see cref="NotesText"/>) and can be searched.</summary>
public sealed class NotesReaderViewModel : ObservableObject
{
    /// <summary>How long one download may take before it is given up.</summary>
    private static readonly TimeSpan DownloadTimeout = TimeSpan.FromSeconds(30);

    private readonly LauncherServices _services;
    private readonly Func<string?> _manifestLocation;
    private readonly NewsNotesLibrary _library;
    private IReadOnlyList<NotesLineViewModel> _lines = [];
    private List<NotesLineViewModel> _matches = [];

    private CancellationTokenSource? _loading;
    private NewsItem? _item;
    private bool _isOpen;
    private bool _isLoading;
    private string? _message;
    private string _query = string.Empty;
    private int _matchIndex = -1;

    public NotesReaderViewModel(LauncherServices services, Func<string?> manifestLocation)
    {
        _services = services;
        _manifestLocation = manifestLocation;
        _library = new NewsNotesLibrary(
            services.Files,
            Path.Combine(services.Paths.Root, "cache", "notes"),
            SiteMirror.BuildMirror
        );
        // The open runs without being awaited. Errors inside LoadAsync are caught there and turned
        // into Message.
        OpenCommand = new RelayCommand<NewsItem>(item => _ = OpenAsync(item));
        CloseCommand = new RelayCommand(Close);
        // Retry is off while a download runs and when no item has been opened.
        RetryCommand = new RelayCommand(() => _item is { } item ? LoadAsync(item) : Task.CompletedTask, () => !IsLoading && _item is not null);
        NextMatchCommand = new RelayCommand(() => MoveToMatch(1), () => _matches.Count > 0);
        PreviousMatchCommand = new RelayCommand(() => MoveToMatch(-1), () => _matches.Count > 0);
    }

    /// <summary>Raised with the line the view should scroll to after a move in the search.</summary>
    public event Action<NotesLineViewModel>? CurrentMatchChanged;

    /// <summary>Opens the page of the item it's given.</summary>
    public ICommand OpenCommand { get; }

    /// <summary>Shuts the reader.</summary>
    public ICommand CloseCommand { get; }

    /// <summary>Puts the download of that page back on when the last one didn't take.</summary>
    public ICommand RetryCommand { get; }

    /// <summary>Goes to the next match, wrapping at the bottom.</summary>
    public ICommand NextMatchCommand { get; }
    /// <summary>Goes back to the match before it, wrapping at the top.</summary>
    public ICommand PreviousMatchCommand { get; }

    public string OpenLabel => "Lire les notes complètes";

    public string SearchHint => "Chercher dans les notes (ex. W900, M11)";

    public string LoadingText => "Chargement des notes…";

    public bool IsOpen
    {
        get => _isOpen;
        private set => Set(ref _isOpen, value);
    }

    public string Title => _item?.Title ?? string.Empty;

    /// <summary>The line above the title, with the item's date.</summary>
    public string Kicker => Messages.NotesKicker(_item?.Date);

    public bool IsLoading
    {
        get => _isLoading;
        private set => Set(ref _isLoading, value);
    }

    /// <summary>Why the page couldn't be shown; `null` when it could.</summary>
    public string? Message
    {
        get => _message;
        private set => Set(ref _message, value);
    }

    public IReadOnlyList<NotesLineViewModel> Lines
    {
        get => _lines;
        private set => Set(ref _lines, value);
    }

    public string Query
    {
        get => _query;
        set
        {
            if (Set(ref _query, value ?? string.Empty))
            {
                Search();
            }
        }
    }

    public string MatchSummary =>
        _query.Trim().Length == 0
            ? string.Empty
            : _matches.Count == 0
                ? "Aucun résultat"
                : Messages.NotesMatch(_matchIndex + 1, _matches.Count);

    private async Task OpenAsync(NewsItem item)
    {
        if (item.Notes is null)
        {
            return;
        }

        // Reopening the same item keeps what was downloaded (and the search); a different one resets them.
        if (_item != item || Message is not null || Lines.Count == 0)
        {
            _item = item;
            Raise(nameof(Title));
            Raise(nameof(Kicker));
            // The field is set directly so the old lines are not searched. Query is raised by hand
            // for the view.
            _query = string.Empty;
            Raise(nameof(Query));
            IsOpen = true;
            await LoadAsync(item);
        }
        else
        {
            IsOpen = true;
        }
    }

    private async Task LoadAsync(NewsItem item)
    {
        // Only one download is kept alive. The new source also gives up after DownloadTimeout.
        _loading?.Cancel();
        // _loading holds this source so that finally can tell whether a newer load has replaced
        // it.
        using var loading = _loading = new CancellationTokenSource(DownloadTimeout);
        Lines = [];
        Message = null;
        IsLoading = true;
        try
        {
            var manifestLocation = _manifestLocation() ?? throw new NotesUnavailableException("Les notes ne sont pas disponibles : le manifeste de la communauté n'est pas chargé.", null);
            var text = await _library.ReadAsync(item.Notes!, manifestLocation, loading.Token);
            // Parsing and building one view model per line happen off the UI thread. Only the list
            // is handed back.
            Lines = await Task.Run(
                () => NotesText.Parse(text)
                    .Select(line => new NotesLineViewModel(line))
                    .ToList()
            );
            // A search typed while loading is applied to the new lines.
            Search();
        }
        catch (NotesUnavailableException error)
        {
            _services.Log.Error($"Notes '{item.Notes!.File}' not shown: {error.InnerException?.Message ?? error.Message}", null);
            Message = error.Message;
        }
        catch (OperationCanceledException) when (loading.IsCancellationRequested && ReferenceEquals(_loading, loading) && _item == item && IsOpen)
        {
            Message = "Impossible de télécharger les notes : le site de la communauté ne répond pas. Vérifie ta connexion Internet, puis réessaie.";
        }
        catch (OperationCanceledException)
        {
            // Another item was opened, or the reader was closed.
        }
        finally
        {
            // Only the latest load clears IsLoading, so an older one finishing late cannot hide
            // the spinner of a newer one.
            if (ReferenceEquals(_loading, loading))
            {
                _loading = null;
                IsLoading = false;
            }
            CommandManager.InvalidateRequerySuggested();
        }
    }

    private void Close()
    {
        _loading?.Cancel();
        IsOpen = false;
    }

    private void Search()
    {
        // Trimmed and folded the same way as the lines. A blank search folds to empty and matches
        // nothing.
        var term = NotesText.Fold(_query.Trim());
        _matches = [];
        foreach (var line in _lines)
        {
            var found = line.Contains(term);
            line.Highlight(term, found);
            line.IsCurrent = false;
            if (found)
            {
                _matches.Add(line);
            }
        }

        // Starting from -1, the step of 1 lands on the first match.
        _matchIndex = -1;
        MoveToMatch(1);
        CommandManager.InvalidateRequerySuggested();
    }

    /// <summary>Moves to the match before or after the one now shown, wrapping at both ends, and tells the view to
    /// scroll to it.</summary>
    private void MoveToMatch(int step)
    {
        if (_matchIndex >= 0 && _matchIndex < _matches.Count)
        {
            _matches[_matchIndex].IsCurrent = false;
        }

        if (_matches.Count > 0)
        {
            // Adding the count keeps the value from going negative: at index 0 of 5, a step of -1
            // gives 4.
            _matchIndex = (_matchIndex + step + _matches.Count) % _matches.Count;
            var line = _matches[_matchIndex];
            line.IsCurrent = true;
            CurrentMatchChanged?.Invoke(line);
        }

        Raise(nameof(MatchSummary));
    }
}
