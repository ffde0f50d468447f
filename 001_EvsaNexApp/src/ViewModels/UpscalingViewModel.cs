/*
 * Drives the upscaling guide for one graphics card. ShowCard stores the card and picks a path.
 * Setting Path reloads that path's steps, goes back to the first step and calls Rebuild, which
 * refills the tools, table, preset and step-chip collections. Step moves within the loaded steps,
 * and ShowStep refreshes everything tied to the current step. Refresh stores the environment whose
 * game install path is used both to open the game folder and to block saving presets inside it.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using EvsaNex.App.Mvvm;
using EvsaNex.App.Services;
using EvsaNex.Core.Checks;
using EvsaNex.Core.Graphics;
using EvsaNex.Core.Localization;
using Microsoft.Win32;

namespace EvsaNex.App.ViewModels;

/// <summary>
/// The upscaling guide: the path for this card, the tools, the settings and the steps to
/// upscale the game.
/// </summary>
public sealed partial class UpscalingViewModel : ObservableObject
{
    /// <summary>
    /// Loaded once for each instance, when the field is initialised, and shared by the tool list,
    /// the presets and the links.
    /// </summary>
    private readonly UpscalingFacts _facts = UpscalingFacts.Load();
    private readonly LauncherServices _services;

    /// <summary>
    /// _gpu and _environment stay null until ShowCard and Refresh are called; the folder helpers
    /// treat a null environment as having no game folder.
    /// </summary>
    private GpuInfo _gpu;
    private LauncherEnvironment _environment;
    private UpscalingPath _path;
    private IReadOnlyList<UpscalingStep> _steps;
    /// <summary>
    /// Index into _steps. The Step setter clamps it to 0.._steps.Count - 1, and the Path setter
    /// sets it to 0 directly.
    /// </summary>
    private int _step;
    private string _message;

    public ObservableCollection<StepChipViewModel> StepChips { get; } = new();

    public ObservableCollection<UpscalingToolViewModel> Tools { get; } = new();

    public ObservableCollection<UpscalingRowViewModel> Table { get; } = new();

    public ObservableCollection<PresetChoiceViewModel> Presets { get; } = new();

    public ObservableCollection<ScaleRowViewModel> ScaleRows { get; } = new();

    public UpscalingViewModel(LauncherServices services, Action<int> showTab)
    {
        _services = services;
        // _path still holds the enum's default value here, so the steps for that path are loaded
        // before any card is shown and before Rebuild reads them.
        _steps = UpscalingGuide.Steps(_path);

        ChoosePathCommand = new RelayCommand<string>(path => Path = Enum.Parse<UpscalingPath>(path));
        // A card that the guide does not put on the GTX path gets the RTX path, so the button always
        // lands on one of the two Nvidia paths.
        ChooseNvidiaCommand = new RelayCommand(() =>
            Path = UpscalingGuide.PathFor(_gpu) == UpscalingPath.NvidiaGtx ? UpscalingPath.NvidiaGtx : UpscalingPath.NvidiaRtx);
        // Next is enabled only before the last step: with 5 steps it turns off at Step 4. The
        // buttons are re-checked through ShowStep's requery.
        NextStepCommand = new RelayCommand(() => Step++, () => Step < _steps.Count - 1);
        PreviousStepCommand = new RelayCommand(() => Step--, () => Step > 0);
        OpenGameFolderCommand = new RelayCommand(OpenGameFolder);
        OpenDiagnosisCommand = new RelayCommand(() => showTab(GraphicsViewModel.DiagnosisTab));
        OpenMeasureCommand = new RelayCommand(() => showTab(GraphicsViewModel.MeasureTab));
        OpenNvidiaAppCommand = new RelayCommand(() => OpenLink(_facts.Link("nvidia-app")));
        OpenDlssReleasesCommand = new RelayCommand(() => OpenLink(_facts.Tool("dlss").ReleasePage));
        // Disabled for any path that FrameGenerationLink maps to null, such as Intel.
        OpenFrameGenerationCommand = new RelayCommand(() => OpenLink(FrameGenerationLink), () => FrameGenerationLink is not null);

        // Built once here. Rebuild never touches these rows, so they stay the same whatever the
        // path is.
        foreach (UpscaleMode mode in new[] { UpscaleMode.Quality, UpscaleMode.Balanced, UpscaleMode.Performance })
            ScaleRows.Add(new ScaleRowViewModel(mode));

        Rebuild();
    }

    public ICommand ChoosePathCommand { get; }
    public ICommand ChooseNvidiaCommand { get; }
    public ICommand NextStepCommand { get; }
    public ICommand PreviousStepCommand { get; }
    public ICommand OpenGameFolderCommand { get; }
    public ICommand OpenDiagnosisCommand { get; }
    public ICommand OpenMeasureCommand { get; }
    public ICommand OpenNvidiaAppCommand { get; }
    public ICommand OpenDlssReleasesCommand { get; }
    public ICommand OpenFrameGenerationCommand { get; }

    public UpscalingPath Path
    {
        get => _path;
        set
        {
            // Set returns false when the value is unchanged, so choosing the path already shown
            // keeps the current step and skips the rebuild.
            if (!Set(ref _path, value)) return;
            // The new list may be shorter, so _step is reset straight to 0 rather than through the
            // clamping setter. Rebuild then raises Step.
            _steps = UpscalingGuide.Steps(value);
            _step = 0;
            Rebuild();
        }
    }

    /// <summary>The brand of the card whose path it is.</summary>
    public string Brand => _path switch
    {
        UpscalingPath.NvidiaRtx or UpscalingPath.NvidiaGtx => "Nvidia",
        UpscalingPath.Intel => "Intel",
        _ => "Amd",
    };

    public bool IsNvidia => Brand == "Nvidia";

    /// <summary>The name of the path.</summary>
    public string PathName => Messages.UpscalingPathName(_path);

    /// <summary>0-based.</summary>
    public int Step
    {
        get => _step;
        set
        {
            // With 6 steps, setting 9 stores 5 and setting -1 stores 0. If the clamped value
            // equals the current one, nothing is raised.
            if (!Set(ref _step, Math.Clamp(value, 0, _steps.Count - 1))) return;
            ShowStep();
        }
    }

    public UpscalingStep CurrentStep => _steps[_step];

    /// <summary>The kind of the step on screen, to give it its colour.</summary>
    public string CurrentKind => CurrentStep.Kind.ToString();

    public string StepCounter => Messages.UpscalingStepCounter(_step + 1, _steps.Count);

    /// <summary>
    /// Numbers each line from 1, so the first line "Open X" is shown as "1.  Open X".
    /// </summary>
    public IReadOnlyList<string> CurrentLines
        => CurrentStep.Steps.Select((line, index) => $"{index + 1}.  {line}").ToList();

    public IReadOnlyList<string> FilesToRemove => _facts.FilesToRemoveFor(_path);

    /// <summary>The files it is about; the ones to remove are another list.</summary>
    public IReadOnlyList<string> GameFiles => _facts.GameFiles;

    /// <summary>
    /// The settings the guide shows, as "label" and "value". On the RTX path, which needs no
    /// OptiScaler, the ones whose value mentions OptiScaler are left out.
    /// </summary>
    public IReadOnlyList<KeyValuePair<string, string>> Keys
        => _path == UpscalingPath.NvidiaRtx
            ? Messages.UpscalingKeys
                .Where(key => !key.Value.Contains("OptiScaler", StringComparison.Ordinal))
                .ToList()
            : Messages.UpscalingKeys;

    /// <summary>
    /// Where to learn about the frame generation of the path, when there is a link for it.
    /// </summary>
    public string FrameGenerationLink
        => _path switch
        {
            UpscalingPath.Amd => "https://www.amd.com/en/products/software/adrenalin/afmf.html",
            UpscalingPath.NvidiaRtx => "https://www.nvidia.com/en-us/geforce/news/nvidia-app-global-dlss-overrides-rtx-40-series-smooth-motion/",
            UpscalingPath.NvidiaGtx => "https://www.nvidia.com/en-us/geforce/news/nvidia-image-scaler-dlss-rtx-november-2021-updates/",
            _ => null,
        };

    /// <summary>True when the card has its row in the table.</summary>
    public bool IsCardPlaced => UpscalingGuide.FamilyOf(_gpu) is not null;

    public string Message
    {
        get => _message;
        private set => Set(ref _message, value);
    }

    /// <summary>
    /// The Path setter rebuilds only when the path changes. This extra Rebuild makes a new card on
    /// the same path still update the highlighted table row and the suggested presets.
    /// </summary>
    public void ShowCard(GpuInfo gpu)
    {
        _gpu = gpu;
        Path = UpscalingGuide.PathFor(gpu);
        Rebuild();
    }

    public void Refresh(LauncherEnvironment environment)
    {
        _environment = environment;

        // The detected folder may have changed: the message on screen is cleared.
        Message = null;
    }

    private void Rebuild()
    {
        // The family decides which table row is highlighted and which preset chips are marked for
        // this card.
        GpuFamily? family = UpscalingGuide.FamilyOf(_gpu);

        Tools.Clear();
        foreach (UpscalingTool tool in _facts.ToolsFor(_path))
            Tools.Add(new UpscalingToolViewModel(tool, OpenLink));

        Table.Clear();
        foreach (UpscalingRow row in UpscalingGuide.Table)
            Table.Add(new UpscalingRowViewModel(row, row.Family == family));

        Presets.Clear();
        // One chip for each distinct preset file. The chip is labelled with the family of the
        // first preset using that file, and it is marked when any family sharing the file is the
        // card's family. If families A and B both use file X, there is a single chip, marked for a
        // card of family A or B.
        foreach (UpscalingPreset preset in _facts.Presets.DistinctBy(preset => preset.File))
        {
            List<GpuFamily> families = _facts.Presets.Where(other => other.File == preset.File).Select(other => other.Family).ToList();
            Presets.Add(new PresetChoiceViewModel(
                Messages.UpscalingPresetFamily(preset.Family),
                family is not null && families.Contains(family.Value),
                new RelayCommand(() => SavePreset(preset.File))));
        }

        StepChips.Clear();
        for (int index = 0; index < _steps.Count; index++)
        {
            // The for variable is shared by every iteration. Without this copy, each lambda would
            // read its final value, _steps.Count, and the clamp would send every chip to the last
            // step.
            int target = index;
            StepChips.Add(new StepChipViewModel(index, _steps[index].Title, new RelayCommand(() => Step = target)));
        }

        // These getters read _path and _gpu directly, so bindings only notice a change through
        // these explicit notifications.
        foreach (string property in new[] { nameof(Path), nameof(Brand), nameof(IsNvidia), nameof(PathName), nameof(FilesToRemove), nameof(IsCardPlaced), nameof(Keys), nameof(FrameGenerationLink) })
            Raise(property);

        ShowStep();
    }

    private void ShowStep()
    {
        foreach (StepChipViewModel chip in StepChips)
            chip.IsCurrent = chip.Index == _step;

        foreach (string property in new[] { nameof(Step), nameof(CurrentStep), nameof(CurrentKind), nameof(StepCounter), nameof(CurrentLines) })
            Raise(property);

        // Asks WPF's CommandManager to raise RequerySuggested, so that command availability such
        // as Next and Previous is checked again for the new step.
        CommandManager.InvalidateRequerySuggested();
    }

    private void SavePreset(string file)
    {
        SaveFileDialog dialog = new()
        {
            Title = "Enregistrer le préréglage OptiScaler",
            FileName = "OptiScaler.ini",
            Filter = "OptiScaler.ini|*.ini",
            InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
        };
        // ShowDialog returns a nullable bool, so a cancelled or closed dialog returns here as well
        // as a false result.
        if (dialog.ShowDialog() != true)
            return;

        // The file is refused before anything is written if it lies anywhere under the game's
        // install folder.
        if (IsInGameFolder(dialog.FileName))
        {
            Message = "Le lanceur n'écrit jamais dans le dossier du jeu : enregistre le préréglage ailleurs (Documents, Bureau), puis copie-le toi-même dans bin\\win_x64.";
            return;
        }

        try
        {
            // Written as UTF-8 without a byte-order mark.
            System.IO.File.WriteAllText(dialog.FileName, UpscalingFacts.PresetText(file), new System.Text.UTF8Encoding(false));
            _services.Log.Info($"OptiScaler preset {file} saved to {dialog.FileName}.");
            Message = Messages.UpscalingPresetSaved(dialog.FileName);
        }
        catch (Exception exception) when (exception is System.IO.IOException or UnauthorizedAccessException)
        {
            _services.Log.Error("Preset save failed", exception);
            // The user sees only the exception's message; the full exception goes to the log.
            Message = exception.Message;
        }
    }

    private bool IsInGameFolder(string path)
    {
        string folder = _environment?.Ats?.InstallPath;
        // The trailing separator makes the prefix test match whole folders. With install
        // "C:\Games\ATS", the path "C:\Games\ATS\bin\x.ini" matches but "C:\Games\ATS2\x.ini" does
        // not. Trimming first avoids a doubled separator when the folder ends in "\". The
        // comparison ignores case.
        return folder is not null
            && System.IO.Path.GetFullPath(path).StartsWith(System.IO.Path.TrimEndingDirectorySeparator(System.IO.Path.GetFullPath(folder)) + System.IO.Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
    }

    private void OpenGameFolder()
    {
        // The folder opened is the one containing the game executable, found from the install path
        // plus ExeRelativePath, not the install root.
        string executable = _environment?.Ats?.InstallPath is null ? null : System.IO.Path.Combine(_environment.Ats.InstallPath, EvsaNex.Core.Game.AtsConstants.ExeRelativePath);
        string folder = executable is not null ? System.IO.Path.GetDirectoryName(executable) : null;
        // The same message covers both an unknown install path and a failed Shell.Open.
        if (folder is null || !_services.Shell.Open(folder))
            Message = "Le lanceur ne trouve pas le dossier du jeu.";
    }

    private void OpenLink(string link)
    {
        // A link that fails to open is only logged, and Message is left unchanged.
        if (!_services.Shell.Open(link))
            _services.Log.Error($"Could not open '{link}'.", null);
    }
}
