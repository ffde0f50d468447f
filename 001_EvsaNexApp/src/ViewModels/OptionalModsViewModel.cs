using System.Collections.ObjectModel;
using EvsaNex.App.Mvvm;
using EvsaNex.Core.Community;
using EvsaNex.Core.Localization;
using EvsaNex.Core.Manifest;
using EvsaNex.Core.Mods;
using EvsaNex.Core.Overlay;

namespace EvsaNex.App.ViewModels;

/// <summary>
/// The optional mods the community offers, with a download button per row.
/// </summary>
public sealed class OptionalModsViewModel : ObservableObject
{
    private readonly Func<CommunityManifest?> _manifest;
    private readonly Func<AccessView?> _access;
    private readonly Func<string?> _modFolder;
    private readonly Func<ModEntry, string, IProgress<ModInstallProgress>, CancellationToken, Task<string?>> _install;

    public OptionalModsViewModel(Func<CommunityManifest?> manifest, Func<AccessView?> access, Func<string?> modFolder,
        Func<ModEntry, string, IProgress<ModInstallProgress>, CancellationToken, Task<string?>> install)
    {
        _manifest = manifest;
        _access = access;
        _modFolder = modFolder;
        _install = install;
    }

    public ObservableCollection<OptionalModItemViewModel> Items { get; } = new();

    public bool HasItems => Items.Count > 0;

    private int _generation;
    private bool _isSample;

    /// <summary>Reads each file once to tell installed from update-available, off the UI thread.</summary>
    public async Task RefreshAsync()
    {
        // Once a sample is shown, the live rows are never brought back over it.
        if (_isSample)
        {
            return;
        }
        // Taken before any await, so a later call bumps the counter and this one's result is
        // discarded below.
        var generation = ++_generation;
        var mods = OptionalMods.Allowed(_manifest(), _access());
        var folder = _modFolder();

        var states = new List<(ModEntry Mod, OptionalModState State)>(mods.Count);
        foreach (var mod in mods)
        {
            OptionalModState state;
            try
            {
                // Each file is read on the thread pool one mod at a time, so a long list of mods
                // takes the sum of their read times, not the longest.
                state = await Task.Run(() => OptionalMods.StateAsync(mod, folder, CancellationToken.None));
            }
            catch (System.IO.IOException)
            {
                state = OptionalModState.Different;
            }
            catch (UnauthorizedAccessException)
            {
                state = OptionalModState.Different;
            }
            states.Add((mod, state));
        }
        // A second refresh can land while this one is still reading files — the newest one wins.
        if (generation != _generation)
        {
            return;
        }

        // A refresh can land while one of these rows is mid-download (auto-update kicked it off, the person
        // opened the page): rebuilding then would hand back the exact mod being installed — its cancel button,
        // its live percent gone — with an ordinary "Download" button on top. Keep the live rows.
        var inFlight = Items.Where(item => item.IsBusy).ToList();
        Items.Clear();
        foreach (var (mod, state) in states)
        {
            // A busy row is reused only when both file name and hash match; a manifest that
            // changed the hash gets a fresh row, and the download in flight keeps running on the
            // row that was dropped.
            var live = inFlight.FirstOrDefault(item => item.Mod.FileName == mod.FileName && item.Mod.Sha256 == mod.Sha256);
            Items.Add(live ?? new OptionalModItemViewModel(mod, state, DownloadAsync));
        }
        // HasItems is computed from Items, so it has to be raised by hand after every change to
        // the collection.
        Raise(nameof(HasItems));
    }

    private async Task DownloadAsync(OptionalModItemViewModel item, IProgress<ModInstallProgress> progress, CancellationToken cancellation)
    {
        var folder = _modFolder();
        if (folder is null)
        {
            item.Note = "Ton dossier mod d'American Truck Simulator est introuvable : lance le jeu une fois, puis reviens ici.";
            return;
        }
        // A non-null string from the install is a message for the person, shown as the row's note.
        var error = await _install(item.Mod, folder, progress, cancellation);
        if (error is not null)
        {
            item.Note = error;
            return;
        }
        // After the install the state is read again rather than assumed, so a file whose hash
        // doesn't match shows as an update with the hash message.
        item.State = await Task.Run(() => OptionalMods.StateAsync(item.Mod, folder, CancellationToken.None));
        item.Note = item.State == OptionalModState.UpToDate
            ? "Installé et vérifié. Coche-le dans le gestionnaire de mods du jeu."
            : Messages.ModHashFailed(item.Mod);
    }

