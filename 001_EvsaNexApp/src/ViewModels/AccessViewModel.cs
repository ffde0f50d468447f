/*
 * Tracks the signed-in player's member access as reported by the community server, turns it into
 * the panel's checklist, commands and messages, and supplies bearer headers for members-only
 * downloads. RefreshAsync and the command handlers each obtain an AccessView and pass it to Apply.
 * Apply stores the view, drops the link code once Discord is linked, empties the grant cache when
 * access is not allowed, reschedules the polling timer and raises change notifications. Grants are
 * cached by lowercase SHA-256 and reused while more than two minutes of validity remain. After
 * ShowForCapture, RefreshAsync returns at once, so the shown state stays fixed.
 */
using System.Net.Http;
using System.Net.Http.Headers;

using EvsaNex.App.Mvvm;
using EvsaNex.Core.Community;
using EvsaNex.Core.Localization;
using EvsaNex.Core.Manifest;

using System.Windows.Input;
using System.Windows.Threading;

namespace EvsaNex.App.ViewModels;

/// <summary>
/// Where the player stands with the community's member access (ADR-0012): the checklist of what is still
/// missing, the Discord link code, the conditions of use, and the grants that let members-only files be downloaded.
/// </summary>
public sealed class AccessViewModel : ObservableObject
{
    /// <summary>
    /// Polling interval used only while an update is waiting for access and no link code is
    /// pending.
    /// </summary>
    private static readonly TimeSpan RefreshWhileLocked = TimeSpan.FromMinutes(2);
    /// <summary>
    /// Faster polling used while a link code is held and the view still shows Discord unlinked, so
    /// the panel notices the link soon after the code is used.
    /// </summary>
    private static readonly TimeSpan RefreshWhileLinking = TimeSpan.FromSeconds(15);
    /// <summary>
    /// A cached grant is reused only if it expires more than this far ahead: a grant with 90
    /// seconds left is fetched again, one with 5 minutes left is reused.
    /// </summary>
    private static readonly TimeSpan GrantMargin = TimeSpan.FromMinutes(2);

    private readonly LauncherServices _services;
    private readonly CommunityViewModel _community;
    private readonly Func<CommunityManifest?> _manifest;
    private readonly Action _signIn;
    private readonly DispatcherTimer _timer = new();
    /// <summary>
    /// Keyed by the lowercase hash with ordinal comparison, so every lookup lowercases first; one
    /// grant per hash, and a read also checks that the served name matches.
    /// </summary>
    private readonly Dictionary<string, AccessGrant> _grants = new(StringComparer.Ordinal);

    private AccessView? _view;
    private bool _isOffline;
    private bool _isBusy;
    private bool _isTermsOpen;
    private bool _sixteen;
    private bool _waitsForUpdate;
    private DiscordLinkCode? _code;
    private string? _message;
    /// <summary>
    /// Set only by ShowForCapture and never cleared; it also lets the link and terms commands run
    /// without a connection.
    /// </summary>
    private bool _isCapture;

    public AccessViewModel(LauncherServices services, CommunityViewModel community, Func<CommunityManifest?> manifest, Action signIn)
    {
        _services = services;
        _community = community;
        _manifest = manifest;
        _signIn = signIn;

        SignInCommand = new RelayCommand(() => _signIn(), () => !_community.IsConnected);
        // The last check is also true when no view is loaded yet, so linking can start before the
        // first answer arrives.
        LinkDiscordCommand = new RelayCommand(() => RunAsync(LinkDiscordAsync), () => !IsBusy && (_community.IsConnected || _isCapture) && _view?.Discord.Linked != true);
        CopyCodeCommand = new RelayCommand(
            () => Message = _code is { } held && _services.Shell.CopyText(held.Code)
                ? "Code copié : colle-le dans la Halte des routiers (bouton « Lier mon compte Overdrive » ou /lier)."
                : "Le presse-papiers est occupé. Réessaie.",
            () => _code is not null);
        JoinDiscordCommand = new RelayCommand(() => _services.Shell.Open(_manifest()!.Discord!.AbsoluteUri), () => _manifest()?.Discord is not null);
        OpenTermsCommand = new RelayCommand(() => IsTermsOpen = true, () => _community.IsConnected || _isCapture);
        CloseTermsCommand = new RelayCommand(() => IsTermsOpen = false);
        AcceptTermsCommand = new RelayCommand(() => RunAsync(AcceptTermsAsync), () => !IsBusy && SixteenConfirmed && _view is not null);
        OpenFullTermsCommand = new RelayCommand(() => _services.Shell.Open(TermsPage!.AbsoluteUri), () => TermsPage is not null);
        CheckAgainCommand = new RelayCommand(() => RunAsync(() => RefreshAsync()), () => !IsBusy && _community.IsConnected);
        UnlinkDiscordCommand = new RelayCommand(() => RunAsync(UnlinkDiscordAsync), () => !IsBusy && _view?.Discord.Linked == true);
        // With no view the lifted comparison is false, so the command stays disabled.
        WithdrawTermsCommand = new RelayCommand(() => RunAsync(WithdrawTermsAsync), () => !IsBusy && _view?.Terms.Accepted > 0);

        // Each tick starts a refresh without awaiting it; ScheduleRefresh decides whether the
        // timer runs and how often.
        _timer.Tick += (_, _) => RefreshAsync();
    }

