/*
 * Works out why upscaling is not taking effect and offers to set or restore the game's render
 * scale. Refresh stores the GPU and launcher environment. Diagnose then reads the game resolution
 * from config.cfg, detects the installed upscaler, and reads OptiScaler.ini and OptiScaler.log. It
 * passes all of that, plus any mode the user picked, to UpscalingDiagnoser. The result is copied
 * into Findings and the mode chips, and the bindings are told to refresh. Until Refresh runs,
 * there is no diagnosis, so every number shows a dash and the scale commands stay disabled.
 */
using System.Collections.ObjectModel;
using System.IO;
using System.Windows.Input;
using EvsaNex.App.Mvvm;
using EvsaNex.Core.Checks;
using EvsaNex.Core.Game;
using EvsaNex.Core.Graphics;
using EvsaNex.Core.IO;
using EvsaNex.Core.Localization;

namespace EvsaNex.App.ViewModels;

/// Why your pictures have no upscaling, and one button that fixes the resolution when that is the
/// whole story.
public sealed class DiagnosisViewModel : ObservableObject
{
    private readonly LauncherServices _services;
    private readonly RenderScaleService _scale;

    private GpuInfo? _gpu;
    private LauncherEnvironment? _environment;
    private UpscaleMode? _chosenMode;
    private Diagnosis? _diagnosis;
    private string? _message;

    /// The four modes the user can pick from.
    public ObservableCollection<ModeChipViewModel> Modes { get; } = [];

    /// The individual things that were ruled in or out by the diagnosis.
    public ObservableCollection<DiagnosisFinding> Findings { get; } = [];

    public DiagnosisViewModel(LauncherServices services)
    {
        _services = services;
        // One RenderScaleService lives for the whole view model, so the restore state that
        // CanRestore checks is read from this same instance.
        _scale = new RenderScaleService(services.Config);

        foreach (var mode in new[]
        {
            UpscaleMode.Quality, UpscaleMode.Balanced, UpscaleMode.Performance,
            UpscaleMode.UltraPerformance,
        })
        {
            var chosen = mode;
            Modes.Add(new ModeChipViewModel(mode, new RelayCommand(() => Choose(chosen))));
        }

        // Re-runs the diagnosis with the last stored GPU and environment, so it rereads the files
        // on disk without needing new inputs.
        RefreshCommand = new RelayCommand(() => Refresh(_gpu, _environment));
        // The button is enabled only when the diagnosis produced an exact scale and config.cfg
        // exists. SetExactScale dereferences ExactScale without checking, so it relies on this
        // guard.
        SetExactScaleCommand = new RelayCommand(SetExactScale, () => _diagnosis?.ExactScale != null && ConfigPath != null);
        RestoreScaleCommand = new RelayCommand(RestoreScale, () => ConfigPath is { } path && _scale.CanRestore(path));
    }

    /// Raised after r_scale_x/y changes, so the settings screen shows the new scale instead of the
    /// one it read when it was opened.
    public event Action? ScaleChanged;

    public ICommand RefreshCommand { get; }
    public ICommand SetExactScaleCommand { get; }
    public ICommand RestoreScaleCommand { get; }

    public bool ModeFromLog => _diagnosis?.ModeFromLog ?? false;

    /// The mode rows are shown only when the log does not already report the mode and an upscaler
    /// is installed.
    public bool ShowModes => _diagnosis is not null && !ModeFromLog &&
                             UpscalingInstall.Detect(_environment?.Ats?.InstallPath).Any;

    public string Screen
    {
        get
        {
            // The resolution is read from config.cfg on every get, not cached. Raising Screen
            // after a scale change therefore shows the current file.
            var resolution = GameResolution.Read(ConfigPath);
            return resolution?.HasScreen == true ? $"{resolution.Width}x{resolution.Height}" : "—";
        }
    }

    public string Render => _diagnosis?.Render?.ToString() ?? "—";
    public string Output => _diagnosis?.Output?.ToString() ?? "—";
    public bool HasNumbers => _diagnosis?.Output is not null;

    /// <summary>
    /// With no exact scale, the label is built for a scale of 1.0.
    /// </summary>
    public string SetExactLabel => Messages.DiagnosisSetExact(_diagnosis?.ExactScale ?? 1.0);

    public string? Message
    {
        get => _message;
        private set => Set(ref _message, value);
    }

    /// <summary>
    /// This is null when the environment gives no config path or the file is not on disk. Screen,
    /// both scale commands and ChangeScale all depend on it.
    /// </summary>
    private string? ConfigPath => _environment?.ConfigPath is { } path && File.Exists(path) ? path : null;

    /// Picking a mode that the numbers do not settle by themselves, so the answer changes.
    public void Choose(UpscaleMode mode)
    {
        _chosenMode = mode;
        Diagnose();
    }

