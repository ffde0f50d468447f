using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using EvsaNex.App.Mvvm;
using EvsaNex.Core.Api;
using EvsaNex.Core.Community;
using EvsaNex.Core.Community.Cards;
using EvsaNex.Core.Community.Rankings;
using EvsaNex.Core.IO;
using EvsaNex.Core.Journal;
using EvsaNex.Core.Localization;
using EvsaNex.Core.Manifest;
using EvsaNex.Core.Settings;
using EvsaNex.Core.Steam;

namespace EvsaNex.App.ViewModels;

/// <summary>
/// Le compte, le classement et les convois de la communauté, tels que le serveur les donne.
/// </summary>
public sealed partial class CommunityViewModel : ObservableObject
{
    /// <summary>Les couleurs et les emblèmes proposés pour l'identité du dorlavan.</summary>
    private void FillIdentityChoices()
    {
        // Le rail du picker s'accorde à la couleur du dorlavan telle qu'elle paraîtra partout.
        var accent = CompanyLook.BrushOf(_chosenColour);

        // Every row is rebuilt instead of having its flag toggled, so exactly one row carries the
        // selection. The emblem rows take the chosen colour as their accent, read before the rows
        // are made.
        Replace(IdentityColours, CompanyIdentity.Palette.Select(colour => new IdentityChoiceRow(
            colour.Id, Messages.CompanyChoiceName(colour.Fr, colour.En, UiEnglish), CompanyLook.BrushOf(colour.Id), null,
            colour.Id == _chosenColour, new RelayCommand(() => Choose(colour: colour.Id)))));

        Replace(IdentityEmblems, CompanyIdentity.Emblems.Select(emblem => new IdentityChoiceRow(
            emblem.Id, Messages.CompanyChoiceName(emblem.Fr, emblem.En, UiEnglish), accent, CompanyLook.EmblemOf(emblem.Id),
            emblem.Id == _chosenEmblem, new RelayCommand(() => Choose(emblem: emblem.Id)))));

        CommandManager.InvalidateRequerySuggested();
    }

    /// <summary>Active un choix ; le prendre une deuxième fois le remet à « Aucun ».</summary>
    private void Choose(string? colour = null, string? emblem = null)
    {
        // Choosing the active colour again clears it. Passing null leaves that part unchanged, so
        // one call changes only the colour or only the emblem.
        if (colour is not null) _chosenColour = _chosenColour == colour ? null : colour;
        if (emblem is not null) _chosenEmblem = _chosenEmblem == emblem ? null : emblem;
        FillIdentityChoices();
    }

    /// <summary>Le même nom de rôle qu'à la carte et à la lecture — un seul traducteur, pour que ça ne dérive pas.</summary>
    private string SeatRole(CompanyMemberView member) => RoleName(member.IsCreator, member.Role == "deputy");

    /// <summary>Langue de l'interface, prise au moment où la fiche se remplit.</summary>
    private bool UiEnglish => Messages.IsEnglish(_getSettings().Language);

    /// <summary>Le nom du rôle : gérant, adjoint ou camionneur.</summary>
    private string RoleName(bool isManager, bool isDeputy)
    {
        if (isManager) return Messages.CompanyRoleManager(UiEnglish);
        return isDeputy ? Messages.CompanyRoleDeputy(UiEnglish) : Messages.CompanyRoleDriver(UiEnglish);
    }

    /// <summary>Où en est la saison, chez les compagnies.</summary>
    public string SeasonCompaniesKicker => Messages.SeasonCompaniesKicker(UiEnglish);

    /// <summary>La règle du classement, dite sur la page.</summary>
    public string SeasonCompaniesNote => Messages.SeasonCompaniesNote(UiEnglish);

    /// <summary>Les podiums — seulement ceux qu'il y a. Une liste vide ne s'affiche pas, elle se tait.</summary>
    public IReadOnlyList<SeasonCompanyBoardView> SeasonCompanyBoards
    {
        get
        {
            var companies = _seasonPodiums?.Companies;
            if (companies is null) return Array.Empty<SeasonCompanyBoardView>();
            var boards = new List<SeasonCompanyBoardView>();
            // Lists with an empty podium are skipped, so HasSeasonCompanies is false when every
            // list is empty.
            foreach (var podium in companies.Where(podium => podium.Podium.Count > 0))
            {
                var title = Messages.SeasonCompanyListTitle(podium.List, UiEnglish);
                var lines = new List<CompanyPodiumLine>();
                lines.AddRange(podium.Podium.Select(line =>
                    new CompanyPodiumLine(Messages.SeasonCompanyLine(podium.List, line, UiEnglish),
                        CompanyLook.BrushOf(line.Colour), CompanyLook.EmblemOf(line.Emblem), line.Disbanded)));
                boards.Add(new SeasonCompanyBoardView(title, lines));
            }
            return boards;
        }
    }

