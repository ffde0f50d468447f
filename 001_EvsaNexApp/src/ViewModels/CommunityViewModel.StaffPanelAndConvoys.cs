/*
 * Runs the staff panel of the community view model. Opening the panel picks a section from the
 * viewer's rights and launch options, then loads that section's data through the community API
 * client. Streamer sign-ups become cards whose buttons open a decision draft; a sent decision
 * reloads the list. Convoys become rows, upcoming first, whose actions open one shared editor or a
 * cancel draft, and most action commands stay disabled while a StaffDraft or ConvoyEditor is open.
 * Every failure goes through ExplainStaff into StaffMessage or the open draft's Error, and sample
 * mode fills sections from sample data instead of the client.
 */
using System.Collections.ObjectModel;
using System.Net;
using System.Windows.Input;
using EvsaNex.App.Mvvm;
using EvsaNex.Core.Community;
using EvsaNex.Core.Localization;

namespace EvsaNex.App.ViewModels;

public sealed partial class CommunityViewModel : ObservableObject
{
    public string StaffLead => "Les inscriptions faites sur le site. Chaque décision demande une raison : elle reste dans le journal de modération, et un refus l'envoie au streamer.";
    public string StaffEmptyText => "Aucune inscription à traiter pour le moment.";

    public StaffSection StaffSection
    {
        get => _staffSection;
        private set
        {
            // The section flags, loading text and empty state are all computed from StaffSection,
            // so each must be raised here or the view keeps showing the previous section's values.
            if (Set(ref _staffSection, value))
            {
                Raise(nameof(IsConvoysSection));
                Raise(nameof(IsOffencesSection));
                Raise(nameof(IsStreamersSection));
                Raise(nameof(IsJournalSection));
                Raise(nameof(IsCompaniesSection));
                Raise(nameof(HasNoStaffCompanies));
                Raise(nameof(StaffLoadingText));
                Raise(nameof(IsStaffEmpty));
            }
        }
    }

    public bool IsConvoysSection => StaffSection == StaffSection.Convoys;
    public bool IsOffencesSection => StaffSection == StaffSection.Offences;
    public bool IsStreamersSection => StaffSection == StaffSection.Streamers;
    public bool IsJournalSection => StaffSection == StaffSection.Journal;

    /// <summary>Les titres de rubrique ne quittent pas le français classique du site.</summary>
    public string ConvoysSectionLabel => "Convois";
    public string OffencesSectionLabel => "Infractions";
    public string StreamersSectionLabel => "Streamers";
    public string JournalSectionLabel => "Journal du staff";

    /// <summary>
    /// Only Convoys, Offences and Companies have their own text, so Streamers and Journal both show
    /// the sign-ups loading text.
    /// </summary>
    public string StaffLoadingText => StaffSection switch
    {
        StaffSection.Convoys => "Chargement des convois…",
        StaffSection.Offences => "Chargement des statistiques…",
        StaffSection.Companies => Messages.StaffCompaniesLoading(UiEnglish),
        _ => "Chargement des inscriptions…",
    };

    public string StaffButtonText => "Staff";
    public string StaffCardTitle => "Espace du staff";
    public string StaffLevelLine => Messages.StaffLevelLine(Viewer);

    /// <summary>
    /// Each section needs IsStaff plus its own right string, and the four checks are independent,
    /// so a viewer with "audit.view" alone sees only the journal.
    /// </summary>
    public bool CanStaffConvoys => IsStaff && Viewer.Has("convoys.manage");

    public bool CanStaffOffences => IsStaff && Viewer.Has("stats.view");

