using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;
using EvsaNex.App.Mvvm;
using EvsaNex.Core.Game;
using EvsaNex.Core.Journal;
using EvsaNex.Core.Localization;
using EvsaNex.Core.Troubleshoot;
using EvsaNex.Core.Tutorial;
using Microsoft.Win32;

namespace EvsaNex.App.ViewModels;

/// <summary>
/// The troubleshooting page: why the last session ended, written in the driver's language, the
/// steps to get going again, the things left aside — and, when asked, a staff zip.
///
/// The diagnosis is rule-based and offline (see Troubleshooter); the only thing the feed adds is
/// fresher rules. Preparing the zip shows what it holds, and only writes what the driver
/// confirmed, to a place they chose.
/// </summary>
public sealed class TroubleshootViewModel : ObservableObject
{
    private readonly LauncherServices _services;
    private readonly Func<TroubleshootContext> _context;
    private readonly Action<string> _runAction;

    private bool _isOpen;
    private bool _isPreviewOpen;
    private TroubleshootNotice? _notice;
    private Diagnosis? _diagnosis;
    private string? _logText;
    private StaffPackPlan? _plan;
    private string? _message;

    public TroubleshootViewModel(LauncherServices services, Func<TroubleshootContext> context,
        Action<string> runAction)
    {
        _services = services;
        _context = context;
        _runAction = runAction;

        OpenCommand = new RelayCommand(OpenAsync);
        CloseCommand = new RelayCommand(() => IsOpen = IsPreviewOpen = false);
        RereadCommand = new RelayCommand(() =>
        {
            // Read the feed now rather than keeping yesterday's.
            _services.TroubleshootFeed.Refresh();
            return ShowAsync();
        });
        ActionCommand = new RelayCommand(() =>
        {
            if (Action is not null) _runAction(Action);
        }, () => Action is not null);
        PrepareCommand = new RelayCommand(PrepareAsync, () => _diagnosis is not null);
        CancelPreviewCommand = new RelayCommand(() => IsPreviewOpen = false);
        SaveCommand = new RelayCommand(Save, () => _plan is not null);
    }

    /// <summary>
    /// Raised once the driver has been shown the pending notice.
    /// </summary>
    public event Action? NoticeSeen;

    public ICommand OpenCommand { get; }
    public ICommand CloseCommand { get; }
    public ICommand RereadCommand { get; }
    public ICommand ActionCommand { get; }
    public ICommand PrepareCommand { get; }
    public ICommand CancelPreviewCommand { get; }
    public ICommand SaveCommand { get; }

    public bool IsOpen { get => _isOpen; set => Set(ref _isOpen, value); }
    public bool IsPreviewOpen { get => _isPreviewOpen; private set => Set(ref _isPreviewOpen, value); }

    public bool HasNotice => _notice is not null;

    public string NoticeText => _notice switch
    {
        null => "Mon jeu plante",
        { IsCrash: true, CrashAt: { } at } => Messages.TroubleshootNoticeCrash(at),
        _ => "Ton jeu s'est fermé sans prévenir. Clique pour voir pourquoi."
    };

    /// <summary>
    /// Whether a fresh crash note should open the window by itself.
    /// </summary>
    public bool ShouldOpenByItself => _notice is { IsCrash: true } && !IsOpen;

    /// <summary>
    /// A line the page shows by itself: why there is no diagnosis, or how saving went.
    /// </summary>
    public string? Message
    {
        get => _message;
        private set
        {
            if (Set(ref _message, value))
            {
                Raise(nameof(HasMessage));
            }
        }
    }

    public bool HasMessage => !string.IsNullOrEmpty(_message);

    // ------- the diagnosis

    public string SessionLine { get; private set; } = string.Empty;
    public string OlderCrashLine { get; private set; } = string.Empty;
    public bool HasOlderCrash => OlderCrashLine.Length > 0;

    public string CauseTitle { get; private set; } = string.Empty;
    public string CauseSay { get; private set; } = string.Empty;
    public IReadOnlyList<string> Steps { get; private set; } = Array.Empty<string>();
    public IReadOnlyList<string> Evidence { get; private set; } = Array.Empty<string>();
    public bool HasEvidence => Evidence.Count > 0;
    public IReadOnlyList<string> Others { get; private set; } = Array.Empty<string>();
    public bool HasOthers => Others.Count > 0;

    public string? Action { get; private set; }
    public bool HasAction => Action is not null;
    public string ActionLabel => Messages.TroubleshootActionLabel(Action);

    public bool StaffShouldSee { get; private set; }
    public bool HasDiagnosis => _diagnosis is not null;

    // ------- the preview

    /// <summary>
    /// The summary that heads the zip.
    /// </summary>
    public string PreviewResume => _plan?.Resume.Text ?? string.Empty;

