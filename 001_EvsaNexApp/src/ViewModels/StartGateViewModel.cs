using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using EvsaNex.App.Mvvm;
using EvsaNex.Core.Community;
using EvsaNex.Core.Tutorial;

namespace EvsaNex.App.ViewModels;

/// <summary>
/// The guide the Start page carries until access is ready: one sentence per
/// step, a button on the step the player is on, and the label of the step once
/// it is behind them.
/// </summary>
public sealed class StartGateViewModel : ObservableObject
{
    /// <summary>How often access is re-checked while the gate is open.</summary>
    public static readonly TimeSpan RecheckEvery = TimeSpan.FromMinutes(15);

    private readonly CommunityViewModel _community;
    private readonly AccessViewModel    _access;
    private readonly Func<TutorialLanguage> _language;
    private readonly Func<string>       _steamName;
    private readonly bool               _enabled;
    private readonly DispatcherTimer    _tick = new() { Interval = TimeSpan.FromSeconds(1) };

    private DateTimeOffset? _checkingSince;
    /// <summary>
    /// Starting at construction means the first periodic re-check comes at least fifteen minutes
    /// after launch.
    /// </summary>
    private DateTimeOffset  _lastRecheck = DateTimeOffset.UtcNow;

    private StartGate _gate = new(StartGateState.Open, null, false, false, false, false);

    // A screenshot names the state it wants; while one is shown, it decides
    // what the gate shows instead of the observed facts.
    private StartGateFacts? _sample;
    private string? _sampleKind;

    public StartGateViewModel(
        CommunityViewModel community, AccessViewModel access,
        Func<TutorialLanguage> language, Func<string> steamName, bool enabled)
    {
        _community = community;
        _access    = access;
        _language  = language;
        _steamName = steamName;
        _enabled   = enabled;

        _community.PropertyChanged += OnChanged;
        _access.PropertyChanged    += OnChanged;
        _tick.Tick += (_, _) => OnTick();
        // A disabled guide never ticks, so it never re-checks access.
        if (enabled) _tick.Start();
        Evaluate();
    }

    /// <summary>
    /// Raised when the guide appears or disappears, so the window can gate the
    /// buttons the guide stands in front of.
    /// </summary>
    public event Action? BlocksChanged;

    public StartGate Gate => _gate;

    /// <summary>Gates the main window's buttons, not only the guide's own.</summary>
    public bool Blocks => _gate.Blocks;

    /// <summary>False while the player is filling in the form that erases their access.</summary>
    public bool IsShown => Blocks && !_community.IsEraseOpen;
    public bool IsChecking => _gate.State == StartGateState.Checking;
    public bool IsSteamStep => _gate is { State: StartGateState.Blocked, Step: StartGateStep.Steam };
    public bool IsDiscordStep => _gate is { State: StartGateState.Blocked, Step: StartGateStep.Discord };
    public bool IsTermsStep => _gate is { State: StartGateState.Blocked, Step: StartGateStep.Terms };

    /// <summary>
    /// Whether the player must sign in again; a sample decides it by its kind.
    /// </summary>
    public bool IsReconnect
        => _sample is not null
            ? _sampleKind == "reconnect"
            : _community.NeedsSignIn;

    /// <summary>
    /// Whether the player has gone through Steam yet, which is what the widget
    /// must be sure of before the account fields and the erase form are offered.
    /// </summary>
    public bool CanManageAccount => _gate.SteamDone;

    /// <summary>
    /// The Start page's notices for when the server cannot be reached or the
    /// launcher must be updated.
    /// </summary>
    public bool ShowsOfflineNotice => _gate.State == StartGateState.OpenOffline;
    public bool ShowsUpdateNotice  => _gate.State == StartGateState.OpenNeedsUpdate;

    /// <summary>Which of the Start page's two notices stands there, if any.</summary>
    public string? HomeNotice
        => ShowsOfflineNotice ? Labels.OfflineNotice
         : ShowsUpdateNotice  ? Labels.NeedsUpdateNotice
         : null;

    public StartGateLabels Labels => StartGateTexts.Labels(_language());

    public IReadOnlyList<StartGateRow> Rows
        => StartGateTexts.Rows(_gate, _language(), IsReconnect, _steamName(), _access.TermsVersion);

    /// <summary>The step the player is meeting, if any.</summary>
    public StartGateRow? Current => Rows.FirstOrDefault(row => row.IsCurrent);

    /// <summary>"Étape 2 sur 3" for the step met now. Nothing once the gate is open.</summary>
    public string ProgressText => Current is { } row
        ? StartGateTexts.Progress(row.Number, _language())
        : string.Empty;

    /// <summary>The words follow the player's chosen language while the app stays open.</summary>
    public void LanguageChanged() => Raise(string.Empty);

    /// <summary>
    /// Shows the gate in one state without touching the server, which is what
    /// the screenshots of the guide are taken from.
    /// </summary>
    public void ShowSample(string kind)
    {
        // The kind is kept for IsReconnect, which reads it instead of the community state while a
        // sample is shown.
        _sampleKind = kind;
        AccessView? access = kind switch
        {
            "discord" => SampleView(linked: false, accepted: 0),
            "terms"   => SampleView(linked: true,  accepted: 0),
            "changed" => SampleView(linked: true,  accepted: 2), // current is 3
            _         => null,
        };

        // Only the Discord and terms kinds feed a sample access view; the others leave the access
        // model as it was.
        if (access is { } sample)
        {
            _access.ShowForCapture(sample,
                code: kind == "discord" ? new DiscordLinkCode("OD-EXEMP-LE234", DateTimeOffset.Now.AddMinutes(10)) : null,
                termsOpen: kind == "terms" || kind == "changed");
        }

        _sample = kind switch
        {
            "steam"    => new StartGateFacts(true, false, true, null, false, TimeSpan.Zero, false),
            "checking" => new StartGateFacts(true, true, true, null, false, TimeSpan.Zero, false),
            "offline"  => new StartGateFacts(true, false, false, null, false, TimeSpan.Zero, false),
            _          => access is null
                ? new StartGateFacts(true, false, true, null, false, TimeSpan.Zero, false)
                : new StartGateFacts(true, true, true, access, false, TimeSpan.Zero, false),
        };
        Evaluate();
    }