    public bool HasSeasonCompanies => SeasonCompanyBoards.Count > 0;

    /// <summary>Tout l'habillage de la fiche dépend des mêmes deux réponses ; on les dit ensemble.</summary>
    private void RaiseRolesAndIdentity()
    {
        Raise(nameof(HasRolesAndIdentity));
        Raise(nameof(IsDeputy));
        Raise(nameof(CanManage));
        Raise(nameof(ManagementLead));
        Raise(nameof(DeputyLead));
        Raise(nameof(CompanyAccent));
        Raise(nameof(CompanyEmblem));
        Raise(nameof(HasCompanyEmblem));
        Raise(nameof(CanEditIdentity));
        Raise(nameof(IsRenameRequired));
        Raise(nameof(CanRename));
        Raise(nameof(RenameNotice));
    }

    /// <summary>Les lignes de la semaine de la compagnie, une par camionneur.</summary>
    public ObservableCollection<CompanyWeekRow> CompanyWeekRows { get; } = new();

    public bool HasCompanyWeek => CompanyWeekRows.Count > 0;

    public string CompanyWeekTitle => Messages.CompanyWeekTitle(_board?.Week);

    public string CompanyWeekNote =>
        "Ce que chaque camionneur de ta compagnie a livré cette semaine, tel que le classement le montre déjà : rien de plus. Un camionneur qui n'a pas de fiche publique (il ne partage pas son Logbook, ou il n'a pas encore accepté la mise à jour du partage de conduite) n'a pas de chiffres.";

    public string CompanyWeekRevenue { get; private set; } = "—";
    public string CompanyWeekDeliveries { get; private set; } = "—";
    public string CompanyWeekDistance { get; private set; } = "—";
    public string CompanyWeekShare { get; private set; } = string.Empty;

    /// <summary>
    /// La fiche du mode démonstration — une compagnie pour montrer l'alerte de permis, sans en
    /// avoir une.
    /// </summary>
    public void ShowSampleCompany(IReadOnlyList<CompanyMemberView> members, string you)
    {
        _sampleMembers = members;
        _sampleYou = you;

        // The creator sits first and the others follow by join date. Free seats pad the list up to
        // CompanyMax and are never marked as yours.
        var seats = members.OrderByDescending(member => member.IsCreator).ThenBy(member => member.JoinedAt)
            .Select((member, index) => new SeatRow(
                index + 1,
                member.DisplayName,
                SeatRole(member),
                IsFree: false,
                IsYou: member.PublicId == you,
                PublicId: member.PublicId)).ToList();
        while (seats.Count < CompanyMax)
            seats.Add(new SeatRow(seats.Count + 1, "un camionneur de ton choix", "PLACE LIBRE", IsFree: true, IsYou: false));

        Replace(Seats, seats);
        Raise(nameof(CompanyTitle));
        Raise(nameof(CompanySeats));
        Raise(nameof(CompanyNotice));

        FillCompanyWeek();
    }

    /// <summary>Notre permis arrive du poste, pas du serveur ; la bande se refait avec lui.</summary>
    public void SetOwnPermit(MemberPermit? permit)
    {
        // The same permit set again does nothing, so no needless rebuild runs.
        if (permit == _ownPermit) return;
        _ownPermit = permit;
        var members = Me?.Company?.Members ?? _sampleMembers ?? Array.Empty<CompanyMemberView>();
        RebuildCompanyWeek(members);   // toute seule : la bande n'attend pas les cartes du serveur
    }

    private void FillCompanyWeek()
    {
        var members = Me?.Company?.Members ?? _sampleMembers ?? Array.Empty<CompanyMemberView>();

        _memberCards.ForWeek(_board?.Week);

        RebuildCompanyWeek(members);
        _ = FetchMemberWeeksAsync(members);
    }