    /// <summary>
    /// Raised from Apply only when Allowed or Reason differs from the previous view.
    /// </summary>
    public event Action? Changed;
    /// <summary>
    /// Raised after every Apply, whether or not anything changed.
    /// </summary>
    public event Action? Applied;

    public ICommand SignInCommand { get; }
    public ICommand LinkDiscordCommand { get; }
    public ICommand CopyCodeCommand { get; }
    public ICommand JoinDiscordCommand { get; }
    public ICommand OpenTermsCommand { get; }
    public ICommand CloseTermsCommand { get; }
    public ICommand AcceptTermsCommand { get; }
    public ICommand OpenFullTermsCommand { get; }
    public ICommand CheckAgainCommand { get; }
    public ICommand UnlinkDiscordCommand { get; }
    public ICommand WithdrawTermsCommand { get; }

    /// <summary>
    /// True when any mod, top-level or in any mod set, is members-only for the manifest's API URL;
    /// false when there is no manifest.
    /// </summary>
    public bool IsRelevant => _manifest() is { } manifest
        && manifest.Mods.Concat(manifest.ModSets.SelectMany(set => set.Mods)).Any(mod => ModAccess.IsMembersOnly(mod, manifest.ApiUrl, null));

    public AccessChecklist Checklist => AccessChecklist.For(_view, _community.IsConnected, _isOffline);

    /// <summary>
    /// Requires a live connection as well, so a view kept from before a sign-out never reads as
    /// allowed.
    /// </summary>
    public bool IsAllowed => _community.IsConnected && _view?.Allowed == true;

    public bool IsVisible => IsRelevant && !IsAllowed;

    public string Title => !IsAllowed ? "Accès membre" : "Accès membre actif";

    public string Headline => Checklist.Headline;

    public string Hint => Message ?? Checklist.Hint;

    public string NoSupportLine =>
        "Sans accès membre, pas de mise à jour d'Overdrive, et pas de soutien pour une version qui n'est pas à jour.";

    public IReadOnlyList<AccessStepRow> Steps
    {
        get
        {
            // The checklist is rebuilt on each read, and its steps are copied into fresh rows
            // every time.
            List<AccessStepRow> rows = [];
            rows.AddRange(Checklist.Steps.Select(step => new AccessStepRow(step.Kind, step.Label, step.Done, step.Hint)));
            return rows;
        }
    }

    public bool NeedsSignIn => !_community.IsConnected;

    public bool NeedsDiscordLink => (_community.IsConnected || _isCapture) && _view?.Discord is { Linked: false };

    public bool NeedsRole
    {
        get
        {
            AccessDiscordView? discord = _view?.Discord;
            // Linked but still blocked: the role is missing or the server no longer holds it as
            // fresh.
            return discord is { Linked: true } && (!discord.RoleOk || !discord.Fresh);
        }
    }

    /// <summary>
    /// Required 3 with Accepted 2 gives true; Accepted 0 also gives true even when Required is 0.
    /// </summary>
    public bool NeedsTerms => _view is not null && (_view.Terms.Accepted < _view.Terms.Required || _view.Terms.Accepted == 0);

    /// <summary>
    /// Also requires NeedsDiscordLink, so a code still held once the view shows a link does not
    /// count.
    /// </summary>
    public bool HasDiscordCode => _code is not null && NeedsDiscordLink;

    /// <summary>The code the player needs in hand to link their Discord account.</summary>
    public DiscordLinkCode? Code => _code;

    public string? DiscordCodeLine => _code is { } held ? Messages.DiscordCodeLine(held.Code) : null;