    /// <summary>Les rubriques se montrent selon les droits : un droit ne rend pas les autres.</summary>
    public bool CanStaffStreamers => IsStaff && Viewer.Has("streamers.manage");
    public bool CanStaffJournal => IsStaff && Viewer.Has("audit.view");
    public ObservableCollection<StaffConvoyRow> StaffConvoys { get; } = [];
    public string StaffConvoysLead => "Le calendrier que le site, le Discord et le lanceur montrent. Les soirées habituelles s'ajoutent toutes seules (« à confirmer ») : confirme-les avec la ville de départ, ou annule-les. Un dorlavan ne débloque rien : un transport spécial reste un contrat normal.";
    public string StaffConvoyNewLabel => "Nouveau dorlavan";
    public string StaffConvoyPastTitle => "Derniers convois";
    public bool HasStaffConvoys => StaffConvoys.Count > 0;
    public StaffConvoyEditor? ConvoyEditor
    {
        get => _convoyEditor;
        private set
        {
            // Commands whose CanExecute reads ConvoyEditor (NewConvoyCommand and CanEditConvoy)
            // are re-queried here so they switch state as soon as the editor opens or closes.
            if (Set(ref _convoyEditor, value))
            {
                Raise(nameof(HasConvoyEditor));
                CommandManager.InvalidateRequerySuggested();
            }
        }
    }
    public bool HasConvoyEditor => ConvoyEditor is not null;

    /// <summary>Le calendrier qui sert aussi au site, au lanceur et à Discord : vide avant le
    /// premier chargement.</summary>
    public ConvoyCalendar? Convoys
    {
        get => _convoys;
        private set
        {
            // ConvoysUpdated fires only when Set reports a change, so listeners are not called
            // when the same calendar is assigned again.
            if (Set(ref _convoys, value))
            {
                ConvoysUpdated?.Invoke();
            }
        }
    }

    public event Action? ConvoysUpdated;
    public event Action<string>? DriverCardRequested;

    /// <summary>
    /// Each command is built on first access and reused afterwards, through its backing field.
    /// </summary>
    public ICommand OpenStaffCommand => _openStaffCommand ??= new RelayCommand(() => OpenStaffAsync(), () => IsStaff);
    /// <summary>
    /// Closing clears both the decision draft and the convoy editor, so reopening the panel never
    /// shows a half-finished form.
    /// </summary>
    public ICommand CloseStaffCommand => _closeStaffCommand ??= new RelayCommand(() => { StaffDraft = null; ConvoyEditor = null; IsStaffOpen = false; });
    /// <summary>
    /// Refresh stays disabled while a load is running, so two loads of the same section cannot
    /// overlap.
    /// </summary>
    public ICommand RefreshStaffCommand => _refreshStaffCommand ??= new RelayCommand(() => LoadStaffSectionAsync(), () => IsStaff && !IsStaffLoading);
    public ICommand ShowConvoysCommand => _showConvoysCommand ??= new RelayCommand(() => ShowSectionAsync(StaffSection.Convoys), () => CanStaffConvoys);
    public ICommand ShowOffencesCommand => _showOffencesCommand ??= new RelayCommand(() => ShowSectionAsync(StaffSection.Offences), () => CanStaffOffences);
    public ICommand ShowStreamersCommand => _showStreamersCommand ??= new RelayCommand(() => ShowSectionAsync(StaffSection.Streamers), () => CanStaffStreamers);
    public ICommand ShowJournalCommand => _showJournalCommand ??= new RelayCommand(() => ShowSectionAsync(StaffSection.Journal), () => CanStaffJournal);
    /// <summary>
    /// A null convoy makes the editor create a new entry rather than update an existing one.
    /// </summary>
    public ICommand NewConvoyCommand => _newConvoyCommand ??= new RelayCommand(() => OpenConvoyEditorAsync(null), () => CanStaffConvoys && ConvoyEditor is null);

    public async Task OpenStaffAsync()
    {
        IsStaffOpen = true;
        StaffMessage = null;
        // A StaffDecision launch option wins when the viewer may manage streamers; otherwise the
        // "staff-companies" overlay opens Companies when allowed; otherwise FirstSection decides.
        // For example, a viewer with only "streamers.manage" and no options ends on Streamers
        // through FirstSection.
        StaffSection = _services.Options.StaffDecision is not null && CanStaffStreamers
            ? StaffSection.Streamers
            : _services.Options.OpenOverlay == "staff-companies" && CanStaffCompanies
                ? StaffSection.Companies
                : FirstSection();
        await LoadStaffSectionAsync();

    }