    /// <summary>On peut la redire à chaque arrivée d'une carte ou d'un permis.</summary>
    private void RebuildCompanyWeek(IReadOnlyList<CompanyMemberView> members)
    {
        var you = _sampleYou ?? MyPublicId;
        // The stored cards and permits are only those kept for the current board week, because
        // FillCompanyWeek calls ForWeek first; this rebuild can therefore run again on every card
        // or permit without re-fetching anything.
        var lines = CompanyWeek.Of(members, you, _board, _memberCards.Weeks, _memberCards.Permits, PermitMax, _ownPermit);

        // La part de chacun, en pour cent du total.
        var total = lines.Sum(line => line.Revenue);
        // Percentages gets the revenues in the same order as lines, so percents[index] always
        // belongs to the row built at that index.
        var percents = Accounts.Percentages(lines.Select(line => line.Revenue).ToList());
        // The bar width is each revenue divided by the largest one, with a floor of 1 so that an
        // empty week or an all-zero week never divides by zero. Example: revenues 800 and 200 give
        // bars of 1.0 and 0.25.
        var top = Math.Max(1L, lines.Select(line => line.Revenue).DefaultIfEmpty(0).Max());
        Replace(CompanyWeekRows, lines.Select((line, index) => new CompanyWeekRow(
            Name: line.Name,
            Role: SeatRole(line.Member),
            Value: line.HasCounts ? Messages.FormatMoney(line.Revenue) : "—",
            Detail: line.HasCounts ? $"{Messages.DriverDeliveries(line.Deliveries)}  ·  {Messages.FormatKm(line.DistanceKm)}" : "—",
            Fraction: (double)line.Revenue / top,
            Percent: total > 0 ? Messages.FormatShareOf(percents[index]) : string.Empty,
            IsYou: line.IsYou,
            IsShared: line.HasCounts,
            // Lines with figures come first, best revenue first, so their index is their place.
            Place: line.HasCounts ? index + 1 : 0,
            Deliveries: line.HasCounts ? line.Deliveries.ToString(System.Globalization.CultureInfo.InvariantCulture) : "—",
            Distance: line.HasCounts ? Messages.FormatKm(line.DistanceKm) : "—",
            HasPermit: line.Permit is not null,
            PermitText: line.Permit is { } permit ? Messages.DispatchPermit(permit) : string.Empty,
            PermitPoints: line.Permit?.Points ?? 0,
            PermitMax: line.Permit?.Max ?? 0,
            IsPermitSuspended: line.Permit?.IsSuspended ?? false)));

        var shown = lines.Where(line => line.HasCounts).ToList();
        // A "—" appears only when no line has counts. Revenue uses the total of every line, while
        // deliveries and distance add up only the lines that have counts.
        CompanyWeekRevenue = shown.Count == 0 ? "—" : Messages.FormatMoney(total);
        CompanyWeekDeliveries = shown.Count == 0 ? "—" : shown.Sum(line => line.Deliveries).ToString(System.Globalization.CultureInfo.InvariantCulture);
        CompanyWeekDistance = shown.Count == 0 ? "—" : Messages.FormatKm(shown.Sum(line => line.DistanceKm));
        // The total row shows a 100 share only when there is revenue to split; a zero week leaves
        // the share empty.
        CompanyWeekShare = total > 0 ? Messages.FormatShareOf(100) : string.Empty;

        Raise(nameof(HasCompanyWeek));
        Raise(nameof(CompanyWeekTitle));
        Raise(nameof(CompanyWeekShare));
        Raise(nameof(CompanyWeekRevenue));
        Raise(nameof(CompanyWeekDeliveries));
        Raise(nameof(CompanyWeekDistance));
    }

    /// <summary>Le seuil du permis, celui des règles intégrées.</summary>
    private static int PermitMax => JournalRules.BuiltIn.Saaq.Threshold;