    /// <summary>
    /// Where the window stands with that notice: kept so the window can open by itself when there
    /// is one, and dropped once the driver has been pointed at it.
    /// </summary>
    public void SetNotice(TroubleshootNotice? notice)
    {
        _notice = notice;
        Raise(nameof(HasNotice));
        Raise(nameof(NoticeText));
    }

    private Task OpenAsync()
    {
        IsOpen = true;
        return ShowAsync();
    }

    /// <summary>
    /// Reads what's left behind and works it out. Runs the first time the page opens, and when the
    /// driver asks again.
    /// </summary>
    public async Task ShowAsync()
    {
        IsOpen = true;
        IsPreviewOpen = false;
        Message = null;

        TroubleshootContext context = _context();
        if (context.DocumentsFolder is null)
        {
            Clear();
            Message = "Le lanceur ne trouve pas le dossier Documents du jeu. Lance le jeu une fois, ferme-le, puis reviens ici.";
            AcknowledgeNotice();
            return;
        }

        // Checked before the logs are read so a game still open can be told apart from one that
        // ended without a trace; this check is the only input to the Running outcome.
        bool gameRunning = _services.Processes.IsRunningQuick("amtrucks");
        (GameLogSnapshot? log, CrashBlock? crash) = await Task.Run(() =>
            (GameLogFile.Read(context.DocumentsFolder),
             GameCrashFile.ReadLastIn(context.DocumentsFolder)));
        // Kept so the staff zip later carries the same log text the diagnosis was built from, not
        // a copy that may have grown since.
        _logText = log?.Text;

        // A crash file on its own isn't enough: with no log there is nothing to diagnose, so the
        // page is emptied and the notice still counts as seen.
        if (log is null)
        {
            Clear();
            Message = "Il y a pas de journal du jeu pour l'instant : lance le jeu une fois, puis reviens ici.";
            AcknowledgeNotice();
            return;
        }

        // A broken feed is logged, not shown.
        ResolvedRules resolved = await _services.TroubleshootFeed.GetAsync(context.Manifest?.ApiUrl, CancellationToken.None);
        if (resolved.Problem is { } problem)
        {
            _services.Log.Info(
                $"Troubleshooting rules: {problem}; using the {resolved.Origin} copy (version {resolved.Rules.Version}).");
        }

        // Diagnosis runs off the UI thread; the feed has already fallen back to whichever copy it
        // has, so a rules problem never stops the page.
        _diagnosis = await Task.Run(() => Troubleshooter.Diagnose(
            new TroubleshootInput(log.Text, crash, context.Manifest, gameRunning),
            context.Language,
            resolved.Rules));

        _services.Log.Info(
            $"Troubleshooting: session {_diagnosis.End}, rules v{resolved.Rules.Version} ({resolved.Origin}), " +
            $"main cause '{_diagnosis.Main.RuleId}', {_diagnosis.Others.Count} other lead(s).");
        Apply(_diagnosis);
        AcknowledgeNotice();
    }

    /// <summary>
    /// Empties the diagnosis: the game's Documents folder isn't there, or there is nothing to read.
    /// </summary>
    private void Clear()
    {
        _diagnosis = null;
        _plan = null;
        // The lines and lists are reset together so no part of an earlier diagnosis stays on
        // screen.
        SessionLine = OlderCrashLine = CauseTitle = CauseSay = string.Empty;
        Steps = Evidence = Others = Array.Empty<string>();
        Action = null;
        StaffShouldSee = false;
        RaiseDiagnosis();
    }

    /// <summary>
    /// Fills the page from the diagnosis.
    /// </summary>
    private void Apply(Diagnosis diagnosis)
    {
        SessionLine = diagnosis.End switch
        {
            SessionEnd.Clean => "Ta dernière partie s'est fermée normalement.",
            SessionEnd.Abrupt => "Ta dernière partie s'est fermée sans prévenir : le jeu n'a écrit ni sa fin normale ni de plantage.",
            SessionEnd.Running => "Le jeu roule encore. Si c'est lui qui est gelé, ferme-le, puis clique « Relire ».",
            SessionEnd.Crash => Messages.TroubleshootEndCrash(diagnosis.CrashAt ?? DateTime.Now),
            _ => string.Empty,
        };

        // A crash file left by an earlier session is mentioned apart, but only when the last
        // session's end is known; with NoLog the line stays empty.
        OlderCrashLine = diagnosis is { Crash: { } crash, CrashIsFromThisSession: false }
            && diagnosis.End != SessionEnd.NoLog
            ? Messages.TroubleshootOlderCrash(crash.CreatedLocal)
            : string.Empty;

        Cause main = diagnosis.Main;
        CauseTitle = main.Title;
        CauseSay = main.Say;
        // Steps are numbered from 1 for display, so three steps read "1. …", "2. …", "3. …".
        Steps = [.. main.Steps.Select((step, index) => $"{index + 1}. {step}")];
        Evidence = main.Evidence;
        Others = [.. diagnosis.Others.Select(other => other.Title + " — " + other.Say)];
        Action = main.Action;
        StaffShouldSee = main.Staff;

        RaiseDiagnosis();
    }