    public async Task LoadStaffAsync()
    {
        // Sample mode never touches the client and fills the cards from sample data.
        if (_staffSample)
        {
            FillStaffStreamersSample();
            return;
        }

        CommunityApiClient? client = _client;
        // Without a client or the streamers right the cards are emptied rather than left from an
        // earlier viewer.
        if (client is null || !CanStaffStreamers)
        {
            Replace(StaffCards, []);
            RaiseStaff();
            return;
        }

        IsStaffLoading = true;
        try
        {
            var answer = await client.GetStaffStreamersAsync();
            if (answer.IsOk)
            {
                // The viewer is read once, so every card's actions are computed against the same
                // rights.
                StaffViewer viewer = Viewer;
                Replace(StaffCards, StaffStreamerRules.Ordered(answer.Value).Select(streamer => CardOf(streamer, viewer)));
            }
            else
            {
                // On failure the previous cards stay in place and only the message explains the
                // refusal.
                StaffMessage = ExplainStaff(answer.Outcome, answer.ErrorCode, answer.Status,
                    Messages.StaffRefusal);
            }
        }
        finally
        {
            // Clearing the loading flag in finally keeps Refresh usable even when the request
            // throws.
            IsStaffLoading = false;
            RaiseStaff();
        }

        // The launch capture runs only after the list has loaded, since it looks for its target
        // among StaffCards.
        OpenStaffCapture();
    }

    private StaffStreamerCard CardOf(StaffStreamer streamer, StaffViewer viewer)
    {
        // Each allowed or refused option becomes a button; a button can run only while its option
        // is enabled, the viewer is staff and no draft is open, and Approve and ApproveInGame
        // buttons are marked loud.
        var options = StaffStreamerRules.ActionsFor(streamer, viewer);
        var actions = options
            .Select(option => new StaffActionRow(
                Messages.StaffDecisionLabel(option.Decision),
                new RelayCommand(
                    () => BeginDecision(streamer, option.Decision),
                    () => option.Enabled && IsStaff && StaffDraft is null),
                option.Decision == StreamerDecision.Approve
                    || option.Decision == StreamerDecision.ApproveInGame))
            .ToList();
        // The card's note is the reason of the first disabled option, or null when every option is
        // enabled.
        return new StaffStreamerCard(streamer, actions, options.FirstOrDefault(option => !option.Enabled)?.Why);
    }

    private void BeginDecision(StaffStreamer streamer, StreamerDecision decision)
    {
        // Rules are checked again at click time with the current Viewer; a refusal is shown as the
        // panel message and no draft opens.
        string? cannot = StaffStreamerRules.WhyNot(streamer, Viewer);
        if (cannot is not null)
        {
            StaffMessage = cannot;
            return;
        }

        StaffMessage = null;
        // The draft sends itself through SendDecisionAsync and cancels by clearing StaffDraft,
        // which re-enables the card buttons.
        StaffDraft = new StaffDecisionDraft(
            streamer,
            decision,
            draft => SendDecisionAsync(draft),
            () => StaffDraft = null);
    }

    private async Task SendDecisionAsync(StaffDecisionDraft draft)
    {
        CommunityApiClient? client = _client;
        // Nothing is sent without a client, while the draft reports a Problem, or while the
        // StaffReason launch option is set.
        if (client is null || draft.Problem is not null || _services.Options.StaffReason is not null)
        {
            return;
        }

        draft.IsSending = true;
        draft.Error = null;
        try
        {
            // The reason sent is the draft's CleanReason, not the raw text the staff member typed.
            var answer = await client.DecideStreamerAsync(draft.Streamer.Id, draft.Decision, draft.CleanReason);
            if (answer.IsOk)
            {
                _services.Log.Info($"Staff decision {StaffStreamerRules.Route(draft.Decision)} on {draft.Streamer.Id}.");
                // The draft is dropped before the reload, and the success message is set after it
                // so it replaces any message the reload left.
                StaffDraft = null;
                await LoadStaffAsync();
                StaffMessage = Messages.StaffDecisionDone(draft.Decision, draft.Streamer.DisplayName);
            }
            else
            {
                _services.Log.Info($"Staff decision {StaffStreamerRules.Route(draft.Decision)} on {draft.Streamer.Id} refused: {answer.Outcome} {answer.ErrorCode}.");
                // A refusal stays inside the draft so the staff member can correct the reason and
                // send again.
                draft.Error = ExplainStaff(answer.Outcome, answer.ErrorCode, answer.Status,
                    Messages.StaffRefusal);
            }
        }
        finally
        {
            draft.IsSending = false;
            // IsSending and StaffDraft feed CanExecute checks, so commands are re-queried once
            // sending ends.
            CommandManager.InvalidateRequerySuggested();
        }
    }