    /// <summary>Les cartes manquantes des membres, en une fois, et la ligne se repaint dès qu'elles reviennent.</summary>
    private async Task FetchMemberWeeksAsync(IReadOnlyList<CompanyMemberView> members)
    {
        var client = _client;
        // The sample company is never sent to the server, even when a client is attached.
        if (client is null || _sampleMembers is not null) return; // démonstration : rien à demander

        // A member may need both a week card and a permit card; Distinct with ordinal comparison
        // asks for that id only once.
        var ids = CompanyWeek.CardsToFetch(members, _board)
            .Concat(CompanyWeek.PermitCardsToFetch(members, MyPublicId))
            .Distinct(StringComparer.Ordinal).ToList();
        // ToAsk takes the current time, so ids answered recently can be filtered out. Every id is
        // marked as asked before the first await, so a second fill that runs during the requests
        // does not ask for the same ids again.
        var ask = _memberCards.ToAsk(ids, DateTimeOffset.UtcNow);
        if (ask.Count == 0) return;
        foreach (var id in ask) _memberCards.Asking(id);

        foreach (var id in ask)
        {
            // Requests go one at a time, in order. A not-found answer is still recorded through
            // Answered, with its own flag, so the card is not treated as missing.
            var response = await client.GetDriverAsync(id);
            _memberCards.Answered(id, response.Outcome, response.IsOk ? response.Value.Week : null,
                response.Status == HttpStatusCode.NotFound, DateTimeOffset.UtcNow,
                response.IsOk ? response.Value.Permit : null);      // ce que ce camionneur a déclaré
        }
        // The repaint waits until every card has come back. FillCompanyWeek also starts a new
        // fetch, which ends quickly once ToAsk has nothing left to return.
        FillCompanyWeek();
    }

    public event Action? StatusUpdated;

    /// <summary>Le compte n'existe plus au serveur.</summary>
    public event Action? ErasedOnServer;

    public bool HasApi => _client is not null;

    /// <summary>La communauté est connectée : le client tient une session ouverte.</summary>
    public bool IsConnected => _client?.IsSignedIn == true;

    /// <summary>Steam est confirmé, mais la communauté n'est pas connectée.</summary>
    public bool NeedsSignIn => HasApi && _steamId is not null && !IsConnected;

    public string AccountStatusText => NeedsSignIn
        ? "Steam confirmé · communauté à reconnecter"
        : IsConnected
            ? "✔ Connecté à la communauté"
            : "✔ Connecté avec Steam";

    private string _message = Messages.Idle;
    public string Message { get => _message; private set => Set(ref _message, value); }

    private bool _isBusy;
    public bool IsBusy
    {
        get => _isBusy;
        private set { if (Set(ref _isBusy, value)) CommandManager.InvalidateRequerySuggested(); }
    }

    public CommunityManifest? Manifest { get; private set; }

    public void Attach(CommunityManifest? manifest)
    {
        Manifest = manifest;
        var url = manifest?.ApiUrl;
        // Attaching the same URL again only refreshes Manifest. The client, the poller and the
        // session are kept.
        if (url == _apiUrl) return;

        // The old poller is stopped and the old client's handler is removed before they are
        // replaced, so events from the previous server do not reach this view model.
        StopPolling();
        if (_client is not null) _client.SessionChanged -= OnSessionChanged;

        _apiUrl = url;
        _client = url is null
            ? null
            : new CommunityApiClient(_http, url, new CommunityClientOptions { Client = $"EvsaNex/{Version}" });
        _poller = _client is null ? null : new CommunityStatusPoller(_client.GetStatusAsync);
        if (_client is not null)
        {
            _client.SessionChanged += OnSessionChanged;
            // Poller events can arrive off the UI thread, so every refresh they trigger is posted
            // to _ui.
            _poller!.Updated += (_, _) => UiThread.PostOr(_ui, () =>
            {
                Raise(nameof(ApiReachable));
                StatusUpdated?.Invoke();
                RefreshMeIfStaleAsync();
                RefreshConvoysAsync(force: false);
                RefreshEventAsync(force: false);
            });
            _services.Log.Info($"Community API: {url}");
        }
        // Whatever was shown came from the previous server and is cleared before the session is
        // restored. Only the demonstration ranking is kept, if one exists.
        Me = null;
        Board = _sampleRanking?.Board(BoardFilter.All);
        Convoys = null;
        ApplyEvent(null, null);
        RestoreSession();
        RaiseAll();
        RefreshMeAsync();
        RefreshBoardAsync(force: true);
        RefreshConvoysAsync(force: true);
        RefreshEventAsync(force: true);
        OpenPendingDriver();
        ClientAttached?.Invoke();
    }

