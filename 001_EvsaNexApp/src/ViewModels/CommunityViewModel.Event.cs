using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using EvsaNex.App.Mvvm;
using EvsaNex.Core.Community;
using EvsaNex.Core.Localization;
using EvsaNex.Core.Seasons;
using EvsaNex.Core.Settings;

namespace EvsaNex.App.ViewModels;

/// <summary>
/// The community page: who the player is, their company, their requests.
/// </summary>
public sealed partial class CommunityViewModel : ObservableObject
{
	/// <summary>Adds the full-card note entered by supervisors or directors.</summary>
	private async Task AddNoteAsync()
	{
		// The client and driver id are copied once so a disconnect or page change during the await
		// cannot swap them halfway.
		var client = _client;
		var publicId = _driverPublicId;
		// A note that StaffNoteRules flags is dropped without a message; the text stays in the box
		// for the user to correct.
		if (client is null || publicId is null
			|| StaffNoteRules.Problem(NewNoteText) is not null)
		{
			return;
		}

		var result = await client.AddStaffNoteAsync(
			publicId, NewNoteText, CancellationToken.None);
		if (result.IsOk)
		{
			_services.Log.Info($"Staff note added on {publicId}.");
			// The box is cleared only on success, so a refused note can be sent again unchanged.
			NewNoteText = string.Empty;
			DriverStaffMessage = "Note ajoutée.";
			// The record is reloaded so the new note appears with what the server stored.
			await LoadDriverRecordAsync();
		}
		else
		{
			DriverStaffMessage = ExplainStaff(
				result.Outcome, result.ErrorCode, result.Status, Messages.StaffCardRefusal);
		}
	}

	/// <summary>Raises the record visibility after loading or leaving it.</summary>
	private void RaiseDriverRecord()
	{
		Raise(nameof(CanSeeDriverRecord));
		Raise(nameof(CanSeeDriverNotes));
		Raise(nameof(CanWriteDriverNotes));
		Raise(nameof(HasNoDutyOffences));
		Raise(nameof(HasNoDriverNotes));
	}

	/// <summary>Updates the staff modal and verification buttons after profile changes.</summary>
	private void RaiseDriverStaff()
	{
		// Losing staff rights drops any open draft, so a verify or unblock panel cannot stay on
		// screen for someone no longer allowed.
		if (!IsDriverStaff)
		{
			DriverStaffDraft = null;
		}

		Raise(nameof(IsDriverStaff));
		Raise(nameof(DriverStaffWhy));
		Raise(nameof(CanValidateSave));
		Raise(nameof(CanRemoveValidation));
		Raise(nameof(CanUnblockDiscord));
		RaiseDriverRecord();
		// Command states depend on these flags, so WPF is asked to re-query CanExecute right away.
		CommandManager.InvalidateRequerySuggested();
	}

	/// <summary>Opens a confirmation panel for one staff verification decision.</summary>
	/// <param name="decision">Whether to validate or remove validation.</param>
	public void BeginVerification(VerificationDecision decision)
	{
		var id = _driverPublicId;
		if (id is null)
		{
			return;
		}

		// The staff rule is checked before opening, and its reason is shown instead of the panel.
		var refusal = StaffVerificationRules.WhyNot(id, StaffViewer.Of(Me));
		if (refusal is not null)
		{
			DriverStaffMessage = refusal;
			return;
		}

		DriverStaffMessage = null;
		DriverStaffDraft = new StaffVerificationDraft(
			id,
			_driverName ?? DriverView?.Name ?? id,
			decision,
			SendVerificationAsync,
			() => DriverStaffDraft = null);
	}

	/// <summary>Opens the panel that lets staff unblock a Discord account.</summary>
	public void BeginDiscordUnblock()
	{
		var id = _driverPublicId;
		if (id is null)
		{
			return;
		}

		var refusal = StaffVerificationRules.WhyNot(id, StaffViewer.Of(Me));
		if (refusal is not null)
		{
			DriverStaffMessage = refusal;
			return;
		}

		// Unblocking needs the separate discord.unblock right on top of the staff rule; without it
		// the call returns quietly.
		if (!Viewer.Has("discord.unblock"))
		{
			return;
		}

		DriverStaffMessage = null;
		DriverStaffDraft = new StaffDiscordUnblockDraft(
			id,
			_driverName ?? DriverView?.Name ?? id,
			SendDiscordUnblockAsync,
			() => DriverStaffDraft = null);
	}

