/*
 * Drives the staff panel's offences, journal and companies sections, sends convoy cancellations
 * and company rename requests, and fills each section with sample data when `_staffSample` is set.
 * Each live load sets `IsStaffLoading` and calls `_client`. On success it replaces the bound
 * collections, and on failure it puts an explanation in `StaffMessage`. A `finally` block clears
 * the loading flag and raises the computed properties that depend on the new state. A staff action
 * lives in the single `StaffDraft` property until it is sent or dismissed. Command availability
 * depends on `IsStaffLoading` and `StaffDraft`, so `CommandManager.InvalidateRequerySuggested`
 * follows those changes.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows.Input;
using EvsaNex.App.Mvvm;
using EvsaNex.Core.Community;
using EvsaNex.Core.Localization;
using EvsaNex.Core.Settings;

namespace EvsaNex.App.ViewModels;

public sealed partial class CommunityViewModel : ObservableObject
{
    /// <summary>
    /// Does nothing without a client or while the draft reports a `Problem`. On success the draft
    /// is dropped and the convoy list reloads before the confirmation message is set. On refusal
    /// the draft stays open with its `Error` so the staff member can retry.
    /// </summary>
    private async Task SendConvoyCancelAsync(StaffConvoyCancelDraft draft)
    {
        if (_client is null || draft.Problem is not null)
        {
            return;
        }

        draft.IsSending = true;
        draft.Error = null;
        try
        {
            var convoy = draft.Convoy;
            // A convoy with an id is cancelled by id alone, so slot and slot day are sent as null.
            // A convoy without an id stands for a weekly slot still to confirm, so its `Slot` and
            // `SlotDay` identify it instead.
            var response = await _client.CancelConvoyAsync(
                new ConvoyCancelRequest(convoy.Id, convoy.Id is null ? convoy.Slot : null, convoy.Id is null ? convoy.SlotDay : null, draft.CleanReason));
            if (response.IsOk)
            {
                _services.Log.Info($"Staff convoy cancelled: {response.Value.Convoy.Id}.");
                StaffDraft = null;
                await LoadStaffConvoysAsync();
                StaffMessage = Messages.StaffConvoyCancelled(ConvoyDisplay.Title(convoy));
                return;
            }

            // The generic staff refusal text is used here; the company rename path passes its own
            // mapper.
            draft.Error = ExplainStaff(response.Outcome, response.ErrorCode, response.Status, Messages.StaffCardRefusal);
        }
        finally
        {
            // Runs even when the call throws, so the draft never stays stuck in the sending state.
            // The requery lets WPF re-evaluate `CanExecute` for buttons bound to the draft.
            draft.IsSending = false;
            CommandManager.InvalidateRequerySuggested();
        }
    }

    public string StaffOffencesLead => "Les amendes du jeu que les lanceurs envoient, pour une journée. « À regarder » : des déclencheurs de révision, pas des sanctions.";
    /// <summary>
    /// These three lines are empty until a day has been loaded, since they all read `_offenceDay`.
    /// </summary>
    public string OffenceDayTitle => _offenceDay is null ? string.Empty : Messages.StaffDayTitle(_offenceDay.Day);
    public string OffenceTotalsLine => _offenceDay is null ? string.Empty : Messages.StaffTotalsLine(_offenceDay.Totals);
    public string OffenceKindsLine => _offenceDay is null ? string.Empty : Messages.StaffKindsLine(_offenceDay.Kinds);
    public bool HasOffenceDay => _offenceDay is not null;
    public ObservableCollection<StaffLine> OffenceFlags { get; } = [];
    public ObservableCollection<StaffLine> OffenceTop { get; } = [];
    public ObservableCollection<StaffLine> OffenceFinesOff { get; } = [];
    public string FlagsTitle => "À regarder";
    public string FlagsNone => "Rien à regarder cette journée-là.";
    /// <summary>
    /// False before any day is loaded, so the "nothing to look at" text only appears for a loaded
    /// day with no flags.
    /// </summary>
    public bool HasNoFlags => _offenceDay is not null && OffenceFlags.Count == 0;
    public string TopTitle => "Les plus verbalisés";
    public string FinesOffTitle => "Amendes du jeu coupées";
    public string FinesOffNone => "Personne n'a les amendes du jeu coupées.";
    public bool HasNoFinesOff => _offenceDay is not null && OffenceFinesOff.Count == 0;
    public string YesterdayLabel => "Hier";
    public string TodayLabel => "Aujourd'hui";
    public string EarlierLabel => "Jour d'avant";
    public string OpenCardLabel => "Fiche";

    public ICommand OffencesYesterdayCommand
    {
        // Built lazily once; all three day buttons are disabled while any staff load is running.
        get => _offencesYesterdayCommand ??= new RelayCommand(async () => await LoadOffenceDayAsync("yesterday"), () => CanStaffOffences && !IsStaffLoading, null);
    }

    public ICommand OffencesTodayCommand
    {
        get => _offencesTodayCommand ??= new RelayCommand(async () => await LoadOffenceDayAsync("today"), () => CanStaffOffences && !IsStaffLoading, null);
    }

    public ICommand OffencesEarlierCommand
    {
        // Takes the day currently shown, parses it, steps back one day and formats it as invariant
        // `yyyy-MM-dd`. Repeated clicks therefore walk back one day at a time. If the shown day
        // does not parse, it falls back to "yesterday".
        get => _offencesEarlierCommand ??= new RelayCommand(
            async () => await LoadOffenceDayAsync(ConvoyRules.ParseDay(_offenceDay?.Day)?.AddDays(-1).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) ?? "yesterday"),
            () => CanStaffOffences && !IsStaffLoading && _offenceDay is not null,
            null);
    }

    public ICommand OpenStaffDriverCommand
    {
        // Null or empty ids are ignored. Otherwise the staff panel is closed first and then
        // `DriverCardRequested` is raised with the public id.
        get => _openStaffDriverCommand ??= new RelayCommand<string>(publicId =>
        {
            if (publicId is { Length: > 0 })
            {
                IsStaffOpen = false;
                DriverCardRequested?.Invoke(publicId);
            }
        });
    }

    /// <summary>
    /// Sample mode never touches the network. `day` is "yesterday", "today" or a `yyyy-MM-dd`
    /// string from the Earlier command. On failure `_offenceDay` and the three lists keep the
    /// previous day's contents.
    /// </summary>
    private async Task LoadOffenceDayAsync(string day)
    {
        if (_staffSample)
        {
            FillOffencesSample();
            return;
        }

        if (_client is null || !CanStaffOffences)
        {
            return;
        }

        // Records the requested day before the call, whether or not it succeeds.
        _offenceDayAsked = day;
        IsStaffLoading = true;
        try
        {
            var response = await _client.GetOffenceStatsAsync(day);
            if (response.IsOk)
            {
                _offenceDay = response.Value;
                // Every line carries the player's public id and the open-driver command, so
                // clicking a line opens that driver's card.
                Replace(OffenceFlags, _offenceDay.Flags.Select(flag => new StaffLine(Messages.StaffFlagLine(flag), flag.PublicId, OpenStaffDriverCommand)));
                Replace(OffenceTop, _offenceDay.Top.Select(player => new StaffLine(Messages.StaffPlayerLine(player), player.PublicId, OpenStaffDriverCommand)));
                Replace(OffenceFinesOff, _offenceDay.FinesOff.Players.Select(entry => new StaffLine(Messages.StaffFinesOffLine(entry), entry.PublicId, OpenStaffDriverCommand)));
            }
            else
            {
                StaffMessage = ExplainStaff(response.Outcome, response.ErrorCode, response.Status, Messages.StaffCardRefusal);
            }
        }
        finally
        {
            IsStaffLoading = false;
            // The title, totals and empty-state flags are computed from `_offenceDay` and have no
            // setters, so they must be raised by hand after each load.
            Raise(nameof(HasOffenceDay));
            Raise(nameof(OffenceDayTitle));
            Raise(nameof(OffenceTotalsLine));
            Raise(nameof(OffenceKindsLine));
            Raise(nameof(HasNoFlags));
            Raise(nameof(HasNoFinesOff));
            CommandManager.InvalidateRequerySuggested();
        }
    }

    public ObservableCollection<StaffLine> StaffJournal { get; } = [];
    public string StaffJournalLead => "Chaque action du staff : qui, quoi, quand, pourquoi. Rien ne s'y efface.";
    public string StaffJournalEmpty => "Aucune action du staff pour le moment.";
    /// <summary>
    /// False while loading, so the empty text does not flash before entries arrive.
    /// </summary>
    public bool HasNoStaffJournal => !IsStaffLoading && StaffJournal.Count == 0;

    private async Task LoadStaffJournalAsync()
    {
        if (_staffSample)
        {
            FillJournalSample();
            return;
        }

        if (_client is null || !CanStaffJournal)
        {
            return;
        }

        IsStaffLoading = true;
        try
        {
            var response = await _client.GetStaffAuditAsync(200);
            if (response.IsOk)
            {
                // Each journal line shows the audit summary with the reason on a second line.
                // Entries without a target id get no command, so they cannot open a driver card.
                Replace(StaffJournal, response.Value.Select(entry => new StaffLine(
                    Messages.StaffAuditLine(entry) + "\n" + entry.Reason,
                    entry.TargetPublicId,
                    entry.TargetPublicId is null ? null : OpenStaffDriverCommand)));
            }
            else
            {
                StaffMessage = ExplainStaff(response.Outcome, response.ErrorCode, response.Status, Messages.StaffCardRefusal);
            }
        }
        finally
        {
            IsStaffLoading = false;
            Raise(nameof(HasNoStaffJournal));
        }
    }

    /// <summary>
    /// Refreshes every permission-dependent property after the viewer changes. When the viewer is
    /// no longer staff, the convoy editor is closed.
    /// </summary>
    private void RaiseStaffCard()
    {
        Raise(nameof(CanStaffConvoys));
        Raise(nameof(CanStaffOffences));
        Raise(nameof(CanStaffStreamers));
        Raise(nameof(CanStaffJournal));
        Raise(nameof(CanStaffCompanies));
        Raise(nameof(StaffLevelLine));
        if (!IsStaff)
        {
            ConvoyEditor = null;
        }
    }

    public ObservableCollection<StaffCompanyRow> StaffCompanies { get; } = [];

    /// <summary>
    /// Requires both staff status and that the viewer lists "company.rename".
    /// </summary>
    public bool CanStaffCompanies => IsStaff && Viewer.Lists("company.rename");

    public bool IsCompaniesSection => StaffSection == StaffSection.Companies;

    public string CompaniesSectionLabel => Messages.StaffSectionCompanies(UiEnglish);

    public string StaffCompaniesLead => Messages.StaffCompaniesLead(UiEnglish);

    public string StaffCompaniesEmpty => Messages.StaffCompaniesEmpty(UiEnglish);

    /// <summary>
    /// Only true on the companies section once loading has finished and nothing came back.
    /// </summary>
    public bool HasNoStaffCompanies => IsCompaniesSection && !IsStaffLoading && StaffCompanies.Count == 0;

    public ICommand ShowCompaniesCommand => _staffCompaniesCommand ??= new RelayCommand(() => ShowSectionAsync(StaffSection.Companies), () => CanStaffCompanies, null);

    /// <summary>
    /// `_client` is copied once so every page uses the same client across the awaits. Without a
    /// client or permission, the list is cleared instead of left stale.
    /// </summary>
    private async Task LoadStaffCompaniesAsync()
    {
        var client = _client;
        if (client is null || !CanStaffCompanies)
        {
            Replace<StaffCompanyRow>(StaffCompanies, []);
            Raise(nameof(HasNoStaffCompanies));
            return;
        }

        IsStaffLoading = true;
        try
        {
            var all = new List<CompanySummary>();
            // Fetches pages of 100 using the count so far as the offset, stopping at the first
            // short page or after `StaffCompanyPages` pages. For example, with 250 companies:
            // offset 0 returns 100, offset 100 returns 100, and offset 200 returns 50, which ends
            // the loop with 250 rows.
            for (var page = 0; page < StaffCompanyPages; page++)
            {
                var response = await client.GetCompaniesAsync(CancellationToken.None, 100, all.Count);
                if (!response.IsOk)
                {
                    StaffMessage = ExplainStaff(response.Outcome, response.ErrorCode, response.Status, Messages.StaffCardRefusal);
                    // A failed page abandons the pages already read, so the visible list keeps its
                    // previous rows. This return also skips the capture step below.
                    return;
                }

                all.AddRange(response.Value);
                if (response.Value.Count < 100)
                {
                    break;
                }
            }

            // The language is read once so every row and both action labels use the same language.
            var en = UiEnglish;
            // Each company gets two rename actions, plain and with tag. Both are disabled while
            // any staff draft is open, through `CanRenameCompany`.
            Replace(StaffCompanies, all.Select(company => new StaffCompanyRow(
                company,
                Messages.StaffCompanyLine(company, en),
                [
                    new StaffActionRow(Messages.StaffCompanyRename(en), new RelayCommand(() => BeginCompanyRename(company, false), CanRenameCompany)),
                    new StaffActionRow(Messages.StaffCompanyRenameWithTag(en), new RelayCommand(() => BeginCompanyRename(company, true), CanRenameCompany)),
                ])));
        }
        finally
        {
            IsStaffLoading = false;
            Raise(nameof(HasNoStaffCompanies));
        }

        // Only reached after a full successful load, since both early returns leave before this
        // line.
        OpenStaffCompaniesCapture();
    }

    private bool CanRenameCompany() => CanStaffCompanies && StaffDraft is null;

    private void BeginCompanyRename(CompanySummary company, bool withTag)
    {
        if (!CanStaffCompanies)
        {
            return;
        }

        StaffMessage = null;
        // The draft is given the send callback and a cancel callback that simply clears
        // `StaffDraft`. Replacing `StaffDraft` disables the rename actions of every row.
        StaffDraft = new StaffCompanyRenameDraft(company, withTag, UiEnglish, SendCompanyRenameAsync, () => StaffDraft = null);
    }

    private async Task SendCompanyRenameAsync(StaffCompanyRenameDraft draft)
    {
        // When the options carry a `StaffReason`, sending does nothing, so a draft pre-filled by
        // the capture step never reaches the server.
        if (_client is null || draft.Problem is not null || _services.Options.StaffReason is not null)
        {
            return;
        }

        draft.IsSending = true;
        draft.Error = null;
        // Captured before the await so the outcome messages use the language that was active when
        // the request was sent.
        var en = UiEnglish;
        try
        {
            var response = await _client.RequireCompanyRenameAsync(draft.Company.Id, draft.WithTag, draft.CleanReason);
            if (response.IsOk)
            {
                _services.Log.Info($"Staff company rename required on company {draft.Company.Id}{(draft.WithTag ? " (tag too)" : string.Empty)}.");
                StaffDraft = null;
                // Reloaded before the message is set, and only after `StaffDraft` was cleared, so
                // the rows' rename actions become available again.
                await LoadStaffCompaniesAsync();
                StaffMessage = Messages.StaffCompanyRenameDone(draft.Name, en);
                // The company list shows the old name until it reloads.
                _ = RefreshCompanyListAsync();
                return;
            }

            _services.Log.Info($"Staff company rename on company {draft.Company.Id} refused: {response.Outcome} {response.ErrorCode}.");
            // Refusals go through the company-specific mapper, which receives the error code,
            // status and language.
            draft.Error = ExplainStaff(response.Outcome, response.ErrorCode, response.Status, (code, status) => Messages.StaffCompanyRenameRefusal(code, status, en));
        }
        finally
        {
            draft.IsSending = false;
            CommandManager.InvalidateRequerySuggested();
        }
    }

    // A captured screenshot of the open confirm column: the reason pre-filled.
    private void OpenStaffCompaniesCapture()
    {
        // Runs at most once, and only when the overlay option is "staff-companies", a reason is
        // supplied and the list has at least one row. It then uses the first company.
        if (_staffCompaniesCaptureDone || _services.Options.OpenOverlay != "staff-companies" || _services.Options.StaffReason is not { } reason || StaffCompanies.FirstOrDefault() is not { } row)
        {
            return;
        }

        _staffCompaniesCaptureDone = true;
        BeginCompanyRename(row.Company, false);
        // `BeginCompanyRename` can return without creating a draft, so the draft is checked before
        // it is filled and switched to confirming.
        if (StaffDraft is { } draft)
        {
            draft.Reason = reason;
            draft.IsConfirming = true;
        }
    }

    /// <summary>
    /// Turns on sample mode, so every later section load uses local sample data. "driver" stops
    /// after the permission refresh and does not open the panel.
    /// </summary>
    public async Task OpenStaffSampleAsync(string kind)
    {
        _staffSample = true;
        RaiseStaff();
        RaiseStaffCard();
        if (kind == "driver")
        {
            return;
        }

        IsStaffOpen = true;
        // Any kind other than offences, streamers or journal falls to the convoys section. For
        // example, "editor" loads the convoys sample and then opens a blank editor.
        StaffSection = kind switch { "offences" => StaffSection.Offences, "streamers" => StaffSection.Streamers, "journal" => StaffSection.Journal, _ => StaffSection.Convoys };
        await LoadStaffSectionAsync();
        if (kind == "editor")
        {
            await OpenConvoyEditorAsync(null);
        }
    }

    /// <summary>
    /// Three sample cities for the editor; Denver is the one built with a non-null fourth field.
    /// </summary>
    private IReadOnlyList<ConvoyCityOption> SampleCities() =>
    [
        new(ConvoyDisplay.CityLabel(SampleCity), SampleCity),
        new(ConvoyDisplay.CityLabel(new ConvoyCity("las_vegas", "Las Vegas", "nevada", null)), new ConvoyCity("las_vegas", "Las Vegas", "nevada", null)),
        new(ConvoyDisplay.CityLabel(new ConvoyCity("denver", "Denver", "colorado", "dlc_co")), new ConvoyCity("denver", "Denver", "colorado", "dlc_co")),
    ];

    private void FillStaffConvoysSample()
    {
        var now = DateTimeOffset.UtcNow;
        var rows = new[]
        {
            WithCancelReason(SampleConvoy(now, 41L, "theme", "scheduled", 3, "Nuit des camions anciens", "Bakersfield, Las Vegas, Phoenix", "Exemple Animateur", null, 24, "Rendez-vous au stationnement, radio CB canal 19."), null),
            WithCancelReason(SampleConvoy(now, null, "welcome", "planned", 6, null, null, null, null, null, null), null),
            WithCancelReason(SampleConvoy(now, 43L, "welcome", "scheduled", 10, null, "Los Angeles, Bakersfield", "Exemple Animateur", "Exemple Parrain", 16, null), null),
            WithCancelReason(SampleConvoy(now, 40L, "theme", "cancelled", 13, "Dorlavan de Noël", null, null, null, null, null), "Pas assez d'inscriptions."),
            WithCancelReason(SampleConvoy(now, 38L, "theme", "scheduled", -5, "Retour à Phoenix", "Phoenix, Tucson", "Exemple Animateur", null, 20, null), null),
        }.Select(SampleConvoyRow).ToList();
        // Upcoming convoys come first and past ones after, each group in its original order. Here
        // the convoy five days back goes last.
        Replace<StaffConvoyRow>(StaffConvoys, [.. rows.Where(row => !row.IsPast), .. rows.Where(row => row.IsPast)]);
        Raise(nameof(HasStaffConvoys));
        Raise(nameof(IsStaffEmpty));
    }

    /// <summary>
    /// A sample convoy, <paramref name="days"/> days from today at 20:00 UTC; a convoy without an
    /// id stands for a weekly slot still to confirm.
    /// </summary>
    private static ConvoyView SampleConvoy(DateTimeOffset now, long? id, string kind, string status, int days,
        string? theme, string? route, string? host, string? mentor, int? maxPlayers, string? notes)
    {
        // Starts from today's UTC midnight, adds `days`, then 20 hours. With `days` = 3 the start
        // is 20:00 UTC three days from today; with -5 it lies in the past. The end adds the kind's
        // default duration.
        var start = new DateTimeOffset(now.UtcDateTime.Date.AddDays(days).AddHours(20), TimeSpan.Zero);
        var duration = ConvoyRules.DefaultDuration(kind);
        // Only id-less convoys get a slot name, built as the weekday name plus "-" plus the kind.
        // Planned convoys get no city.
        return new ConvoyView(id, kind, status, start, start.AddMinutes(duration), "UTC",
            start.ToString(ConvoyRules.LocalFormat, CultureInfo.InvariantCulture), duration,
            id is null ? ConvoyRules.WeekdayName(start.DayOfWeek) + "-" + kind : null,
            start.ToString(ConvoyRules.DayFormat, CultureInfo.InvariantCulture),
            theme, status == ConvoyStatus.Planned ? null : SampleCity, route, host ?? string.Empty, mentor,
            maxPlayers, notes);
    }

    /// <summary>The staff's view of a sample convoy; a cancelled one says why, and who did it.</summary>
    private static StaffConvoyView WithCancelReason(ConvoyView convoy, string? reason) =>
        new(convoy, reason, SampleViewer.PublicId, convoy.StartsAt.AddDays(-14),
            reason is null ? null : SampleViewer.PublicId, reason is null ? null : convoy.StartsAt.AddDays(-2));

    /// <summary>
    /// A row counts as past once its end is at or before the current time.
    /// </summary>
    private StaffConvoyRow SampleConvoyRow(StaffConvoyView view) => RowOf(view, view.Convoy.EndsAt <= DateTimeOffset.UtcNow);

    private void FillOffencesSample()
    {
        var kinds = new Dictionary<string, int> { ["speeding"] = 3, ["red_light"] = 1 };
        // The sample day is one day before the current UTC time, formatted like the live day
        // strings.
        _offenceDay = new StaffOffenceDay(
            DateTimeOffset.UtcNow.AddDays(-1).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
            new StaffDayTotals(37, 9, 28, 1.3, 4120.5, 0.9, 30, 7),
            [new("speeding", "Excès de vitesse", 21, 6), new("red_light", "Feu rouge", 9, 4), new("avoid_weighing", "Balance évitée", 7, 3)],
            [
                new("p-1", "Exemple Camionneur", false, false, 6, kinds, 312.4, 1.9),
                new("p-2", "Exemple Routier", false, false, 4, kinds, 188.0, 2.1),
                new("p-3", "Exemple Pilote", true, false, 3, kinds, null, null),
            ],
            [
                new("red_signal_burst", "p-1", "Exemple Camionneur", 4, 3, "day"),
                new("speed_far_over", "p-2", "Exemple Routier", 62, 40, "day"),
            ],
            new StaffFinesOffList(48, [
                new StaffFinesOff("p-4", "Exemple Lent", "off", DateTimeOffset.UtcNow.AddDays(-4), null),
                new StaffFinesOff("p-5", "Exemple Revenu", "back_on", null, DateTimeOffset.UtcNow.AddHours(20)),
            ], 2));
        // Mirrors the conversion and property raises of `LoadOffenceDayAsync`, so both paths must
        // change together. This path does not touch `IsStaffLoading`.
        Replace(OffenceFlags, _offenceDay.Flags.Select(flag => new StaffLine(Messages.StaffFlagLine(flag), flag.PublicId, OpenStaffDriverCommand)));
        Replace(OffenceTop, _offenceDay.Top.Select(player => new StaffLine(Messages.StaffPlayerLine(player), player.PublicId, OpenStaffDriverCommand)));
        Replace(OffenceFinesOff, _offenceDay.FinesOff.Players.Select(entry => new StaffLine(Messages.StaffFinesOffLine(entry), entry.PublicId, OpenStaffDriverCommand)));
        Raise(nameof(HasOffenceDay));
        Raise(nameof(OffenceDayTitle));
        Raise(nameof(OffenceTotalsLine));
        Raise(nameof(OffenceKindsLine));
        Raise(nameof(HasNoFlags));
        Raise(nameof(HasNoFinesOff));
    }
}