    public void SetIdentity(ulong? steamId)
    {
        if (steamId == _steamId) return;
        var previous = _steamId;
        _steamId = steamId;
        Me = null;

        // Plus de compte : on efface le jeton gardé de l'ancien et on ferme la session déjà montée.
        if (steamId is null && previous is not null)
        {
            // An empty token is saved for the account that is leaving, so its sign-in is not
            // restored on a later start.
            SaveToken(previous.Value, null);
            if (_client?.IsSignedIn == true) _client.SignOutAsync();
        }
        else
        {
            RestoreSession();
        }
        RaiseAll();
        RefreshMeAsync();
        RefreshEventAsync(force: true);
    }

    private void RestoreSession()
    {
        if (_client is null) return;
        var sid = _steamId?.ToString(System.Globalization.CultureInfo.InvariantCulture);
        // If the session already belongs to this Steam id, it is kept. Forgetting it would throw
        // away a live session.
        if (_client.Session is { } s && s.SteamId == sid) return; // rien à changer

        // _isRestoring makes OnSessionChanged ignore the Forget and Restore calls below. Without
        // it, Forget would write an empty token over the one about to be read.
        _isRestoring = true;
        try
        {
            _client.Forget();
            // The client has already been forgotten at this point, so an untrusted URL is left
            // with no session at all.
            if (!TrustedApi.MayReceiveInstallToken(_apiUrl))
            {
                // Une URL qui n'est pas de cette version : on ne lui remet pas le jeton.
                _services.Log.Error($"Community API {_apiUrl} is not one of this build's: the saved sign-in is not sent to it.");
                return;
            }
            var saved = _steamId is { } steamId
                ? LocalSecret.Unprotect(_getSettings().PreferencesOf(steamId).ProtectedInstallToken)
                : null;
            // The saved token is restored only when it unprotects to a value. If it was saved on
            // another account or another machine, it may not unprotect, and the user has to sign
            // in again.
            if (saved is not null) _client.Restore(sid!, saved);
        }
        finally { _isRestoring = false; }
    }

    /// <summary>La session du client a changé : on garde son jeton pour ce compte.</summary>
    private void OnSessionChanged(CommunitySession? session)
    {
        // La remise du jeton et l'invalidation qui suit ne sont pas un départ de l'utilisateur ;
        // on ne réécrit pas ce qu'on vient de lire.
        if (_isRestoring) return;
        UiThread.PostOr(_ui, () =>
        {
            // The session's own Steam id wins over ours. It is parsed with NumberStyles.None, so
            // signs, spaces and separators are refused and the code falls back to _steamId.
            var steamId = session is not null && ulong.TryParse(session.SteamId, System.Globalization.NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture, out var parsed)
                ? parsed
                : _steamId;
            // A session for an account other than the current one is dropped, so one account's
            // token is never stored under another account.
            if (steamId is not { } sid || (_steamId is { } current && current != sid)) return;

            // Le jeton ne va qu'à une URL de cette version.
            if (TrustedApi.MayReceiveInstallToken(_apiUrl)) SaveToken(sid, session?.InstallToken);
            if (session is null)
            {
                // Le serveur a refusé la session : le compte affiché part.
                Me = null;
            }
            RaiseAll();
        });
    }

    private void SaveToken(ulong steamId, string? installToken)
    {
        var settings = _getSettings();
        var current = settings.PreferencesOf(steamId);
        // A token that cannot be protected is stored as empty, never as plain text.
        var combined = installToken is not null ? LocalSecret.Protect(installToken) ?? string.Empty : string.Empty;
        // Settings are written only when the stored value actually changes.
        if (combined != current.ProtectedInstallToken) _saveSettings(settings.WithPreferences(steamId, current with { ProtectedInstallToken = combined }));
    }

    /// <summary>Demande le défi de connexion au serveur et prépare la suite.</summary>
    public async Task<SignInHandOff?> BeginSignInAsync(CancellationToken cancellation)
    {
        var client = _client;
        if (client is null) return null;

        var challenge = await client.StartSignInAsync(cancellation);
        if (!challenge.IsOk)
        {
            // Le serveur ne répond pas au défi : la connexion reste sur ce PC.
            _services.Log.Info($"Community sign-in challenge unavailable ({challenge.Outcome} {challenge.ErrorCode}): signing in on this PC only.");
            // The failure is read as a challenge's, so StartGate decides whether it counts as our
            // sign-in outage.
            SignInOutage = StartGate.IsOurSignInOutage(challenge.Outcome, isChallenge: true);
            return null;
        }

        // The hand-off keeps the client that issued the challenge. If Attach swaps clients in the
        // meantime, the sign-in still completes on the client that started it.
        return new SignInHandOff(challenge.Value.State, (values, token) => client.CompleteSignInAsync(values, token));
    }