    public string? DiscordCodeExpiry => _code is { } held ? Messages.DiscordCodeExpires(held.ExpiresAt, 10) : null;

    public bool IsTermsOpen
    {
        get => _isTermsOpen;
        set
        {
            // Set reports true only on a real change; closing the terms clears the age checkbox,
            // so each reopening needs a new confirmation.
            if (Set(ref _isTermsOpen, value) && !value)
            {
                SixteenConfirmed = false;
            }
        }
    }

    /// <summary>The conditions shown in the launcher itself (ADR-0012).</summary>
    public string TermsText => Messages.AccessTermsText;

    /// <summary>
    /// Without a view this falls back to 3, the version AcceptTermsAsync sends; a server requiring
    /// 4 makes TermsTooNew true and stops acceptance before any call.
    /// </summary>
    public int TermsVersion => _view is not null ? _view.Terms.Required : 3;

    public bool TermsTooNew => TermsVersion > 3;

    /// <summary>The sworn age, in words matching the checkbox.</summary>
    public string SixteenLine => Messages.AccessSixteen(3);

    public Uri? TermsPage => Messages.AccessTermsPage(_manifest()?.Website);

    public bool SixteenConfirmed
    {
        get => _sixteen;
        set
        {
            if (Set(ref _sixteen, value))
            {
                // Re-evaluates AcceptTermsCommand, whose CanExecute reads this value.
                CommandManager.InvalidateRequerySuggested();
            }
        }
    }

    public bool IsBusy
    {
        get => _isBusy;
        private set
        {
            if (Set(ref _isBusy, value))
            {
                CommandManager.InvalidateRequerySuggested();
            }
        }
    }

    public string? Message
    {
        get => _message;
        private set
        {
            if (Set(ref _message, value))
            {
                // Hint prefers Message, so it changes whenever Message does.
                Raise(nameof(Hint));
            }
        }
    }

    public AccessView? View => _view;

    /// <summary>
    /// Set after an answer that is neither OK nor signed-out; the next Apply clears it.
    /// </summary>
    public bool LastAnswerFailed => _isOffline;

    /// <summary>
    /// Shows a fixed state for a capture: polling stops and nothing is asked of the community.
    /// </summary>
    public void ShowForCapture(AccessView view, DiscordLinkCode? code, bool termsOpen)
    {
        _isCapture = true;
        // Stops polling so later ticks cannot replace the fixed view.
        _timer.Stop();
        _view = view;
        _code = code;
        // Writes the field directly, so the setter does not clear the age checkbox.
        _isTermsOpen = termsOpen;
        RaiseAll();
    }

    /// <summary>Whether the panel is relevant depends on the manifest too.</summary>
    public void ManifestChanged() => RaiseAll();

    /// <summary>While an update waits for access, the state is reread every couple of minutes (ADR-0012).</summary>
    public void WaitsForUpdate(bool waits)
    {
        _waitsForUpdate = waits;
        // The timer only runs when the other conditions in ScheduleRefresh also allow it.
        ScheduleRefresh();
    }

    public async Task RefreshAsync()
    {
        if (_isCapture)
        {
            return;
        }

        if (!_community.IsConnected)
        {
            // Applying no view also empties the grant cache and stops the timer.
            Apply(null, offline: false);
            return;
        }

        CommunityResponse<AccessView> answer = await _community.GetAccessAsync();

        if (answer.IsOk)
        {
            Apply(answer.Value, offline: false);
        }
        else if (answer.Outcome == CommunityOutcome.SignedOut)
        {
            Apply(null, offline: false);
        }
        else
        {
            // A failed answer keeps the last view and the cached grants and only flags the state
            // as offline; the timer is left as it was.
            _isOffline = true;
            RaiseAll();
        }
    }

    /// <summary>Forget everything that belongs to a connected player: called when they sign out.</summary>
    public void Reset()
    {
        // Clears the code and grants before Apply, then closes the terms through the setter so the
        // checkbox resets too.
        _code = null;
        _grants.Clear();
        Message = null;
        IsTermsOpen = false;
        Apply(null, offline: false);
        RefreshAsync();
    }