    /// Recompute from whatever is already on disk.
    public void Refresh(GpuInfo? gpu, LauncherEnvironment? environment)
    {
        _gpu = gpu;
        _environment = environment;
        // A message left by an earlier scale change is cleared so it does not describe a stale
        // state.
        Message = null;
        Diagnose();
    }

    private void Diagnose()
    {
        // The game folder is the directory of the executable, found by combining the install path
        // with the executable's relative path. The OptiScaler files are looked for there.
        var game = _environment?.Ats?.InstallPath is { } path
            ? Path.GetDirectoryName(Path.Combine(path, AtsConstants.ExeRelativePath))
            : null;
        var install = UpscalingInstall.Detect(_environment?.Ats?.InstallPath);

        var settings = ReadShared(game, "OptiScaler.ini");
        var log = ReadShared(game, "OptiScaler.log");

        _diagnosis = UpscalingDiagnoser.Diagnose(new DiagnosisInput(
            Game: GameResolution.Read(ConfigPath),
            Install: install,
            Family: UpscalingGuide.FamilyOf(_gpu),
            IniUpscaler: settings is null ? null : OptiScalerIni.ReadValue(settings, "Dx11Upscaler"),
            Log: install.HasOptiScaler && log is not null ? OptiScalerLogReading.Read(log) : null,
            ChosenMode: _chosenMode));

        Findings.Clear();
        foreach (var finding in _diagnosis.Findings)
        {
            Findings.Add(finding);
        }

        foreach (var chip in Modes)
        {
            // Only the chip whose mode matches the diagnosed mode is selected. If the diagnosis
            // has no matching mode, no chip is selected.
            chip.IsSelected = chip.Mode == _diagnosis.Mode;
        }

        // These properties are computed from _diagnosis and have no setters, so bindings only see
        // the new values through these notifications.
        foreach (var name in new[] { nameof(ModeFromLog), nameof(ShowModes), nameof(Screen), nameof(Render), nameof(Output), nameof(HasNumbers), nameof(SetExactLabel), "CanSetExact" })
        {
            Raise(name);
        }

        // This makes WPF re-evaluate CanExecute on the commands, since their conditions depend on
        // the new diagnosis.
        CommandManager.InvalidateRequerySuggested();
    }

    private string? ReadShared(string? folder, string name)
    {
        var path = folder is null ? null : Path.Combine(folder, name);
        // A missing file or a read failure yields null, which the diagnoser receives as "no
        // settings" or "no log". Only read failures are logged.
        if (path is null || !File.Exists(path))
        {
            return null;
        }

        try
        {
            return SharedRead.Text(path);
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            _services.Log.Error($"{name} could not be read for the diagnosis", exception);
            return null;
        }
    }

    private void SetExactScale() => ChangeScale(path =>
    {
        var exact = _diagnosis!.ExactScale!.Value;
        var changed = _scale.SetScale(path, exact);
        _services.Log.Info($"r_scale_x/y set to {UpscaleModes.CvarText(exact)}; changed={changed}.");
        // SetScale returns false when config.cfg already holds this scale, and the message then
        // says nothing was changed.
        return changed
            ? "C'est fait : l'Échelle exacte est dans config.cfg. Lance le jeu pour en profiter ; « Remettre mon échelle d'avant » la défait."
            : "Le jeu est déjà réglé ainsi.";
    });

    private void RestoreScale() => ChangeScale(path =>
    {
        var result = _scale.Restore(path);
        _services.Log.Info($"r_scale_x/y restore: {result.LogText}.");
        return Messages.DiagnosisScaleRestoreOutcome(result, _services.Paths.SettingsBackupsFolder);
    });

    private void ChangeScale(Func<string, string> change)
    {
        var path = ConfigPath;
        if (path is null)
        {
            Message = "Le fichier config.cfg n'existe pas encore. Lance le jeu une fois, quitte-le, puis reviens ici.";
            return;
        }

        // ConfigPath was checked just above, but the file can still disappear before the write,
        // hence the FileNotFoundException branch. ScaleChanged fires only when the change itself
        // did not throw.
        try
        {
            Message = change(path);
            ScaleChanged?.Invoke();
        }
        catch (GameRunningException)
        {
            Message = "American Truck Simulator est ouvert. Ferme le jeu, puis réessaie : il réécrit config.cfg en quittant.";
        }
        catch (FileNotFoundException)
        {
            Message = "Le fichier config.cfg n'existe pas encore. Lance le jeu une fois, quitte-le, puis reviens ici.";
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            _services.Log.Error("r_scale change failed", exception);
            Message = exception.Message;
        }

        var message = Message;
        // The diagnosis is re-run so the render numbers and the exact scale reflect the config
        // that was just written or restored, while the outcome message is kept for display.
        Diagnose();
        Message = message;
    }
}