	/// <summary>Sends the Discord unblock after the sending rules say yes.</summary>
	private async Task SendDiscordUnblockAsync(StaffDiscordUnblockDraft draft)
	{
		var client = _client;
		// A draft that reports a problem is not sent; the panel stays open with its current state.
		if (client is null || draft.Problem is not null)
		{
			return;
		}

		// IsSending is set before the await and reset in finally, so the send button is disabled
		// during the request and comes back even if the call throws.
		draft.IsSending = true;
		draft.Error = null;
		try
		{
			var result = await client.UnblockPlayerDiscordAsync(
				draft.PublicId, draft.CleanDiscordId, draft.CleanReason,
				CancellationToken.None);
			if (result.IsOk)
			{
				_services.Log.Info($"Staff Discord unblock done on {draft.PublicId}.");
				// On success the panel closes and the message moves to the page; on refusal the
				// panel stays and carries the error.
				DriverStaffDraft = null;
				DriverStaffMessage = Messages.StaffDiscordUnblockDone(draft.Name);
			}
			else
			{
				_services.Log.Info($"Staff Discord unblock on {draft.PublicId} refused: "
					+ $"{result.Outcome} {result.ErrorCode}.");
				draft.Error = ExplainStaff(
					result.Outcome, result.ErrorCode, result.Status,
					Messages.StaffDiscordUnblockRefusal);
			}
		}
		finally
		{
			draft.IsSending = false;
			// IsSending alone does not re-query CanExecute, so WPF is asked to do it.
			CommandManager.InvalidateRequerySuggested();
		}
	}

	/// <summary>Sends the chosen verification decision after the sending rule says yes.</summary>
	private async Task SendVerificationAsync(StaffVerificationDraft draft)
	{
		var client = _client;
		if (client is null || draft.Problem is not null)
		{
			return;
		}

		draft.IsSending = true;
		draft.Error = null;
		try
		{
			var result = await client.SetPlayerVerificationAsync(
				draft.PublicId, draft.Decision, draft.CleanReason,
				CancellationToken.None);
			if (result.IsOk)
			{
				// The log line records which way the decision went, as read by
				// StaffVerificationRules.Value.
				var done = StaffVerificationRules.Value(draft.Decision)
					? "validated" : "removed";
				_services.Log.Info($"Staff verification {done} on {draft.PublicId}.");
				DriverStaffDraft = null;
				DriverStaffMessage = Messages.StaffVerificationDone(draft.Decision, draft.Name);
			}
			else
			{
				_services.Log.Info($"Staff verification on {draft.PublicId} refused: " +
					$"{result.Outcome} {result.ErrorCode}.");
				draft.Error = ExplainStaff(result.Outcome, result.ErrorCode, result.Status,
					(code, status) => Messages.StaffVerificationRefusal(draft.Decision, code, status));
			}
		}
		finally
		{
			draft.IsSending = false;
			CommandManager.InvalidateRequerySuggested();
		}
	}

	/// <summary>Asks whether this window is currently in front of the player.</summary>
	public Func<bool> IsWindowInFront { get; set; } = static () => false;

	/// <summary>Asks whether another overlay is already open.</summary>
	public Func<bool> OtherOverlayOpen { get; set; } = static () => false;

	/// <summary>Asks the host to open the driving-data sharing window.</summary>
	public event Action? EventShareRequested;

	/// <summary>True when an event intended for drivers is open.</summary>
	public bool HasEvent => EventPage.Shows(_event);

	/// <summary>Small label above the event title.</summary>
	public string EventKicker => "ÉVÉNEMENT";

	/// <summary>True during the seasonal Halloween period.</summary>
	public bool EventIsHorror => EventPage.IsHorror(_event, SeasonalThemes.IsSeasonOn(ThemeSeason.Today, Season.Halloween));

	/// <summary>Title shown when the player's language is French.</summary>
	public string EventTitle => _event?.Name?.Fr ?? string.Empty;