    /// <summary>The exclusive header for a filelist entry, or the reason it cannot be asked for.</summary>
    public async Task<(AuthenticationHeaderValue? Grant, string? Refusal)> GrantForAsync(ModEntry mod, CancellationToken cancellation)
    {
        string? name = ModAccess.WebName(mod);

        // Without a served name or a hash there is nothing to request, so a refusal is returned
        // without calling the server.
        if (name is not { } servedName || mod.Sha256 is not { } sha)
        {
            return (null, "Le serveur de la communauté ne répond pas : on vérifiera ton accès dès qu'il revient.");
        }

        // Lowercased to match the cache keys and the hashes compared in the grant answer.
        sha = sha.ToLowerInvariant();

        if (!_community.IsConnected)
        {
            return (null, "Connecte-toi avec Steam pour recevoir les mises à jour d'Overdrive.");
        }

        // Cache hit: same served name and more than GrantMargin left before expiry.
        if (_grants.TryGetValue(sha, out AccessGrant? held) && held.Name == name && held.ExpiresAt - DateTimeOffset.UtcNow > GrantMargin)
        {
            return (Bearer(held), null);
        }

        // Asks for exactly this file; the answer is searched for a grant matching both the hash
        // and the name.
        CommunityResponse<AccessGrants> answer = await _community.GetAccessGrantsAsync([new AccessGrantFile(name, sha)], cancellation);

        if (answer.IsOk && answer.Value.Grants.FirstOrDefault(grant => grant.Sha256 == sha && grant.Name == name) is { } grant)
        {
            _grants[sha] = grant;
            return (Bearer(grant), null);
        }

        _services.Log.Info($"Access: no grant for {name} ({answer.ErrorCode ?? answer.Outcome.ToString()}).");

        // After a sign-out or refusal the access state is reread, and that Apply may empty the
        // grant cache.
        if (answer.Outcome is CommunityOutcome.SignedOut or CommunityOutcome.Refused)
        {
            await RefreshAsync();
        }

        // The terms version passed here reflects the view just reread.
        string refusal = answer.Outcome == CommunityOutcome.SignedOut
            ? "Connecte-toi avec Steam pour recevoir les mises à jour d'Overdrive."
            : Messages.AccessRefusal(answer.ErrorCode, TermsVersion);

        return (null, refusal);
    }

    /// <summary>
    /// A proxy header for a community file, by its served name, or none where there is nothing to ask for.
    /// The cache layer asks for itself (ADR-0012): a player with update check off, or a dependency nobody fetched
    /// in this session, must still get their file once their right is established.
    /// A held grant is reused unless a renewal is asked for.
    /// </summary>
    public async Task<AuthenticationHeaderValue?> GrantForFileAsync(string name, string sha256, bool renew, CancellationToken cancellation)
    {
        string sha = sha256.ToLowerInvariant();

        // An invalid name or hash, or no connection, yields no header and no server call.
        if (!ModAccess.IsServedName(name) || !ModAccess.IsSha256(sha) || !_community.IsConnected)
        {
            return null;
        }

        if (renew)
        {
            // A renewal discards the held grant so the server is always asked again.
            _grants.Remove(sha);
        }
        else if (_grants.TryGetValue(sha, out AccessGrant? held) && held.Name == name && held.ExpiresAt - DateTimeOffset.UtcNow > GrantMargin)
        {
            return Bearer(held);
        }

        CommunityResponse<AccessGrants> answer = await _community.GetAccessGrantsAsync([new AccessGrantFile(name, sha)], cancellation);

        if (answer.IsOk && answer.Value.Grants.FirstOrDefault(grant => grant.Sha256 == sha && grant.Name == name) is { } grant)
        {
            _grants[sha] = grant;
            return Bearer(grant);
        }

        _services.Log.Info($"Access: no grant for {name} ({answer.ErrorCode ?? answer.Outcome.ToString()}).");

        // Unlike GrantForAsync, a miss here neither rereads access nor explains the refusal.
        return null;
    }

    /// <summary>The download said no: the grant leaves the cache, the right is reread, the refusal says why.</summary>
    public async Task<string> DownloadRefusedAsync(ModEntry mod, string? code)
    {
        if (mod.Sha256 is { } sha)
        {
            // Removed under the same lowercase key the cache uses.
            _grants.Remove(sha.ToLowerInvariant());
        }

        // Rereading first means the refusal is built with the current required terms version.
        await RefreshAsync();

        return Messages.AccessRefusal(code, TermsVersion);
    }

    private static AuthenticationHeaderValue Bearer(AccessGrant grant) => new("Bearer", grant.Token);

    private async Task LinkDiscordAsync()
    {
        CommunityResponse<DiscordLinkCode> answer = await _community.GetAccessDiscordCodeAsync();

        if (answer.IsOk)
        {
            // The new code replaces any old one; ScheduleRefresh then switches to the faster
            // interval when the view shows Discord unlinked.
            _code = answer.Value;
            Message = null;
            ScheduleRefresh();
            RaiseAll();
            return;
        }

        Message = Messages.AccessRefusal(answer.ErrorCode, TermsVersion);
    }

