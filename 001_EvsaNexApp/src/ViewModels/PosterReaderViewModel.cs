using System.IO;
using System.Windows.Input;
using EvsaNex.App;
using EvsaNex.App.Mvvm;
using EvsaNex.Core.Localization;
using EvsaNex.Core.Manifest;

namespace EvsaNex.App.ViewModels;

/// <summary>
/// The sober lightbox the home uses to show a community poster.  Closing
/// it cancels a download still in progress.  The download has a hard
/// timeout, so an offline attempt turns into a calm message next to a
/// Retry button.
/// </summary>
public sealed class PosterReaderViewModel : ObservableObject
{
    private readonly LauncherServices _services;
    private readonly Func<string?> _manifestLocation;
    private readonly NewsImageLibrary _library;
    /// <summary>
    /// Thirty seconds from the moment a load starts; the source cancels itself, so a stalled
    /// download ends as OperationCanceledException.
    /// </summary>
    private static readonly TimeSpan DownloadTimeout = TimeSpan.FromSeconds(30);
    private CancellationTokenSource? _loading;
    private NewsItem? _item;
    private bool _isOpen;
    private bool _isLoading;
    private string? _message;
    private System.Windows.Media.Imaging.BitmapSource? _image;

    public PosterReaderViewModel(LauncherServices services, Func<string?> manifestLocation)
    {
        _services = services;
        _manifestLocation = manifestLocation;
        _library = new NewsImageLibrary(
            services.Files,
            Path.Combine(services.Paths.Root, "cache", "affiches"),
            SiteMirror.BuildMirror);

        // Fire-and-forget: OpenAsync catches its own load failures, so the discarded task carries
        // no error the view must see.
        OpenCommand = new RelayCommand<NewsItem>(item => _ = OpenAsync(item));
        CloseCommand = new RelayCommand(Close);
        RetryCommand = new RelayCommand(
            async () =>
            {
                if (_item is not null)
                    await LoadAsync(_item);
            },
            () => !IsLoading && _item is not null);
    }

    public ICommand OpenCommand { get; }
    public ICommand CloseCommand { get; }
    public ICommand RetryCommand { get; }

    public string OpenLabel => "Voir l'affiche du patch";
    public string LoadingText => "Chargement de l'affiche…";

    public bool IsOpen
    {
        get => _isOpen;
        private set => Set(ref _isOpen, value);
    }

    public string Title => _item?.Title ?? string.Empty;

    public string Kicker => Messages.PosterKicker(_item?.Date);

    public bool IsLoading
    {
        get => _isLoading;
        private set => Set(ref _isLoading, value);
    }

    public string? Message
    {
        get => _message;
        private set => Set(ref _message, value);
    }

    public System.Windows.Media.Imaging.BitmapSource? Image
    {
        get => _image;
        private set => Set(ref _image, value);
    }

    private async Task OpenAsync(NewsItem item)
    {
        if (item.Image is null)
            return;

        // Reopening the same poster reuses the shown picture; a different item, a previous
        // failure with its message, or a download cut short by closing, loads again.
        if (_item != item || Image is null)
        {
            _item = item;
            Raise(nameof(Title));
            Raise(nameof(Kicker));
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
        // Any earlier load is cancelled before this one claims _loading, so only the newest load
        // owns the spinner.
        _loading?.Cancel();
        // The field points at this source only until a newer load or the finally block replaces
        // it; the source is disposed when this method ends.
        using var loading = _loading = new CancellationTokenSource(DownloadTimeout);

        // Cleared before the download, so a failure never leaves the previous poster next to its
        // message.
        Image = null;
        Message = null;
        IsLoading = true;

        try
        {
            var location = _manifestLocation()
                ?? throw new PosterUnavailableException(
                    "L'affiche n'est pas disponible : le manifeste de la communauté n'est pas chargé.");
            // Image was checked non-null in OpenAsync, the only way a load begins.
            var bytes = await _library.ReadAsync(item.Image!, location, loading.Token);
            Image = Decode(bytes);
        }
        catch (PosterUnavailableException exception)
        {
            // The library already explained why the poster is missing;
            // the log keeps the underlying cause when there is one.
            _services.Log.Error(
                $"Poster '{item.Image!.File}' not shown: {exception.InnerException?.Message ?? exception.Message}");
            Message = exception.Message;
        }
        catch (Exception exception) when (exception is NotSupportedException or FileFormatException or InvalidOperationException)
        {
            _services.Log.Error($"Poster '{item.Image!.File}' not readable: {exception.Message}");
            Message = MessagePosterUnreadable;
        }
        catch (OperationCanceledException) when (loading.IsCancellationRequested && ReferenceEquals(_loading, loading) && _item == item && IsOpen)
        {
            // The deadline fired while the reader was still waiting:
            // say why, next to the Retry button.  A closed reader, or one
            // that moved on to another item, stays quiet.
            Message = MessagePosterUnreachable;
        }
        catch (OperationCanceledException)
        {
            // Cancelled on purpose: the reader closed, or a newer load
            // took over and owns the spinner.
        }
        finally
        {
            // Only the load still owning _loading resets the spinner; a superseded load must not
            // turn off the spinner of its successor.
            if (ReferenceEquals(_loading, loading))
            {
                _loading = null;
                IsLoading = false;
            }
            // Retry's CanExecute reads IsLoading, which WPF does not re-query by itself.
            CommandManager.InvalidateRequerySuggested();
        }
    }

    /// <summary>
    /// The picture is built up front: a BitmapImage left lazy decodes its
    /// pixels from a stream the caller disposes too early, and rendering
    /// then fails on a background thread where nobody hears it.
    /// </summary>
    private static System.Windows.Media.Imaging.BitmapImage Decode(byte[] bytes)
    {
        var image = new System.Windows.Media.Imaging.BitmapImage();
        image.BeginInit();
        // OnLoad reads the whole stream inside EndInit, so the memory stream is not needed
        // afterwards.
        image.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
        image.StreamSource = new MemoryStream(bytes);
        image.EndInit();
        // Frozen so the bitmap can be used from threads other than the one that decoded it.
        image.Freeze();
        return image;
    }

    /// <summary>
    /// The download did not finish within the timeout; shown next to the
    /// Retry button.
    /// </summary>
    private const string MessagePosterUnreachable =
        "Impossible de télécharger l'affiche : le site de la communauté ne répond pas. "
        + "Vérifie ta connexion Internet, puis réessaie.";

    /// <summary>
    /// Bytes that did not come out as a picture.
    /// </summary>
    private const string MessagePosterUnreadable = "L'affiche n'a pas pu être lue.";

    private void Close()
    {
        // Cancels the download but keeps _item, so reopening the same poster can reuse the loaded
        // image.
        _loading?.Cancel();
        IsOpen = false;
    }
}