	/// <summary>Title shown when the player's language is English.</summary>
	public string EventTitleEn => _event?.Name?.En ?? string.Empty;

	/// <summary>One-line banner text; the lead, or the phase line when there is none.</summary>
	public string EventBannerLine => _event?.Lead?.Fr is { Length: > 0 } lead ? lead : EventPhaseText;

	/// <summary>The current event phase in plain words.</summary>
	public string EventPhaseText
		=> _event is { } view && HasEvent && !EventIsAnnounce ? EventPage.PhaseLine(view, Now()) : string.Empty;

	/// <summary>True while the event is an announce (video, countdown, no ranking).</summary>
	public bool EventIsAnnounce => EventPage.IsAnnounce(_event);

	/// <summary>True when the ranking should be displayed.</summary>
	public bool EventShowsBoard => EventPage.ShowsBoard(_event);

	/// <summary>Announce countdown line; empty outside an announce.</summary>
	public string EventCountdownText
		=> _event is { } view && EventIsAnnounce ? EventPage.PhaseLine(view, Now()) : string.Empty;

	/// <summary>Line telling when the event starts.</summary>
	public string EventStartLine => EventPage.StartLine(_event);

	/// <summary>Heading for the event rules.</summary>
	public string EventRulesTitle => "Comment ça marche";

	/// <summary>French event rules.</summary>
	public string EventRulesText => _event?.Rules?.Fr ?? string.Empty;

	/// <summary>English event rules.</summary>
	public string EventRulesTextEn => _event?.Rules?.En ?? string.Empty;

	/// <summary>Heading above the event ranking.</summary>
	public string EventBoardTitle => "Le classement de l'événement";

	/// <summary>Optional subtitle from the event.</summary>
	public string EventBoardSubtitle => _event?.BoardSubtitle?.Fr is { Length: > 0 } sub
		? sub : "Les règles sont plus bas.";

	/// <summary>Message shown when there are no rows yet.</summary>
	public string EventBoardEmpty => "Personne n'a encore de livraison comptée. La première place est libre.";

	/// <summary>Heading above the prizes.</summary>
	public string EventPrizesTitle => "Les prix";

	/// <summary>Rows shown in the event ranking.</summary>
	public ObservableCollection<EventBoardRow> EventRows { get; }

	/// <summary>French lines for the prizes.</summary>
	public ObservableCollection<string> EventPrizeLines { get; }

	/// <summary>True when there is at least one driver row.</summary>
	public bool HasEventRows => EventRows.Count > 0;

	/// <summary>True when prizes are present.</summary>
	public bool HasEventPrizes => EventPrizeLines.Count > 0;

	/// <summary>Line about the player's current event result.</summary>
	public string EventYourLine
		=> EventShowsBoard ? EventPage.YourLine(_myEvent, _eventSample || IsConnected) : string.Empty;

	/// <summary>Reminder that results land when the game closes.</summary>
	public string EventSettlesLater => "Une livraison compte quand tu fermes le jeu : elle apparaît ici peu après.";

	/// <summary>Sample-data note; always empty.</summary>
	public string EventSampleNotice => string.Empty;

	/// <summary>True when the player needs to share driving data to join the event.</summary>
	public bool EventNeedsDrivingData
		=> HasEvent && (_eventSampleNeedsDriving || (!_eventSample
			&& EventPage.NeedsDrivingData(IsConnected, SharesDrivingData)));

	/// <summary>True when driving-data sharing is already switched on.</summary>
	private bool SharesDrivingData => _steamId is { } steam
		&& DrivingConsent.Covers(_getSettings().PreferencesOf(steam), Me);

	/// <summary>Message explaining the needed consent.</summary>
	public string EventNeedsDrivingDataText => "Pour participer, accepte le partage des données de conduite";

	/// <summary>Button label for opening the driving-data sharing window.</summary>
	public string EventShareDrivingLabel => "Ouvrir le réglage de partage";

	/// <summary>Opens the driving-data sharing window from the event overlay.</summary>
	public ICommand EventShareDrivingCommand => _eventShareDriving ??= new RelayCommand(
		() =>
		{
			// The event overlay closes first, so the sharing window does not open behind it.
			IsEventOpen = false;
			EventShareRequested?.Invoke();
		},
		() => !_eventSample);