    /// <summary>Les pannes sont les mêmes partout ; chaque rubrique parle de son métier.</summary>
    private static string ExplainStaff(CommunityOutcome outcome, string? code, HttpStatusCode? status,
        Func<string?, HttpStatusCode?, string>? refusal = null)
    {
        // Connection and session outcomes get shared text whatever the section; any other outcome
        // goes to the section's refusal formatter, or to StaffRefusal when none is given. For
        // example, TooFast always yields the busy message.
        return outcome switch
        {
            CommunityOutcome.ServerError or CommunityOutcome.Offline =>
                "Le serveur de la communauté ne répond pas pour l'instant. Ton Logbook continue sur ce PC.",
            CommunityOutcome.SignedOut =>
                "Reconnecte-toi avec Steam pour retrouver la communauté (classement, compagnie).",
            CommunityOutcome.TooFast =>
                "Le serveur de la communauté est occupé : réessaie dans une minute.",
            _ => (refusal ?? Messages.StaffRefusal)(code, status),
        };
    }

    private void OpenStaffCapture()
    {
        // The capture is one-shot: once _staffCaptureDone is set, later reloads never reopen a
        // draft from the launch options.
        StreamerDecision? wanted = _staffCaptureDone ? null : StaffStreamerRules.ParseDecision(_services.Options.StaffDecision);
        if (wanted is null)
        {
            return;
        }
        StaffViewer viewer = Viewer;
        // The target is the first card, in list order, whose wanted decision is currently enabled;
        // if none qualifies the capture stays pending for a later load.
        StaffStreamer? streamer = StaffCards.Select(card => card.Entry).FirstOrDefault(streamer =>
            StaffStreamerRules.ActionsFor(streamer, viewer).Any(option
                => option.Decision == wanted && option.Enabled));
        if (streamer is null)
        {
            return;
        }
        _staffCaptureDone = true;
        BeginDecision(streamer, wanted.Value);
        // A reason given at launch is copied into the new draft, which goes straight to its
        // confirmation step.
        if (_services.Options.StaffReason is { } motif && StaffDraft is { } draft)
        {
            draft.Reason = motif;
            draft.IsConfirming = true;
        }
    }

    /// <summary>La liste tombe après l'ouverture (compte Steam déjà connu) : la capture attend la réponse.</summary>
    private void OpenStaffWhenKnown()
    {
        // Runs on every RaiseStaff, but _staffCaptureOpened limits it to one opening, and only
        // after the account is known to be staff; the task is not awaited.
        if ((_services.Options.OpenOverlay == "staff"
             || _services.Options.OpenOverlay == "staff-companies")
            && IsStaff && !IsStaffOpen && !_staffCaptureOpened)
        {
            _staffCaptureOpened = true;
            _ = OpenStaffAsync();
        }
    }

    private void RaiseStaff()
    {
        Raise(nameof(IsStaff));
        Raise(nameof(HasStaffCards));
        Raise(nameof(IsStaffEmpty));
        RaiseDriverStaff();
        RaiseStaffCard();
        // When the viewer stops being staff the open panel and draft are closed.
        if (!IsStaff && IsStaffOpen)
        {
            StaffDraft = null;
            IsStaffOpen = false;
        }

        OpenStaffWhenKnown();
    }

    public async Task RefreshConvoysAsync(bool force = false)
    {
        CommunityApiClient? client = _client;
        // Without force the calendar is fetched at most once per ten minutes. For example, a call
        // four minutes after the last fetch returns at once; && binds before ||, so a missing
        // client always returns.
        if (client is null || !force && DateTimeOffset.UtcNow - _convoysAt < TimeSpan.FromMinutes(10))
        {
            return;
        }

        // The time is stamped before the request, so a failed fetch also waits out the ten
        // minutes.
        _convoysAt = DateTimeOffset.UtcNow;
        var answer = await client.GetConvoysAsync();
        if (answer.IsOk)
        {
            Convoys = answer.Value;
        }
    }