    public void ShowSample(string kind)
    {
        // A sample never refreshes again once the window is past its preload — otherwise one more app click
        // would bring the live rows back over the screenshot.
        _isSample = true;
        var mod = new ModEntry("Dépanneuse — clé bêta", "3.0.52", ModSource.Direct, false, 0, null, "overdrive-depanneuse-cle.scs",
            new Uri("https://mods.example/overdrive/mods/overdrive-depanneuse-cle-3.0.52.scs"), new string('0', 64), 1_268_734) { Role = "beta_depanneuse" };
        Items.Clear();
        var item = new OptionalModItemViewModel(
            mod,
            kind == "installe" ? OptionalModState.UpToDate : kind == "maj" ? OptionalModState.Different : OptionalModState.Absent,
            (_, _, _) => Task.CompletedTask);
        if (kind == "telechargement")
        {
            // 786,615 of 1,268,734 bytes is the 0.62 fraction handed in here.
            item.ShowBusySample(0.62, Messages.DownloadProgress(786_615, 1_268_734));
        }
        else if (kind == "installe")
        {
            item.Note = "Installé et vérifié. Coche-le dans le gestionnaire de mods du jeu.";
        }
        Items.Add(item);
        Raise(nameof(HasItems));
    }
}

/// <summary>
/// One optional mod: what it is, whether it is installed and current, and the button that gets it there. A
/// second click while downloading cancels the download.
/// </summary>
public sealed class OptionalModItemViewModel : ObservableObject
{
    private OptionalModState _state;
    private bool _isBusy;
    private double _progress;
    private string _progressText = string.Empty;
    private string? _note;
    private CancellationTokenSource? _cancellation;

    public OptionalModItemViewModel(ModEntry mod, OptionalModState state, Func<OptionalModItemViewModel, IProgress<ModInstallProgress>, CancellationToken, Task> download)
    {
        Mod = mod;
        _state = state;
        ButtonCommand = new RelayCommand(() =>
        {
            // While busy the same button cancels, which is why IsBusy also raises ButtonLabel and
            // HasButton.
            if (IsBusy)
            {
                _cancellation?.Cancel();
                return;
            }
            _ = RunAsync(download);
        });
    }

    public ModEntry Mod { get; }

    public string Title => Mod.Name;

    public string Detail => Messages.OptionalModDetail(Mod);

    public OptionalModState State
    {
        get => _state;
        set
        {
            // The computed properties are raised only when the state really changed.
            if (Set(ref _state, value))
            {
                Raise(nameof(StateText));
                Raise(nameof(IsUpToDate));
                Raise(nameof(HasButton));
                Raise(nameof(ButtonLabel));
            }
        }
    }

    public bool IsUpToDate => State == OptionalModState.UpToDate;

    public string StateText => Messages.OptionalModStateText(State);

    /// <summary>Hidden when there is nothing to do — an installed, current mod has no button.</summary>
    public bool HasButton => IsBusy || State != OptionalModState.UpToDate;

    public string ButtonLabel => IsBusy ? "Annuler" : State == OptionalModState.Different ? "Mettre à jour" : "Télécharger";

    public System.Windows.Input.ICommand ButtonCommand { get; }

    public bool IsBusy
    {
        get => _isBusy;
        private set
        {
            if (Set(ref _isBusy, value))
            {
                Raise(nameof(ButtonLabel));
                Raise(nameof(HasButton));
            }
        }
    }

    public double Progress
    {
        get => _progress;
        private set => Set(ref _progress, value);
    }

    public string ProgressText
    {
        get => _progressText;
        private set => Set(ref _progressText, value);
    }

    public string? Note
    {
        get => _note;
        set => Set(ref _note, value);
    }

    /// <summary>Only the preview uses this: a "downloading" screenshot with a cancel button and a live bar.</summary>
    internal void ShowBusySample(double progress, string text)
    {
        IsBusy = true;
        Progress = progress;
        ProgressText = text;
    }

    private async Task RunAsync(Func<OptionalModItemViewModel, IProgress<ModInstallProgress>, CancellationToken, Task> download)
    {
        // A new source per run; it is disposed and cleared in finally so a click after the run
        // finishes starts a download instead of cancelling a spent token.
        _cancellation = new CancellationTokenSource();
        Note = null;
        Progress = 0;
        ProgressText = string.Empty;
        IsBusy = true;
        // Progress<T> posts each report to the context it was created on, here the UI thread, so
        // the bound properties are set there.
        var progress = new Progress<ModInstallProgress>(value =>
        {
            Progress = value.Fraction;
            ProgressText = Messages.ModInstallLine(value);
        });
        try
        {
            await download(this, progress, _cancellation.Token);
        }
        finally
        {
            // Runs whether the download finished, failed or was cancelled, so the row never stays
            // stuck showing "Annuler".
            IsBusy = false;
            _cancellation.Dispose();
            _cancellation = null;
        }
    }
}