	/// <summary>True when the event has a video.</summary>
	public bool HasEventVideo => EventPage.HasVideo(_event);

	/// <summary>Button label for replaying the promotional video.</summary>
	public string EventPlayVideoLabel => "Revoir la vidéo d'introduction";

	/// <summary>Button label that skips the video and shows the event information directly.</summary>
	public string EventSkipVideoLabel => "Passer la vidéo";

	/// <summary>Button label for opening the video in the browser.</summary>
	public string EventOpenInBrowserLabel => "Ouvrir dans le navigateur";

	/// <summary>Button label that closes the event information.</summary>
	public string EventCloseLabel => "Fermer";

	/// <summary>Button label that opens the event.</summary>
	public string EventOpenLabel => "Voir l'événement";

	/// <summary>The event's poster address, or null while none is published.</summary>
	public Uri? EventPoster
		=> Uri.TryCreate(EventPage.PosterOf(_event), UriKind.Absolute, out var uri) ? uri : null;

	/// <summary>The video source, set only while the video plays.</summary>
	public Uri? EventVideoSource
	{
		get => _eventVideoSource;
		private set => Set(ref _eventVideoSource, value);
	}

	/// <summary>Notice shown when the video cannot play here.</summary>
	public string? EventVideoNotice
	{
		get => _eventVideoNotice;
		private set => Set(ref _eventVideoNotice, value);
	}

	/// <summary>True while the event overlay is open.</summary>
	public bool IsEventOpen
	{
		get => _isEventOpen;
		// Opening is refused while there is no event, so commands and the intro cannot show an
		// empty overlay.
		private set => Set(ref _isEventOpen, value && HasEvent);
	}

	/// <summary>True while the promotional video overlay is open.</summary>
	public bool IsEventVideoOpen
	{
		get => _isEventVideoOpen;
		private set => Set(ref _isEventVideoOpen, value);
	}

	/// <summary>Opens the event from the banner or sidebar.</summary>
	public ICommand OpenEventCommand => _openEvent ??= new RelayCommand(() =>
	{
		IsEventOpen = true;
		Raise(nameof(EventNeedsDrivingData));
		// Opening forces a fresh ask even inside the usual waiting interval; the result is not
		// awaited, so the overlay shows current data first.
		_ = RefreshEventAsync(force: true);
	});

	/// <summary>Closes the event overlay.</summary>
	public ICommand CloseEventCommand => _closeEvent ??= new RelayCommand(() => IsEventOpen = false);

	/// <summary>Plays the promotional video inside the app.</summary>
	public ICommand PlayEventVideoCommand => _playEventVideo ??= new RelayCommand(PlayEventVideo, () => HasEventVideo);

	/// <summary>Closes the promotional video overlay.</summary>
	public ICommand CloseEventVideoCommand => _closeEventVideo ??= new RelayCommand(CloseEventVideo);

	/// <summary>Opens the event video in the user's browser.</summary>
	public ICommand OpenEventVideoInBrowserCommand => _openEventVideoInBrowser ??= new RelayCommand(
		() =>
		{
			// The video is checked again at run time because the event may have changed since
			// CanExecute was last asked.
			if (EventPage.HasVideo(_event) && _event?.Video?.Url is { } url)
			{
				_services.Shell.Open(url);
			}
		},
		() => HasEventVideo);

	/// <summary>The clock the event page uses, in UTC.</summary>
	private static DateTimeOffset Now() => DateTimeOffset.UtcNow;

	/// <summary>True while the game process is running.</summary>
	private bool IsGameRunning() => _services.Processes.IsRunningQuick("amtrucks");

	/// <summary>Re-evaluates whether driving-data sharing is needed to participate.</summary>
	public void RaiseEventDrivingData() => Raise(nameof(EventNeedsDrivingData));