    /// <summary>La connexion au serveur est en panne : la fiche reste sur ce PC.</summary>
    public bool SignInOutage
    {
        get => _signInOutage;
        private set => Set(ref _signInOutage, value);
    }

    /// <summary>Le nom de la session ouverte, s'il y en a un.</summary>
    public string? SessionName => _client?.Session?.DisplayName is { Length: > 0 } name ? name : null;

    public Task SignedIn(ulong steamId)
    {
        _steamId = steamId;
        // A successful sign-in clears an outage. A sign-in that ends without a connection leaves
        // the outage flag as it was.
        if (IsConnected) SignInOutage = false;
        RaiseAll();
        return RefreshMeAsync();
    }

    /// <summary>Le dernier état relevé du serveur, s'il est récent ; sinon rien.</summary>
    public ApiStatus? LatestStatus =>
        _poller?.Last is { } status && ApiMapping.IsRecent(status, DateTimeOffset.UtcNow) ? ApiMapping.FromCommunity(status) : null;

    /// <summary>Vrai pendant qu'on relève l'état du serveur.</summary>
    public bool IsPolling => _isPolling;

    /// <summary>Le poste peut-il joindre l'API ? Nul tant qu'on ne l'a pas essayé.</summary>
    public bool? ApiReachable => _poller switch
    {
        null => null,
        { IsOffline: true } => false,
        { LastSuccessAt: not null } => true,
        _ => null,
    };

    /// <summary>Elle ne se lit que la page dessus : fermée, on n'appelle pas le serveur pour rien.</summary>
    public void SetPolling(bool isVisible)
    {
        // Repeated calls with the same visibility do nothing, so Start and StopAsync stay paired.
        if (_poller is null || isVisible == _isPolling) return;
        _isPolling = isVisible;
        if (isVisible) _poller.Start();
        else _ = _poller.StopAsync();
    }

    /// <summary>Demande un nouveau relevé de l'état du serveur.</summary>
    public void RequestStatus() => _poller?.RequestRefresh();

    private void StopPolling()
    {
        // The stop is not awaited; _isPolling is reset straight away so the new poller can start.
        if (_poller is not null && _isPolling) _ = _poller.StopAsync();
        _isPolling = false;
    }

    public MeView? Me
    {
        get => _me;
        private set
        {
            if (Set(ref _me, value))
            {
                // The consent check comes first, so the company view and the listeners of
                // MeChanged already see the adopted settings.
                FollowServerConsent(value);
                FillCompany();
                RaiseCompany();
                RaiseEventDrivingData();
                MeChanged?.Invoke();
            }
        }
    }

    public event Action? MeChanged;

    /// <summary>Un consentement a suivi celui du serveur.</summary>
    public event Action? ConsentFollowed;

    /// <summary>
    /// Un consentement (partage du bilan ou conduite) donné — ou retiré — sur un autre poste suit
    /// d'ici, sans relancer l'app.
    /// </summary>
    private void FollowServerConsent(MeView? me)
    {
        // Each follow reads the settings fresh through _getSettings. The driving check then sees
        // whatever the sharing check has just saved.
        if (me is not null && _steamId is { } steamId)
            if (SharingConsent.FollowServer(_getSettings(), steamId, me) is { } adopted)
            {
                _saveSettings(adopted);
                _services.Log.Info($"Sharing consent follows the server: text {me.SharingConsentVersion}.");
                ConsentFollowed?.Invoke();
            }

        if (me is not null && _steamId is { } withDriving)
            if (DrivingConsent.FollowServer(_getSettings(), withDriving, me) is { } followed)
            {
                _saveSettings(followed);
                _services.Log.Info(me.DrivingConsent == DrivingConsent.Wording
                    ? "Driving-data consent given on another PC: the question comes back on this one."
                    : "Driving-data consent follows the server: withdrawn.");
                ConsentFollowed?.Invoke();
            }
    }
}