    private async Task AcceptTermsAsync()
    {
        if (TermsTooNew)
        {
            Message = "De nouvelles conditions demandent la dernière version du lanceur : mets-le à jour, puis accepte-les.";
            return;
        }

        // Sends version 3 together with the age checkbox value.
        CommunityResponse<AccessView> answer = await _community.SetAccessTermsAsync(3, SixteenConfirmed);

        if (answer.IsOk)
        {
            // Closing through the setter also clears the age checkbox.
            IsTermsOpen = false;
            Message = null;
            Apply(answer.Value, offline: false);
            _services.Log.Info($"Access: Terms version {3} accepted.");
            return;
        }

        Message = Messages.AccessRefusal(answer.ErrorCode, TermsVersion);
    }

    private async Task UnlinkDiscordAsync()
    {
        CommunityResponse<AccessView> answer = await _community.UnlinkAccessDiscordAsync();

        if (answer.IsOk)
        {
            // Cleared so a code from before the unlink is not shown again.
            _code = null;
            Apply(answer.Value, offline: false);
            Message = "Ton Discord est délié. Tes mods installés marchent encore, mais tu ne recevras plus les nouvelles versions tant que tu ne le lies pas de nouveau.";
            return;
        }

        Message = Messages.AccessRefusal(answer.ErrorCode, TermsVersion);
    }

    private async Task WithdrawTermsAsync()
    {
        // Version 0 with no age confirmation withdraws the acceptance.
        CommunityResponse<AccessView> answer = await _community.SetAccessTermsAsync(0, false);

        if (answer.IsOk)
        {
            Apply(answer.Value, offline: false);
            Message = "Ton accord est retiré. Tes mods installés marchent encore, mais tu ne recevras plus les nouvelles versions.";
            return;
        }

        Message = Messages.AccessRefusal(answer.ErrorCode, TermsVersion);
    }

    private void Apply(AccessView? view, bool offline)
    {
        bool wasAllowed = _view?.Allowed == true;
        // Null to null counts as unchanged, but moving from no view to a view with Allowed false
        // counts as a change, since null differs from false.
        bool changed = view?.Allowed != _view?.Allowed || view?.Reason != _view?.Reason;
        _view = view;
        _isOffline = offline;

        if (view?.Discord is { Linked: true })
        {
            // Once the view shows a link, the code is no longer needed.
            _code = null;
        }

        if (view is null || !view.Allowed)
        {
            // Grants are only kept while the server says access is allowed.
            _grants.Clear();
        }

        ScheduleRefresh();
        RaiseAll();

        if (changed)
        {
            Changed?.Invoke();
        }

        Applied?.Invoke();
    }

    private void ScheduleRefresh()
    {
        // Cases are tried in order: not connected or allowed stops polling; a pending link code
        // uses 15 seconds; a waiting update uses 2 minutes; anything else stops the timer.
        TimeSpan? interval = (_community.IsConnected, IsAllowed, HasDiscordCode) switch
        {
            (false, _, _) => null,
            (_, true, _) => null,
            (_, _, true) => RefreshWhileLinking,
            _ when _waitsForUpdate => RefreshWhileLocked,
            _ => null,
        };

        if (interval is { } every)
        {
            _timer.Interval = every;
            _timer.Start();
        }
        else
        {
            _timer.Stop();
        }
    }

    /// <summary>
    /// Only one action runs at a time: a call while IsBusy is set is ignored, and finally always
    /// clears the flag.
    /// </summary>
    private async void RunAsync(Func<Task> action)
    {
        if (IsBusy)
        {
            return;
        }

        IsBusy = true;

        try
        {
            await action();
        }
        catch (Exception exception) when (exception is HttpRequestException or TaskCanceledException or InvalidOperationException)
        {
            // Only the exception type is logged; the player sees the generic server-unreachable
            // message.
            _services.Log.Error("Access: " + exception.GetType().Name, null);
            Message = "Le serveur de la communauté ne répond pas : on vérifiera ton accès dès qu'il revient.";
        }
        finally
        {
            IsBusy = false;
        }
    }

    private void RaiseAll()
    {
        // An empty property name tells bindings that every property may have changed.
        Raise(string.Empty);
        CommandManager.InvalidateRequerySuggested();
    }
}