	/// <summary>Asks the event page on a timer; quietly ignores servers that do not have one.</summary>
	/// <param name="force">Asks now, even too soon after the last ask.</param>
	public async Task RefreshEventAsync(bool force = false)
	{
		if (_eventSample)
		{
			// The preview keeps its data and never asks the server.
			return; // the preview keeps whatever it came with
		}

		var client = _client;
		if (client is null || (!force && Now() - _eventAt < EventAsksEvery))
		{
			return;
		}

		// The time is taken before the request, so a failing or hanging server still counts as
		// asked and is not hit again until EventAsksEvery has passed, unless forced.
		_eventAt = Now();
		var result = await client.GetEventAsync(CancellationToken.None);
		if (!result.IsOk)
		{
			// Only NotFound clears the event; any other failure keeps what is on screen, so a
			// brief outage does not make the page vanish.
			if (result.Status == System.Net.HttpStatusCode.NotFound)
			{
				ApplyEvent(null, null); // this server has no event page
			}

			return;
		}

		// An answer that EventPage.Shows rejects is treated as no event at all, so the timer stops
		// and the overlays close the same as on NotFound.
		var view = result.Value is { } shown && EventPage.Shows(shown) ? shown : null;
		MyEventStanding? mine = null;
		// The player's own standing is asked only for a live, non-announce event and a connected
		// player; a failed ask leaves it null rather than keeping the old standing.
		if (view is not null && !EventPage.IsAnnounce(view) && IsConnected
			&& await client.GetMyEventAsync(CancellationToken.None)
				is { IsOk: true, Value: { } standing })
		{
			mine = standing;
		}

		ApplyEvent(view, mine);
	}

	/// <summary>Shows a fresh answer and keeps the clock running while there is an event.</summary>
	private void ApplyEvent(EventView? view, MyEventStanding? mine)
	{

		// The collections are rebuilt from scratch on every answer, so rows from a previous event
		// never linger; with a null view both stay empty.
		_event = view;
		_myEvent = mine;
		EventRows.Clear();
		EventPrizeLines.Clear();
		if (view is not null)
		{
			foreach (var row in EventPage.Rows(view, MyPublicId))
			{
				EventRows.Add(row);
			}

			foreach (var line in EventPage.PrizeLines(view))
			{
				EventPrizeLines.Add(line);
			}
		}

		// No event means nothing to count down to; an event keeps the clock ticking.
		if (view is null)
		{
			// With no event the clock is stopped, not disposed, and restarted by the IsEnabled
			// false case when an event returns.
			_eventClock?.Stop();
			// IsEventOpen cannot become true without an event anyway, since its setter ands the
			// value with HasEvent.
			IsEventOpen = false;
			IsEventVideoOpen = false;
			EventVideoSource = null;
		}
		else switch (_eventClock)
			{
				case null:
					_eventClock = new System.Windows.Threading.DispatcherTimer { Interval = TimeSpan.FromSeconds(5) };
					_eventClock.Tick += (_, _) => OnEventClock();
					_eventClock.Start();
					break;
				case { IsEnabled: false } clock:
					clock.Start();
					break;
			}

		// Notifications go out after both collections are filled, so HasEventRows and
		// HasEventPrizes read the final counts.
		RaiseEvent();
		// Every applied answer may open the intro, so a newly published event shows up without
		// waiting for the next tick.
		TryShowEventIntro();
	}

	/// <summary>Opens the intro for a new event the player could join, video first when there is one.</summary>
	public void TryShowEventIntro()
	{
		// Intro opens only when no overlay of this page is already up; the preview (_eventSample)
		// never pops one, and the remaining conditions such as focus, a running game, an automated
		// run or another overlay are left to EventPage.IntroDueNow.
		if (!_eventSample && _event is { } view && !IsEventOpen && !IsEventVideoOpen
			&& EventPage.IntroDueNow(view, _getSettings().SeenEvents, IsWindowInFront(),
				IsGameRunning(), _services.Options.IsAutomatedRun, OtherOverlayOpen(),
				SeasonalThemes.IsSeasonOn(ThemeSeason.Today, Season.Halloween)))
		{
			ShowEventIntro(view);
		}
	}

	/// <summary>Remembers this event and opens its intro, the video playing first when there is one.</summary>
	private void ShowEventIntro(EventView view)
	{
		// The event is marked seen before anything opens, so a second clock tick, five seconds
		// later, does not reopen the same intro while the video is still up.
		_saveSettings(_getSettings() with
		{
			SeenEvents = EventPage.MarkSeen(view.Id, _getSettings().SeenEvents)
		});
		if (EventPage.HasVideo(view))
		{
			// The video goes first; the page opens on its own once the player lets it go.
			_eventIntroPending = true;
			PlayEventVideo();
		}
		else
		{
			IsEventOpen = true;
		}
	}