    private void RaiseDiagnosis()
    {
        foreach (string name in new[]
        {
            nameof(SessionLine), nameof(OlderCrashLine), nameof(HasOlderCrash), nameof(CauseTitle), nameof(CauseSay),
            nameof(Steps), nameof(Evidence), nameof(HasEvidence), nameof(Others), nameof(HasOthers),
            nameof(Action), nameof(HasAction), nameof(ActionLabel), nameof(StaffShouldSee), nameof(HasDiagnosis),
        })
        {
            Raise(name);
        }

        // The Action, Prepare and Save commands depend on the diagnosis, so their enabled state
        // has to be asked again.
        CommandManager.InvalidateRequerySuggested();
    }

    private void AcknowledgeNotice()
    {
        // The event fires at most once per notice, because the notice is cleared before listeners
        // run.
        if (_notice is not null)
        {
            SetNotice(null);
            NoticeSeen?.Invoke();
        }
    }

    // ------- staff package

    /// <summary>
    /// Reads what goes into the zip and shows it; nothing is written yet.
    /// </summary>
    private async Task PrepareAsync()
    {
        TroubleshootContext context = _context();
        Diagnosis? diagnosis = _diagnosis;
        // Prepare is reachable only with a diagnosis, but the Documents folder is read again here
        // and may have gone since.
        if (diagnosis is null || context.DocumentsFolder is null)
        {
            return;
        }

        // The crash file and the launcher log are reread when the zip is prepared, off the UI
        // thread, so the preview lists the files as they are now.
        StaffPackPlan plan = StaffPack.Plan(await Task.Run(() => new StaffPackInput(
            GameLogText: _logText,
            LastCrash: GameCrashFile.ReadLastIn(context.DocumentsFolder),
            LauncherLogText: StaffPack.ReadLauncherLog(_services.Paths.LogFolder),
            LauncherVersion: context.LauncherVersion,
            Now: DateTimeOffset.Now,
            Diagnosis: diagnosis,
            Manifest: context.Manifest,
            UserName: Environment.UserName)));
        // Kept so Save writes exactly what the driver saw in the preview; nothing goes to disk
        // here.
        _plan = plan;

        PreviewFiles = [.. plan.Files.Select(file => Messages.TroubleshootFileLine(file.Name, file.Bytes))];
        Raise(nameof(PreviewFiles));
        Raise(nameof(PreviewResume));
        Message = null;
        IsPreviewOpen = true;
        // Enables Save now that a plan exists.
        CommandManager.InvalidateRequerySuggested();
    }

    /// <summary>
    /// What the driver got to read before deciding.
    /// </summary>
    public IReadOnlyList<string> PreviewFiles { get; private set; } = Array.Empty<string>();

    private void Save()
    {
        StaffPackPlan? plan = _plan;
        if (plan is null)
        {
            return;
        }

        TroubleshootContext context = _context();
        // The same time names the suggested file and goes into the zip.
        DateTimeOffset now = DateTimeOffset.Now;
        SaveFileDialog dialog = new()
        {
            Title = "Enregistrer le dossier pour le staff",
            FileName = StaffPack.SuggestedName(now),
            Filter = "Zip|*.zip",
            InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
        };

        if (dialog.ShowDialog() != true)
        {
            return;
        }

        // The chosen path is checked against the game install and its Documents folder; when it is
        // refused, nothing is written and the preview stays open.
        if (!StaffPack.IsSafeSaveLocation(dialog.FileName, context.DocumentsFolder, context.GameInstallFolder))
        {
            Message = "Choisis un autre dossier : le lanceur n'écrit pas dans le jeu ni dans ses Documents.";
            return;
        }

        try
        {
            // FileMode.Create overwrites a file the driver chose to replace, and the stream is
            // closed before the result is reported.
            using (FileStream stream = new(dialog.FileName, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                StaffPack.WriteZip(stream, plan, now);
            }

            _services.Log.Info($"Staff zip saved ({plan.Files.Count} file(s)).");
            Message = Messages.TroubleshootSaved(dialog.FileName);
            IsPreviewOpen = false;
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            _services.Log.Error("Staff zip could not be saved", exception);
            Message = Messages.TroubleshootSaveFailed(exception.Message);
        }
    }
}