    /// <summary>
    /// Sample mode uses a fixed sample viewer; otherwise rights come from the signed-in account.
    /// </summary>
    private StaffViewer Viewer => _staffSample ? SampleViewer : StaffViewer.Of(Me);

    private StaffSection FirstSection()
    {
        // Sections are tried in the order of the panel's tabs: convoys, offences, streamers.
        if (CanStaffConvoys)
        {
            return StaffSection.Convoys;
        }

        if (CanStaffOffences)
        {
            return StaffSection.Offences;
        }

        if (CanStaffStreamers)
        {
            return StaffSection.Streamers;
        }

        // Companies is chosen only when the journal is not allowed; otherwise Journal is returned,
        // even for a viewer with none of the rights.
        return !CanStaffJournal && CanStaffCompanies ? StaffSection.Companies : StaffSection.Journal;
    }

    private async Task ShowSectionAsync(StaffSection section)
    {
        StaffSection = section;
        StaffMessage = null;
        await LoadStaffSectionAsync();
    }

    /// <summary>
    /// Streamers uses the default branch, and Offences reloads the day last asked for rather than a
    /// fixed day.
    /// </summary>
    private Task LoadStaffSectionAsync() => StaffSection switch
    {
        StaffSection.Convoys => LoadStaffConvoysAsync(),
        StaffSection.Offences => LoadOffenceDayAsync(_offenceDayAsked),
        StaffSection.Journal => LoadStaffJournalAsync(),
        StaffSection.Companies => LoadStaffCompaniesAsync(),
        _ => LoadStaffAsync(),
    };

    private async Task LoadStaffConvoysAsync()
    {
        if (_staffSample) { FillStaffConvoysSample(); return; }
        CommunityApiClient? client = _client;
        // Without a client or the convoys right the rows are emptied and the flag raised, so no
        // stale rows stay listed.
        if (client is null || !CanStaffConvoys)
        {
            Replace(StaffConvoys, Array.Empty<StaffConvoyRow>());
            Raise(nameof(HasStaffConvoys));
            return;
        }
        IsStaffLoading = true;
        try
        {
            var answer = await client.GetStaffConvoysAsync();
            if (answer.IsOk)
            {
                DateTimeOffset now = DateTimeOffset.UtcNow;
                // A convoy counts as past once its end time is at or before now, using one instant
                // for all rows.
                var rows = answer.Value.Convoys.Select(view => RowOf(view, view.Convoy.EndsAt <= now)).ToList();
                // Upcoming rows keep the server's order; past rows follow, newest start first.
                Replace(StaffConvoys,
                    [.. rows.Where(row => !row.IsPast), .. rows.Where(row => row.IsPast).OrderByDescending(row => row.Convoy.StartsAt)]);
            }
            else
            {
                StaffMessage = ExplainStaff(answer.Outcome, answer.ErrorCode, answer.Status,
                    Messages.StaffCardRefusal);
            }
        }
        finally { IsStaffLoading = false; Raise(nameof(HasStaffConvoys)); Raise(nameof(IsStaffEmpty)); }
        // After a staff load the shared calendar is fetched with force, skipping the ten-minute
        // wait.
        RefreshConvoysAsync(force: true);
    }

    private StaffConvoyRow RowOf(StaffConvoyView view, bool isPast)
    {
        var actions = new List<StaffActionRow>();
        // Past rows get no actions at all.
        if (!isPast)
        {
            ConvoyView convoy = view.Convoy;
            if (convoy.Status == "planned")
            {
                // A planned entry can be confirmed through the editor, shown as the loud action,
                // or cancelled.
                actions.Add(new StaffActionRow("Confirmer ce dorlavan",
                    new RelayCommand(() => OpenConvoyEditorAsync(convoy), CanEditConvoy), IsLoud: true));
                actions.Add(new StaffActionRow("Annuler le dorlavan",
                    new RelayCommand(() => BeginConvoyCancel(convoy), CanEditConvoy)));
            }
            else if (convoy.Status == "scheduled")
            {
                actions.Add(new StaffActionRow("Modifier",
                    new RelayCommand(() => OpenConvoyEditorAsync(convoy), CanEditConvoy)));
                actions.Add(new StaffActionRow("Annuler le dorlavan",
                    new RelayCommand(() => BeginConvoyCancel(convoy), CanEditConvoy)));
            }
            else if (convoy.Id is not null)
            {
                // Any other status is offered the editor again, but only when the convoy has an
                // Id.
                actions.Add(new StaffActionRow("Remettre ce dorlavan",
                    new RelayCommand(() => OpenConvoyEditorAsync(convoy), CanEditConvoy)));
            }
        }

        return new StaffConvoyRow(view, isPast, actions);
    }