	/// <summary>Shows the event video, or a notice when a game would cover it.</summary>
	private void PlayEventVideo()
	{
		if (EventPage.HasVideo(_event) && _event?.Video?.Url is { } rawUrl
			&& Uri.TryCreate(rawUrl, UriKind.Absolute, out var url))
		{
			// When the game runs, the overlay still opens, but with no source and a notice, and
			// the browser button stays available.
			if (!EventPage.VideoMayPlay(IsGameRunning()))
			{
				// A game would cover an inside window, so the player is pointed at the
				// browser, which keeps running over a game.
				EventVideoSource = null;
				EventVideoNotice = "Le jeu est ouvert : la vidéo se regarde jeu fermé.";
				IsEventVideoOpen = true;
				return;
			}

			EventVideoNotice = null;
			EventVideoSource = url;
			IsEventVideoOpen = true;
		}
	}

	/// <summary>Closes the video and opens the event page when the intro was waiting for it.</summary>
	private void CloseEventVideo()
	{
		EventVideoSource = null;
		IsEventVideoOpen = false;
		if (_eventIntroPending)
		{
			_eventIntroPending = false;
			IsEventOpen = true;
		}
	}

	/// <summary>
	/// Called by the video view when the video fails to load or play.
	/// </summary>
	public void OnEventVideoFailed()
		=> EventVideoNotice = "La vidéo ne démarre pas pour le moment. Tu peux l'ouvrir dans ton navigateur.";

	/// <summary>The user's player reached the end of the video.</summary>
	public void OnEventVideoEnded() => CloseEventVideo();

	/// <summary>Freshens time-dependent lines; asks again when the moment comes.</summary>
	private void OnEventClock()
	{
		RaiseEventText();
		// Checked on each tick, so a video started before the game stops within about five seconds
		// of the game starting.
		if (EventVideoSource is not null && !EventPage.VideoMayPlay(IsGameRunning()))
		{
			// The game has started since the video did: stop, for the window and the motion.
			EventVideoSource = null;
			EventVideoNotice = "Le jeu est ouvert : la vidéo se regarde jeu fermé.";
		}

		TryShowEventIntro();
		// Past the deadline the page asks the server again, but only when the last ask is over 20
		// seconds old; with a 5-second clock that is at most one forced ask every 20 seconds, not
		// one per tick.
		if (_event is { } view && EventPage.Deadline(view) is { } deadline
			&& deadline <= Now() && Now() - _eventAt > TimeSpan.FromSeconds(20))
		{
			_ = RefreshEventAsync(force: true); // the lock-in or the update may have happened
		}
	}

	/// <summary>The lines that only move with the time, kept cheap to update.</summary>
	private void RaiseEventText()
	{
		Raise(nameof(EventPhaseText));
		Raise(nameof(EventBannerLine));
		Raise(nameof(EventCountdownText));
	}

	/// <summary>Tells the page the event changed.</summary>
	private void RaiseEvent()
	{
		foreach (var name in new[]
		{
			nameof(EventIsHorror), nameof(EventIsAnnounce), nameof(EventShowsBoard),
			nameof(EventCountdownText), nameof(EventStartLine), nameof(HasEvent),
			nameof(EventTitle), nameof(EventTitleEn), nameof(EventBannerLine), nameof(EventPhaseText),
			nameof(EventRulesText), nameof(EventRulesTextEn),
			nameof(HasEventRows), nameof(HasEventPrizes), nameof(EventYourLine),
			nameof(HasEventVideo), nameof(EventPoster),
			nameof(EventSampleNotice), nameof(EventBoardSubtitle), nameof(EventNeedsDrivingData)
		})
		{
			Raise(name);
		}

		CommandManager.InvalidateRequerySuggested();
	}

	/// <summary>Companies the player can request to join.</summary>
	public ObservableCollection<CompanyListRow> Companies { get; }

	/// <summary>The player's own requests and invitations.</summary>
	public ObservableCollection<InvitationRow> MyRequests { get; }