    /// <summary>
    /// Terms version 3 matches the current version passed to StartGate.Evaluate, so an accepted
    /// version of 2 shows changed terms and 0 shows terms never accepted.
    /// </summary>
    private static AccessView SampleView(bool linked, int accepted) => new(
        Allowed: false,
        Reason: linked ? "access_terms_required" : "access_discord_required",
        Steam: new("exemple", "Camionneur Démo"),
        Discord: new(Linked: linked, RoleOk: linked,
            CheckedAt: linked ? DateTimeOffset.UtcNow : null,
            Fresh: linked),
        Terms: new(Required: 3, Accepted: accepted, AcceptedAt: null),
        PublicDownloads: false);

    private void OnChanged(object? sender, PropertyChangedEventArgs changed)
    {
        // The code's lines follow any change of access.
        if (sender == _access)
        {
            Raise(nameof(CodeLine));
            Raise(nameof(CodeExpiry));
        }

        // An empty or null name means all properties changed, so it counts as a relevant change
        // too.
        if (changed.PropertyName is nameof(_community.IsConnected) or nameof(_community.NeedsSignIn)
                                  or nameof(_community.IsEraseOpen) or nameof(_community.ApiReachable)
                                  or nameof(_community.SignInOutage) or nameof(_community.HasApi)
                                  or "" or null ||
            sender == _access)
            Evaluate();
    }

    public string? CodeLine => _access.Code is { } code
        ? StartGateTexts.CodeLine(code.Code, _language())
        : null;

    /// <summary>How the code is entered.</summary>
    public string CodeSteps => StartGateTexts.CodeSteps(_language());

    public string? CodeExpiry => _access.Code is { } code
        ? StartGateTexts.CodeExpiry(code.ExpiresAt, _language())
        : null;

    /// <summary>The code this card shows is no longer valid.</summary>
    public string CodeStale => StartGateTexts.CodeStale(_language());

    /// <summary>
    /// Re-evaluates while the gate is checking, and refreshes access every
    /// <see cref="RecheckEvery"/> while the gate is open.
    /// </summary>
    private void OnTick()
    {
        // While checking, each one-second tick re-evaluates so CheckingFor advances even when no
        // property changes.
        if (_gate.State == StartGateState.Checking) Evaluate();
        // Re-checks run only while the gate is open and the player is connected; the timestamp is
        // set before the refresh starts so a slow answer cannot trigger a second one on the next
        // tick.
        if (!_gate.Blocks && _community.IsConnected && DateTimeOffset.UtcNow - _lastRecheck >= RecheckEvery)
        {
            _lastRecheck = DateTimeOffset.UtcNow;
            _ = _access.RefreshAsync();
        }
    }

    private void Evaluate()
    {
        // A sample always wins over observed facts; when the guide is disabled the facts report no
        // API, no connection and unknown reachability, so the gate never reacts to the live
        // session.
        var facts = _sample ?? (_enabled ? Observed() : new StartGateFacts(false, false, null, null, false, TimeSpan.Zero, false));

        StartGateFacts Observed()
        {
            bool connected = _community.IsConnected;
            // Resolving means signed in but with neither a view nor a failed answer yet; a failed
            // answer counts as settled so the gate stops waiting on it.
            bool resolving = connected && _access.View is null && !_access.LastAnswerFailed;
            // The checking clock starts at the first evaluation that finds access unresolved and
            // keeps that start until the answer arrives or fails, so CheckingFor grows across ticks
            // instead of resetting each time.
            _checkingSince = resolving
                ? _checkingSince ?? DateTimeOffset.UtcNow
                : null;
            return new StartGateFacts(_community.HasApi, connected, _community.ApiReachable,
                _access.View, AccessFailed: _access.LastAnswerFailed,
                CheckingFor: _checkingSince is { } since ? DateTimeOffset.UtcNow - since : TimeSpan.Zero,
                SignInOutage: _community.SignInOutage);
        }

        var gate = StartGate.Evaluate(facts, 3);
        bool wasBlocking = _gate.Blocks;
        // An unchanged gate still raises IsShown, because the erase form can open or close without
        // moving the gate itself.
        if (gate == _gate) { Raise(nameof(IsShown)); return; }

        _gate = gate;
        // The wait before the next re-check starts when the gate opens.
        if (!gate.Blocks && wasBlocking && !_access.LastAnswerFailed)
            _lastRecheck = DateTimeOffset.UtcNow;
        // An empty name tells bindings that every property may have changed, since most of them
        // derive from the gate.
        Raise(string.Empty);
        // Commands on the main window depend on Blocks, so their CanExecute is asked again.
        CommandManager.InvalidateRequerySuggested();
        // The window is told only when blocking flips, not on every step change inside the guide.
        if (gate.Blocks != wasBlocking) BlocksChanged?.Invoke();
    }
}