    /// <summary>
    /// Convoy actions need the right and no open editor or draft, so one convoy form is open at a
    /// time.
    /// </summary>
    private bool CanEditConvoy() => CanStaffConvoys && ConvoyEditor is null && StaffDraft is null;

    private async Task OpenConvoyEditorAsync(ConvoyView? convoy)
    {
        // In sample mode no client is needed; otherwise a missing client or right stops here.
        if (_client is null && !_staffSample || !CanStaffConvoys)
        {
            return;
        }

        // City options are loaded once and kept in _cityOptions for every later editor.
        if (_cityOptions.Count == 0 && _staffSample) { _cityOptions = SampleCities(); }
        else if (_cityOptions.Count == 0)
        {
            CommunityResponse<List<ConvoyCity>?> answer = await _client!.GetConvoyCitiesAsync();
            if (!answer.IsOk)
            {
                // If the cities cannot be loaded the editor does not open and the panel shows why.
                StaffMessage = ExplainStaff(answer.Outcome, answer.ErrorCode, answer.Status,
                    Messages.StaffCardRefusal);
                return;
            }

            _cityOptions = [.. answer.Value.Select(city => new ConvoyCityOption(ConvoyDisplay.CityLabel(city), city))];
        }

        StaffMessage = null;
        // The editor gets the existing convoy (or null for a new one), the cities, a save callback
        // and a close callback that clears ConvoyEditor.
        ConvoyEditor = new StaffConvoyEditor(convoy, _cityOptions, editor => SaveConvoyAsync(editor),
            () => ConvoyEditor = null);
    }

    private async Task SaveConvoyAsync(StaffConvoyEditor editor)
    {
        CommunityApiClient? client = _client;
        if (client is null || editor.Problem is not null)
        {
            return;
        }

        editor.IsSending = true;
        editor.Error = null;
        try
        {
            ConvoyRequest request = editor.Request();
            // An editor with an Existing id updates that convoy; without one a new convoy is
            // created.
            CommunityResponse<StaffConvoyView?> answer = editor.Existing is { } id
                ? await client.UpdateConvoyAsync(id, request)
                : await client.CreateConvoyAsync(request);
            if (answer.IsOk)
            {
                _services.Log.Info($"Staff convoy {(editor.Existing is null ? "created" : "updated")}: {answer.Value!.Convoy.Id}.");
                // The editor closes before the list reloads, and the saved message is set after it
                // so it replaces any reload message.
                ConvoyEditor = null;
                await LoadStaffConvoysAsync();
                StaffMessage = Messages.StaffConvoySaved(ConvoyDisplay.Title(answer.Value.Convoy));
            }
            else
            {
                _services.Log.Info($"Staff convoy refused: {answer.Outcome} {answer.ErrorCode}.");
                editor.Error = ExplainStaff(answer.Outcome, answer.ErrorCode, answer.Status,
                    Messages.StaffCardRefusal);
            }
        }
        finally { editor.IsSending = false; CommandManager.InvalidateRequerySuggested(); }
    }

    private void BeginConvoyCancel(ConvoyView convoy)
    {
        StaffMessage = null;
        // Cancelling uses the same StaffDraft slot as decisions, so convoy actions stay disabled
        // until this draft is sent or dropped.
        StaffDraft = new StaffConvoyCancelDraft(convoy,
            draft => SendConvoyCancelAsync(draft),
            () => StaffDraft = null);
    }
}