	/// <summary>Drivers asking to join, waiting for a decision.</summary>
	public ObservableCollection<RequestRow> Requests { get; }

	/// <summary>The rest of the company, for moving someone on.</summary>
	public ObservableCollection<CrewRow> Crew { get; }

	/// <summary>True once the company list has anything in it.</summary>
	public bool HasCompanies => Companies.Count > 0;

	/// <summary>True once the player's own requests have anything in it.</summary>
	public bool HasMyRequests => MyRequests.Count > 0;

	/// <summary>True once any requests are waiting, so the empty line hides instead.</summary>
	public bool HasRequests => Requests.Count > 0;

	/// <summary>True once the company has anyone else in it.</summary>
	public bool HasCrew => Crew.Count > 0;

	/// <summary>The number of requests waiting, for a player who manages the company.</summary>
	public int RequestCount => CanManage ? Me?.Company?.PendingRequests?.Count ?? 0 : 0;

	/// <summary>The count, in words.</summary>
	public string RequestCountText => Messages.CompanyRequestCount(RequestCount);

	/// <summary>
	/// True when the player manages the company and cannot invite anyone more.
	/// </summary>
	public bool IsCompanyComplete => CanManage && !CanInvite;

	/// <summary>Why the player cannot invite.</summary>
	public string CompleteText => "La compagnie est complète : retire un camionneur ou annule une invitation pour faire de la place.";

	/// <summary>What an empty request list means, for the player who owns it.</summary>
	public string NoRequestsText => "Aucune demande pour l'instant. Les autres camionneurs peuvent demander à rejoindre la tienne.";

	/// <summary>True when the player can leave, which only the creator cannot do.</summary>
	public bool CanLeave => HasCompany && !IsCreator;

	/// <summary>The optional message a join request is sent with.</summary>
	public string JoinMessage
	{
		get => _joinMessage;
		set => Set(ref _joinMessage, value);
	}

	/// <summary>True while a driver is being asked who should take over.</summary>
	public bool IsConfirmingTransfer => _transferTo is not null;

	/// <summary>The question asking who should take over.</summary>
	public string TransferQuestion
		=> _transferTo is { } driver ? Messages.CompanyConfirmTransfer(driver.DisplayName) : string.Empty;

	/// <summary>Hands the company to the driver that is being asked about.</summary>
	public ICommand ConfirmTransferCommand { get; private set; } = null!;

	/// <summary>Changes the plan and steps back out.</summary>
	public ICommand CancelTransferCommand { get; private set; } = null!;

	/// <summary>True while the question about leaving is open.</summary>
	public bool IsConfirmingLeave
	{
		get => _isConfirmingLeave;
		private set => Set(ref _isConfirmingLeave, value);
	}

	/// <summary>The question asking to leave.</summary>
	public string LeaveQuestion => "Quitter la compagnie?";

	/// <summary>Leaves the company once the player says yes.</summary>
	public ICommand ConfirmLeaveCommand { get; private set; } = null!;

	/// <summary>Changes the plan and steps back out.</summary>
	public ICommand CancelLeaveCommand { get; private set; } = null!;

	/// <summary>True when the player may take over a company whose boss has been away too long.</summary>
	public bool CanClaim => CompanyMoves.CanClaim(Me);

	/// <summary>Says the boss has been away long and the player can take over.</summary>
	public string ClaimNotice => "Ton patron ne s'est pas connecté depuis longtemps. Tu peux reprendre la direction : il restera dans la compagnie comme camionneur.";

	/// <summary>Takes the company over; the old boss stays on the crew.</summary>
	public ICommand ClaimCommand { get; private set; } = null!;

	/// <summary>Notice for a driver of a company, or null for anyone else.</summary>
	public string? SwitchNotice
		=> CompanyMoves.IsDriver(Me)
			? Messages.CompanySwitchNotice(Me!.Company!.Tag) : null;

	/// <summary>True when the player may browse the company list.</summary>
	private bool CanBrowseCompanies => CanCreateCompany || (IsConnected && CompanyMoves.IsDriver(Me));

