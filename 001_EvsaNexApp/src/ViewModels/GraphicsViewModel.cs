/*
 * Drives the graphics screen of the launcher. It reads the graphics card once and picks the driver
 * guide cards to show. It reads and changes the game's renderer in config.cfg, and watches a
 * DirectX 12 start so it can propose going back to DirectX 11. It runs the frame-timing tool
 * against the running game and compares the newest DirectX 11 and DirectX 12 results. Settings are
 * never cached: each step reads them through the getter delegate and writes a modified copy
 * through the saver. The detected environment is refreshed on every Open, and every
 * renderer-dependent property re-reads config.cfg when it is read.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Windows.Input;
using EvsaNex.App.Mvvm;
using EvsaNex.App.Services;
using EvsaNex.Core.Checks;
using EvsaNex.Core.Game;
using EvsaNex.Core.Graphics;
using EvsaNex.Core.IO;
using EvsaNex.Core.Localization;
using EvsaNex.Core.Settings;
using DispatcherTimer = System.Windows.Threading.DispatcherTimer;

namespace EvsaNex.App.ViewModels;

public sealed class GraphicsViewModel : ObservableObject
{
    private readonly LauncherServices _services;
    private readonly Func<AppSettings> _getSettings;
    private readonly Action<AppSettings> _saveSettings;
    private readonly IGpuDetector _gpuDetector;
    private readonly RendererService _renderer;
    private readonly Dx12Guard _guard;
    private readonly PresentMonRunner _presentMon;
    private readonly FpsMeasurementStore _store;
    /// <summary>
    /// Runs only during a measurement, started and stopped by MeasureAsync; each tick rewrites the
    /// countdown or remaining-time message.
    /// </summary>
    private readonly DispatcherTimer _clock = new() { Interval = TimeSpan.FromSeconds(1) };
    /// <summary>
    /// When non-empty, ShowResults uses this list instead of the stored measurements, so
    /// demonstration data never mixes with real results.
    /// </summary>
    private readonly List<FpsMeasurement> _sampleMeasurements = [];
    /// <summary>
    /// Stays null until Open or AcceptRollback runs detection; ConfigPath and RendererNow treat
    /// null as "no config" and "no game log".
    /// </summary>
    private LauncherEnvironment? _environment;
    /// <summary>
    /// Kept in UTC so ShowMeasureProgress computes elapsed time without local clock shifts.
    /// </summary>
    private DateTime _measureStartedAt;
    /// <summary>
    /// Non-null only while a measurement runs; CancelMeasureCommand cancels through it, and the
    /// null-conditional call makes a click after the end do nothing.
    /// </summary>
    private CancellationTokenSource? _measurement;

    public GraphicsViewModel(
        LauncherServices services,
        Func<AppSettings> getSettings,
        Action<AppSettings> saveSettings,
        IGpuDetector gpuDetector,
        bool sampleMeasurements)
    {
        _services = services;
        _getSettings = getSettings;
        _saveSettings = saveSettings;
        _gpuDetector = gpuDetector;
        _renderer = new RendererService(services.Config);
        _guard = new Dx12Guard(services.Processes, TimeProvider.System);
        _presentMon = new PresentMonRunner(services.Paths, services.Log);
        // Measurements are kept in a JSON file under the launcher's root folder.
        _store = new FpsMeasurementStore(Path.Combine(services.Paths.Root, "mesures-fps.json"));
        if (sampleMeasurements) _sampleMeasurements.AddRange(SampleMeasurements());

        OpenCommand = new RelayCommand(() => Open());
        OpenRendererCommand = new RelayCommand(() => Open(1));
        CloseCommand = new RelayCommand(() => IsOpen = false);
        // The parameter is parsed with the invariant culture, and the Tab setter then clamps it,
        // so "9" lands on the last tab.
        SelectTabCommand = new RelayCommand<string>(tab => Tab = int.Parse(tab!, CultureInfo.InvariantCulture));
        // Both renderer buttons stay disabled while config.cfg is missing, because ConfigPath
        // checks that the file exists.
        ChooseDirectX11Command = new RelayCommand(() => ChooseRenderer(Renderer.DirectX11), () => ConfigPath != null);
        ChooseDirectX12Command = new RelayCommand(() => ChooseRenderer(Renderer.DirectX12), () => ConfigPath != null);
        AcceptRollbackCommand = new RelayCommand(AcceptRollback);
        DismissRollbackCommand = new RelayCommand(DismissRollback);
        // The three measurement-starting commands share the !IsMeasuring condition, so none can
        // start a second run; exceptions from their tasks go to ReportMeasureError.
        MeasureCommand = new RelayCommand(() => MeasureAsync(false), () => !IsMeasuring, ReportMeasureError);
        MeasureElevatedCommand = new RelayCommand(() => MeasureAsync(true), () => !IsMeasuring, ReportMeasureError);
        JoinGroupCommand = new RelayCommand(JoinGroupAsync, () => !IsMeasuring, ReportMeasureError);
        CancelMeasureCommand = new RelayCommand(() => _measurement?.Cancel(), () => IsMeasuring);
        _clock.Tick += (_, _) => ShowMeasureProgress();
        Upscaling = new UpscalingViewModel(services, tab => Tab = tab);
        Diagnosis = new DiagnosisViewModel(services);
        // A scale change in the diagnosis tab is reported to listeners as a renderer change.
        Diagnosis.ScaleChanged += () => RendererChanged?.Invoke();
    }

    public UpscalingViewModel Upscaling { get; }
    public DiagnosisViewModel Diagnosis { get; }
    public event Action? RendererChanged;

    public const int TabCount = 5;
    public const int MeasureTab = 2;
    public const int UpscalingTab = 3;
    public const int DiagnosisTab = 4;

    public ICommand OpenCommand { get; }
    public ICommand OpenRendererCommand { get; }
    public ICommand CloseCommand { get; }
    public ICommand SelectTabCommand { get; }
    public ICommand ChooseDirectX11Command { get; }
    public ICommand ChooseDirectX12Command { get; }
    public ICommand AcceptRollbackCommand { get; }
    public ICommand DismissRollbackCommand { get; }

    /// <summary>Mesure le rendu actif, avec le jeu déjà ouvert.</summary>
    public ICommand MeasureCommand { get; }
    /// <summary>La même mesure, en administrateur, pour ceux qui n'ont pas le groupe.</summary>
    public ICommand MeasureElevatedCommand { get; }
    /// <summary>Ajoute l'utilisateur au groupe de compteurs Windows, pour mesurer sans rien d'autre.</summary>
    public ICommand JoinGroupCommand { get; }
    /// <summary>Arrête tout de suite la mesure en cours ; le CSV temporaire est effacé.</summary>
    public ICommand CancelMeasureCommand { get; }

    private bool _isOpen;

    public bool IsOpen
    {
        get => _isOpen;
        set => Set(ref _isOpen, value);
    }

    private int _tab;

    public int Tab
    {
        get => _tab;
        // Out-of-range values are clamped rather than rejected: 7 becomes 4, and -1 becomes 0.
        set => Set(ref _tab, Math.Clamp(value, 0, TabCount - 1));
    }

    // Section matériel.
    public bool HasGpu => _gpu != null;

    /// <summary>
    /// La carte n'est lue qu'une fois, à la première ouverture de l'écran : la détection interroge
    /// Windows, et ceux qui n'ouvrent jamais l'écran ne paient pas ces appels.
    /// </summary>
    private bool _isGpuRead;

    private GpuInfo? _gpu;

    /// <summary>
    /// Every hardware line has a fallback when detection returned null: an empty vendor, an
    /// explanatory model text, and zero dedicated memory.
    /// </summary>
    public string GpuVendor => _gpu == null ? string.Empty : GpuVendors.Name(_gpu.Vendor);
    public string GpuModel => _gpu?.Model ?? "Le lanceur n'a pas pu lire ta carte graphique. Les fiches ci-dessous restent valables si tu connais ta marque.";
    public string GpuDriver => Messages.GraphicsDriverLine(_gpu?.DisplayDriverVersion);
    public string GpuMemory => Messages.GraphicsMemoryLine(_gpu?.DedicatedMemoryMb ?? 0);

    public ObservableCollection<GuideCardViewModel> GuideCards { get; } = [];

    private string? ConfigPath
    {
        get
        {
            var path = _environment?.ConfigPath;
            // Returns a path only when the file really exists on disk, checked again on every
            // read, so a config deleted while the launcher is open disables the renderer commands.
            return path != null && File.Exists(path) ? path : null;
        }
    }

    /// <summary>
    /// Parses config.cfg on each access; with no config the screen assumes DirectX 11.
    /// </summary>
    public Renderer CurrentRenderer => ConfigPath is { } path ? RendererService.Current(path) : Renderer.DirectX11;

    public bool IsDirectX12 => CurrentRenderer == Renderer.DirectX12;
    public bool IsDirectX11 => CurrentRenderer == Renderer.DirectX11;

    public string CurrentRendererText => ConfigPath == null
        ? "Le fichier config.cfg n'existe pas encore. Lance le jeu une fois, quitte-le, puis reviens ici."
        : Messages.GraphicsCurrentRenderer(CurrentRenderer);

    public bool IsOpenGl => CurrentRenderer == Renderer.OpenGl;

    public bool HasSnowyMoon => UpscalingInstall.Detect(_environment?.Ats?.InstallPath).HasSnowyMoon;
    /// <summary>
    /// Shown only when a DirectX 12 start time was recorded and the game is still set to DirectX
    /// 12.
    /// </summary>
    public string? Dx12LastStartedText => _getSettings().Graphics.Dx12LastStartedAt is { } moment && IsDirectX12
        ? Messages.GraphicsDx12LastStarted(moment)
        : null;

    public string? LaunchOptionText => _getSettings().Graphics.LaunchOptionDevice is { } device
        ? Messages.GraphicsLaunchOptionOverride(device)
        : null;

    private string? _rendererMessage;

    public string? RendererMessage
    {
        get => _rendererMessage;
        private set => Set(ref _rendererMessage, value);
    }

    /// <summary>
    /// Read from fresh settings on every access, so a rollback saved by CheckDeparture appears as
    /// soon as RaiseRenderer notifies.
    /// </summary>
    public bool HasRollbackNotice => _getSettings().Graphics.Rollback != null;

    public string? RollbackText => _getSettings().Graphics.Rollback is { } rollback
        ? Messages.GraphicsRollback(rollback)
        : null;

    // Comparaison.
    //
    // Deux chiffres, parce qu'ils ne disent pas la même chose. FPS moyenne = l'image au ralenti
    // quand la scène se vide ; FPS mini 1 % = les bouchons et les moments où le jeu rame. C'est
    // ce dernier qui rend la conduite injouable, pas la moyenne.
    private bool _isMeasuring;

    public bool IsMeasuring
    {
        get => _isMeasuring;
        private set
        {
            // Set returns true only on a real change; WPF is then asked to re-query CanExecute,
            // which enables or disables the measurement and cancel buttons.
            if (Set(ref _isMeasuring, value)) CommandManager.InvalidateRequerySuggested();
        }
    }

    private bool _showRights;

    public bool ShowRights
    {
        get => _showRights;
        private set => Set(ref _showRights, value);
    }

    private string? _measureMessage;

    public string? MeasureMessage
    {
        get => _measureMessage;
        private set => Set(ref _measureMessage, value);
    }

    /// <summary>
    /// Both results start with no measurement and are replaced as whole objects by ShowResults,
    /// which raises their names afterwards.
    /// </summary>
    public FpsResultViewModel DirectX11Result { get; private set; } = new(Renderer.DirectX11, null);
    public FpsResultViewModel DirectX12Result { get; private set; } = new(Renderer.DirectX12, null);
    public bool HasResults => DirectX11Result.HasResult || DirectX12Result.HasResult;
    public string? Verdict { get; private set; }
    public bool HasComparison => Verdict != null;
    public string AverageChange { get; private set; } = string.Empty;
    public string OnePercentLowChange { get; private set; } = string.Empty;
    public string P99Change { get; private set; } = string.Empty;

    // Lecture.
    //
    // Relue à chaque ouverture : l'homme peut changer de rendu ailleurs (un mod, un réglage du
    // jeu) pendant que le lanceur est ouvert, et un chiffre périmé passerait pour la réalité.

    public void Open(int? tab = null)
    {
        // ReadGpu must run before Diagnosis.Refresh, which receives the card. A null tab keeps the
        // tab already shown, and old messages are cleared so a stale result is not shown again.
        _environment = _services.Detector.Detect();
        ReadGpu();
        Tab = tab ?? Tab;
        RendererMessage = MeasureMessage = null;
        ShowResults();
        RaiseRenderer();
        Raise(nameof(HasSnowyMoon));
        Upscaling.Refresh(_environment);
        Diagnosis.Refresh(_gpu, _environment);
        IsOpen = true;
    }

    /// <summary>Place l'onglet Upscaling dans un état donné (marche, étape, mode), pour l'outil de captures.</summary>
    public void ShowForCapture(string path, int? step, string mode)
    {
        // Names that do not parse leave the current path or mode untouched, and a missing step
        // resets to the first one.
        if (Enum.TryParse<UpscalingPath>(path, true, out var read)) Upscaling.Path = read;
        Upscaling.Step = step ?? 0;
        if (Enum.TryParse<UpscaleMode>(mode, true, out var upscale)) Diagnosis.Choose(upscale);
    }

    /// <summary>
    /// À appeler juste avant de démarrer le jeu : si l'homme joue en DirectX 12, on note l'heure
    /// et on prépare la surveillance du démarrage.
    /// </summary>
    public void RecordDeparture(string? configPath)
    {
        // Without an existing config.cfg there is no renderer to watch, so nothing is recorded.
        if (configPath == null || !File.Exists(configPath)) return;

        var settings = _getSettings();
        var updated = _guard.Departure(settings.Graphics, configPath);
        // Graphics settings compare by value, so an unchanged result from the guard skips the save
        // and the log line.
        if (updated == settings.Graphics) return;

        _saveSettings(settings with { Graphics = updated });
        _services.Log.Info(
            $"Departure with {RendererService.Current(configPath)}: watched {(updated.Dx12Watch != null)}.");
    }

    public void CheckDeparture()
    {
        var settings = _getSettings();
        // Acts only after RecordDeparture stored a watch; otherwise there is nothing to check.
        if (settings.Graphics.Dx12Watch == null) return;

        Dx12GuardResult result;
        try
        {
            result = _guard.Check(settings.Graphics);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            _services.Log.Error("DirectX 12 watch: config.cfg could not be read", ex);
            return;
        }

        // No verdict yet, or a verdict still waiting, means the start is not settled; settings are
        // left alone so a later call can check again.
        if (result.Verdict?.Outcome is null or Dx12WatchOutcome.Waiting) return;

        _services.Log.Info(
            $"DirectX 12 watch: {result.Verdict.Outcome} {result.Verdict.Reason} " +
            $"{result.Verdict.Detail} (ran {result.Verdict.RunTime}); " +
            $"DirectX 11 proposed: {result.Settings.Rollback != null}.");

        // Saves the guard's settings, which may carry a rollback proposal, and refreshes the
        // rollback notice.
        _saveSettings(settings with { Graphics = result.Settings });
        RaiseRenderer();
    }

    private void AcceptRollback()
    {
        // Le clic peut arriver avant toute ouverture de l'écran : l'environnement n'est alors
        // pas encore lu.
        _environment ??= _services.Detector.Detect();
        ChooseRenderer(Renderer.DirectX11);
    }

    /// <summary>Remet DirectX 11 et efface ce que le lanceur avait inscrit.</summary>
    public string RestoreDirectX11(string configPath)
    {
        try
        {
            // Passes the remembered earlier renderer value to the service. Settings are cleared
            // only after the write succeeds, because a thrown exception skips SaveGraphics.
            var result = _renderer.RestoreDirectX11(configPath, _getSettings().Graphics.RendererBefore);
            // Clearing the watch and the rollback together stops CheckDeparture and the notice
            // from acting on a renderer that is no longer DirectX 12.
            SaveGraphics(graphics => graphics with
            {
                RendererBefore = null,
                Dx12Watch = null,
                Rollback = null
            });
            _services.Log.Info($"r_device back to DirectX 11; changed={result.Changed}; backup={result.BackupPath}");
            RaiseRenderer();
            // Returns text instead of throwing, so ChooseRenderer can put the outcome in
            // RendererMessage.
            return result.Changed
                ? "C'est fait : le jeu repart en DirectX 11."
                : "Le jeu est déjà réglé ainsi.";
        }
        catch (GameRunningException)
        {
            return "American Truck Simulator est ouvert. Ferme le jeu, puis réessaie : il réécrit config.cfg en quittant.";
        }
        catch (FileNotFoundException)
        {
            return "Le fichier config.cfg n'existe pas encore. Lance le jeu une fois, quitte-le, puis reviens ici.";
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            _services.Log.Error("r_device change failed", ex);
            return ex.Message;
        }
    }

    // Lit la carte une seule fois, à la première ouverture de l'écran, et décide des fiches à montrer.
    private void ReadGpu()
    {
        // The flag is set before detection, so a null card or a card read once is never queried
        // again while the screen lives.
        if (_isGpuRead) return;
        _isGpuRead = true;
        _gpu = _gpuDetector.Detect();
        Upscaling.ShowCard(_gpu);
        _services.Log.Info($"Graphics card: {_gpu?.Vendor} {_gpu?.Model} driver {_gpu?.DriverVersion} ({_gpu?.VendorDriverVersion}).");

        GuideCards.Clear();
        // The guide cards depend on the detected card, which may be null, and are rebuilt from
        // scratch.
        foreach (var card in DriverGuides.For(_gpu))
            GuideCards.Add(new GuideCardViewModel(card, OpenLink));

        // Raised by name because the hardware properties are computed from _gpu and have no setter
        // of their own.
        foreach (var property in new[] { nameof(HasGpu), nameof(GpuVendor), nameof(GpuModel), nameof(GpuDriver), nameof(GpuMemory) })
            Raise(property);
    }

    private void ChooseRenderer(Renderer choice)
    {
        // Guards the same case the command's CanExecute blocks, because AcceptRollback can call
        // this without going through that check.
        if (ConfigPath is not { } path)
        {
            RendererMessage = "Le fichier config.cfg n'existe pas encore. Lance le jeu une fois, quitte-le, puis reviens ici.";
            return;
        }

        if (choice == Renderer.DirectX11)
        {
            // The DirectX 11 branch returns early: RestoreDirectX11 already raises the renderer
            // properties, so only the change event remains.
            RendererMessage = RestoreDirectX11(path);
            RendererChanged?.Invoke();
            return;
        }

        try
        {
            // The renderer from before DirectX 12 is handed over so the service can keep or record
            // it; the result tells which value to remember.
            var before = _getSettings().Graphics.RendererBefore;
            var result = _renderer.EnableDirectX12(path, before);
            // Clears a pending rollback and any recorded launch-option device, because the user
            // has just chosen DirectX 12 explicitly.
            SaveGraphics(graphics => graphics with
            {
                RendererBefore = result.RendererBefore,
                Rollback = null,
                LaunchOptionDevice = null
            });
            _services.Log.Info($"r_device set to dx12; changed={result.Changed}; remembered '{result.RendererBefore}'; backup={result.BackupPath}");
            RendererMessage = result.Changed
                ? "DirectX 12 est activé. Lance le jeu par Jouer : le lanceur surveille le démarrage."
                : "Le jeu est déjà réglé ainsi.";
        }
        catch (GameRunningException)
        {
            RendererMessage = "American Truck Simulator est ouvert. Ferme le jeu, puis réessaie : il réécrit config.cfg en quittant.";
        }
        catch (FileNotFoundException)
        {
            RendererMessage = "Le fichier config.cfg n'existe pas encore. Lance le jeu une fois, quitte-le, puis reviens ici.";
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            _services.Log.Error("r_device change failed", ex);
            RendererMessage = ex.Message;
        }

        // Runs after success and after each handled failure, so the screen always shows what
        // config.cfg holds now.
        RaiseRenderer();
        RendererChanged?.Invoke();
    }

    private void DismissRollback()
    {
        SaveGraphics(graphics => graphics with { Rollback = null });
        RaiseRenderer();
    }

    /// <summary>
    /// Read, change, save: the graphics section is replaced through the delegate, and the other
    /// settings are carried over unchanged.
    /// </summary>
    private void SaveGraphics(Func<GraphicsSettings, GraphicsSettings> change)
    {
        var settings = _getSettings();
        _saveSettings(settings with { Graphics = change(settings.Graphics) });
    }

    private void RaiseRenderer()
    {
        // Every property derived from config.cfg or the graphics settings is listed here; a new
        // one must be added or it will go stale after a change.
        foreach (var property in new[]
        {
            nameof(CurrentRenderer), nameof(IsDirectX12), nameof(IsDirectX11), nameof(IsOpenGl),
            nameof(CurrentRendererText), nameof(Dx12LastStartedText), nameof(LaunchOptionText),
            nameof(HasRollbackNotice), nameof(RollbackText)
        }) Raise(property);
    }

    private async Task MeasureAsync(bool elevated)
    {
        MeasureMessage = null;

        // La mesure surveille un jeu qui tourne déjà. On le dit tout de suite, sans lancer d'outil.
        if (!_services.Processes.IsRunningQuick("amtrucks"))
        {
            MeasureMessage = "Lance d'abord le jeu et prends la route : la mesure suit amtrucks.exe.";
            return;
        }

        // An unelevated run without the needed rights would fail, so the rights panel is shown
        // instead; an elevated run skips this check.
        if (!elevated && PresentMonRunner.CurrentRights() == MeasureRights.NeedsRights)
        {
            ShowRights = true;
            return;
        }

        // A null result means the tool could not be prepared, and no measurement is started.
        var executable = _presentMon.PrepareTool();
        if (executable == null)
        {
            MeasureMessage =
                "Le programme de mesure du lanceur est abîmé ou a été modifié : la mesure n'a pas été lancée. " +
                "Réinstalle le lanceur.";
            return;
        }

        // Le rendu mesuré, pas celui du config.cfg : ce dernier devient caduque des que l'utilisateur
        // quitte le jeu sans changer de moteur, et l'ecran de comparaison le croit alors recent.
        var renderer = RendererNow();
        // The file is named after the local start time, for example
        // presentmon-20250101-203015.csv, in a measures folder under the root, created if missing.
        var csv = Path.Combine(_services.Paths.Root, "mesures",
            $"presentmon-{DateTime.Now:yyyyMMdd-HHmmss}.csv");
        Directory.CreateDirectory(Path.GetDirectoryName(csv)!);

        // Kept in a local as well as the field: the field is cleared in the inner finally, but the
        // outer finally still has to dispose the source.
        var cancellation = _measurement = new CancellationTokenSource();
        try
        {
            // Set inside the outer try so the inner finally always clears it, whatever the run
            // ends with.
            IsMeasuring = true;
            _measureStartedAt = DateTime.UtcNow;
            ShowMeasureProgress();
            _clock.Start();

            try
            {
                var run = await _presentMon.RunAsync(executable, csv, elevated, cancellation.Token);
                // A refused elevation returns here; the inner finally still stops the clock and
                // deletes the CSV.
                if (run.ElevationRefused)
                {
                    MeasureMessage = "Windows n'a pas donné les droits d'administrateur : la mesure n'a pas été lancée.";
                    return;
                }

                // Stats are read before classification, because the outcome depends on the exit
                // code, the error text and the frames found.
                var stats = ReadStats(csv);
                switch (PresentMonTool.Classify(run.ExitCode, run.ErrorText, stats))
                {
                    case MeasureOutcome.Ok:
                    {
                        // On Ok the stats are taken as present, and the card model is stored with
                        // the result for later comparison.
                        _store.Add(new FpsMeasurement(DateTimeOffset.Now, renderer, stats!, _gpu?.Model));
                        ShowRights = false;
                        MeasureMessage = Messages.GraphicsMeasureDone(renderer);
                        ShowResults();
                        break;
                    }

                    case MeasureOutcome.AccessDenied:
                        ShowRights = true;
                        break;

                    case MeasureOutcome.NoFrames:
                        MeasureMessage =
                            "Aucune image du jeu n'a été vue pendant la mesure. Le jeu était-il au premier plan, en train de rouler ? Réessaie.";
                        break;

                    default:
                        // Unknown failures are logged in full; the user sees only the last line of
                        // the error text, or the exit code when there is no text.
                        _services.Log.Error($"PresentMon failed ({run.ExitCode}): {run.ErrorText}", null);
                        MeasureMessage = Messages.GraphicsMeasureFailed(LastLine(run.ErrorText) ?? $"code {run.ExitCode}");
                        break;
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation from the cancel command ends up here as a plain message, not as an
                // error.
                MeasureMessage = "Mesure arrêtée.";
            }
            finally
            {
                // Order matters: the clock stops before the final message could be overwritten by
                // a tick, and the field is cleared before IsMeasuring re-enables the commands.
                _clock.Stop();
                _measurement = null;
                IsMeasuring = false;
                // Le CSV n'est qu'un intermédiaire : il est effacé dans tous les cas.
                AtomicFile.TryDelete(csv);
            }
        }
        finally
        {
            // Disposed last, after the field no longer points to it, so a late cancel click cannot
            // reach a disposed source.
            cancellation.Dispose();
        }
    }

    private async Task JoinGroupAsync()
    {
        // True means the account was added; per the message, Windows applies the group only after
        // the next sign-in, so measuring may still need rights until then.
        var added = await _presentMon.JoinPerformanceLogUsersAsync();
        MeasureMessage = added
            ? "C'est fait. Ferme ta session Windows et rouvre-la, puis mesure : Windows applique le groupe à la prochaine ouverture de session."
            : "L'ajout au groupe n'a pas marché (permission refusée ou compte géré par ton employeur). Tu peux toujours mesurer en administrateur.";
    }

    /// <summary>
    /// Receives exceptions thrown out of the measurement commands; they are logged and shown
    /// instead of being lost.
    /// </summary>
    private void ReportMeasureError(Exception exception)
    {
        _services.Log.Error("FPS measurement failed", exception);
        MeasureMessage = Messages.GraphicsMeasureFailed(exception.Message);
    }

    /// <summary>
    /// Le moteur de rendu tel qu'il tourne, lu dans le journal du jeu, puis dans config.cfg.
    /// C'est cette valeur qu'on enregistre pour une mesure : celle de config.cfg reste en place
    /// après un passage DirectX 12 suivi d'un démarrage DirectX 11, et on jurerait sinon avoir
    /// mesuré un jeu qui n'était plus celui-là.
    /// </summary>
    private Renderer RendererNow()
    {
        // The game log comes first; config.cfg through CurrentRenderer is used only when the log
        // is missing or names no device.
        var snapshot = GameLogFile.Read(_environment?.AtsDocumentsPath);
        var seen = snapshot == null ? null : GameLogReading.Read(snapshot.Text).SelectedDevice;
        return seen != null ? RendererCvar.Parse(seen) : CurrentRenderer;
    }

    private static FrameStats? ReadStats(string csv)
    {
        // A run that wrote no CSV gives null stats, which Classify then judges.
        if (!File.Exists(csv)) return null;
        using var reader = new StreamReader(csv);
        // Only the game's executable is read from the CSV, so frames of other programs do not
        // count.
        var (times, frames) = PresentMonCsv.Read(reader, PresentMonTool.GameExe);
        return FrameStats.From(times, frames);
    }

    /// <summary>
    /// Empty and blank lines are dropped before the last one is taken: "error\nbad path\n \n" gives
    /// "bad path", and empty text gives null.
    /// </summary>
    private static string? LastLine(string text) => text.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).LastOrDefault();

    private void ShowMeasureProgress()
    {
        // Worked values: at 4 seconds the countdown shows 6; at 25 seconds the remaining time is
        // 10 + 60 - 25 = 45; past 70 seconds it stays at 0.
        var elapsed = (int)(DateTime.UtcNow - _measureStartedAt).TotalSeconds;
        const int warmup = 10;
        MeasureMessage = elapsed < warmup
            ? Messages.GraphicsMeasureCountdown(warmup - elapsed)
            : Messages.GraphicsMeasuring(Math.Max(0, warmup + 60 - elapsed));
    }

    private void ShowResults()
    {
        // Avec les fausses mesures, on n'affiche qu'elles, jamais celles de l'utilisateur.
        var measurements = _sampleMeasurements.Count > 0 ? _sampleMeasurements : _store.Load().ToList();
        // The newest measurement of each renderer, by time taken, becomes that renderer's result
        // card.
        var latest11 = measurements.Where(item => item.Renderer == Renderer.DirectX11).MaxBy(item => item.TakenAt);
        var latest12 = measurements.Where(item => item.Renderer == Renderer.DirectX12).MaxBy(item => item.TakenAt);
        DirectX11Result = new FpsResultViewModel(Renderer.DirectX11, latest11);
        DirectX12Result = new FpsResultViewModel(Renderer.DirectX12, latest12);
        // A null comparison clears the verdict and all three change texts, which hides the
        // comparison.
        var comparison = FpsComparison.Latest(measurements);
        Verdict = comparison == null ? null : Messages.GraphicsVerdict(comparison);
        AverageChange = comparison == null ? string.Empty : Messages.GraphicsChange(comparison.AverageChangePercent);
        OnePercentLowChange = comparison == null ? string.Empty : Messages.GraphicsChange(comparison.OnePercentLowChangePercent);
        P99Change = comparison == null ? string.Empty : Messages.GraphicsChange(comparison.P99ChangePercent);

        // All result properties are raised together, because they are assigned directly and do not
        // notify by themselves.
        foreach (var property in new[] { nameof(DirectX11Result), nameof(DirectX12Result), nameof(HasResults), nameof(Verdict), nameof(HasComparison), nameof(AverageChange), nameof(OnePercentLowChange), nameof(P99Change) })
            Raise(property);
    }

    // Données fictives, utilisées seulement quand le constructeur reçoit `sampleMeasurements: true` :
    // elles n'apparaissent pas sur l'installation d'un utilisateur.
    private static IEnumerable<FpsMeasurement> SampleMeasurements()
    {
        var day = new DateTimeOffset(2026, 10, 7, 20, 0, 0, TimeSpan.FromHours(-4));
        // The DirectX 12 sample is twelve minutes after the DirectX 11 one, so it counts as the
        // newer of the pair.
        yield return new FpsMeasurement(day, Renderer.DirectX11, new FrameStats(4312, 60, 71.9, 47.6, 22.8, 0), null);
        yield return new FpsMeasurement(day.AddMinutes(12), Renderer.DirectX12, new FrameStats(4698, 60, 78.3, 55.1, 19.4, 0), null);
    }

    /// <summary>
    /// Ouvre le lien d'une fiche ; un lien refusé est seulement noté au journal.
    /// </summary>
    private void OpenLink(string link)
    {
        // A failed open is only logged; the user gets no message.
        if (!_services.Shell.Open(link))
            _services.Log.Error($"Could not open '{link}'.", null);
    }
}