	/// <summary>True while the step down is open.</summary>
	public bool IsSteppingDown
	{
		get => _isSteppingDown;
		private set
		{
			if (Set(ref _isSteppingDown, value))
			{
				CommandManager.InvalidateRequerySuggested();
			}
		}
	}

	/// <summary>The crew the creator can pass the company to.</summary>
	public ObservableCollection<SuccessorRow> Successors { get; }

	/// <summary>True when there is anyone to pass the company to.</summary>
	public bool HasSuccessors => Successors.Count > 0;

	/// <summary>Explains the choice, including the case nobody can take over.</summary>
	public string StepDownQuestion
		=> HasSuccessors
			? "Qui prend la direction? Par défaut, celui qui est arrivé le premier."
			: "Tu es seul dans la compagnie : la quitter la dissout.";

	/// <summary>The confirm label; dissolving when nobody is chosen to take over.</summary>
	public string StepDownConfirmText
		=> _successor is { } successor
			? Messages.CompanyConfirmStepDown(successor.DisplayName)
			: "Oui, quitter et dissoudre";

	/// <summary>Opens the successor picker.</summary>
	public ICommand StepDownCommand { get; private set; } = null!;

	/// <summary>Hands the company over and steps down.</summary>
	public ICommand ConfirmStepDownCommand { get; private set; } = null!;

	/// <summary>Changes the plan and steps back out.</summary>
	public ICommand CancelStepDownCommand { get; private set; } = null!;

	/// <summary>Builds the commands the management sections use.</summary>
	private void CreateManagementCommands()
	{
		// Each command re-checks IsBusy, so only one company action runs at a time.
		ConfirmTransferCommand = new RelayCommand(
			() => RunAsync(TransferAsync),
			() => !IsBusy && IsCreator && _transferTo is not null);
		CancelTransferCommand = new RelayCommand(() => AskTransfer(null));

		ConfirmLeaveCommand = new RelayCommand(
			() => RunAsync(async () =>
			{
				// The question is closed before the request so it cannot be confirmed twice while
				// it runs.
				IsConfirmingLeave = false;
				await ActAsync(
					client => client.LeaveCompanyAsync(CancellationToken.None),
					"Tu as quitté la compagnie.");
			}),
			() => !IsBusy && CanLeave);
		CancelLeaveCommand = new RelayCommand(() => IsConfirmingLeave = false);

		ClaimCommand = new RelayCommand(
			() => RunAsync(() => ActAsync(
				client => client.ClaimCompanyAsync(CancellationToken.None), "C'est toi le patron maintenant!")),
			() => !IsBusy && CanClaim);

		// The first successor from CompanyMoves is preselected; with none the choice stays null
		// and the confirm label turns to dissolving.
		StepDownCommand = new RelayCommand(
			() => ChooseSuccessor(CompanyMoves.Successors(Me).FirstOrDefault(), open: true),
			() => !IsBusy && IsCreator);
		ConfirmStepDownCommand = new RelayCommand(
			() => RunAsync(StepDownAsync),
			() => !IsBusy && IsCreator && IsSteppingDown);
		CancelStepDownCommand = new RelayCommand(() => IsSteppingDown = false);
	}

	/// <summary>Re-checks membership once the data is older than <see cref="MeMaxAge"/>.</summary>
	private async Task RefreshMeIfStaleAsync()
	{
		// MeMaxAge is a minimum age: a connected, idle player is asked again only when the data is
		// at least that old.
		if (IsConnected && !IsBusy && DateTimeOffset.UtcNow - _meAt >= MeMaxAge)
		{
			await RefreshMeAsync();
		}
	}

	/// <summary>Gets the whole list for the search box to filter locally.</summary>
	private async Task RefreshCompanyListAsync()
	{
		var client = _client;
		// The list is fetched while browsing is allowed or while a company is in focus.
		if (client is null || (!CanBrowseCompanies && _focus is null))
		{
			return;
		}

		// A single page of up to 100 companies starting at 0 is fetched; the search box filters
		// this list locally, so companies beyond it are not found.
		var list = await client
			.GetCompaniesAsync(CancellationToken.None, 100, 0);
		// A failed fetch keeps the previous list.
		if (list.IsOk)
		{
			_companyList = list.Value;
			FillCompanyList();
		}
	}
}
