using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using EvsaNex.App.Mvvm;
using EvsaNex.Core.Api;
using EvsaNex.Core.Community;
using EvsaNex.Core.Community.Rankings;
using EvsaNex.Core.Localization;

namespace EvsaNex.App.ViewModels;

/// <summary>
/// La section Communauté : le classement reçu du serveur, ta compagnie (créer, inviter, accepter, quitter,
/// dissoudre) et tes invitations. Tant qu'aucune vraie donnée n'est arrivée, l'onglet peut montrer un classement d'exemple.
/// </summary>
public sealed partial class CommunityViewModel : ObservableObject
{
    public async Task<CommunityResponse<MeView>> SetDrivingConsentAsync(bool accepted)
    {
        // The client is read once into a local, so every step of this call uses the same instance
        // even if another client is set during the await. The other senders below do the same.
        var client = _client;
        if (client is null || !IsConnected)
            return new CommunityResponse<MeView>(CommunityOutcome.SignedOut, null);
        var response = await client.SetDrivingConsentAsync(accepted, DrivingConsent.Wording, CancellationToken.None);
        // Me is replaced only on success. On any refusal the identity already shown stays as it
        // was.
        if (response.IsOk)
            Me = response.Value;
        return response;
    }
    /// <summary>Envoie les temps de conduite d'un trajet fini (l'opt-in conduite déjà donné).</summary>
    public async Task<CommunityResponse<DrivingReportResult>> ReportDrivingAsync(DrivingReport report)
    {
        var client = _client;
        return client is not null && IsConnected
            ? await client.ReportDrivingAsync(report, CancellationToken.None)
            : new CommunityResponse<DrivingReportResult>(CommunityOutcome.SignedOut, null);
    }
    /// <summary>Envoie les temps de service quotidiens.</summary>
    public async Task<CommunityResponse<DutyDaysResult>> ReportDutyDaysAsync(DutyDaysReport report)
    {
        var client = _client;
        return client is not null && IsConnected
            ? await client.ReportDutyDaysAsync(report, CancellationToken.None)
            : new CommunityResponse<DutyDaysResult>(CommunityOutcome.SignedOut, null);
    }
    /// <summary>
    /// Rafraîchit l'identité et la compagnie sans attendre le prochain polling du Logbook.
    /// Sans API, l'état est simplement vidé sans erreur : l'application reste utilisable.
    /// </summary>
    public async Task RefreshMeAsync()
    {
        var client = _client;
        if (client is null || !IsConnected) { Me = null; return; }
        // The timestamp is taken before the request, so a failed read still counts as a recent
        // attempt.
        _meAt = DateTimeOffset.UtcNow;
        var response = await client.GetMeAsync(CancellationToken.None);
        if (response.IsOk)
        {
            Me = response.Value;
            // The company list and then the ranking are read one after the other, and only once a
            // fresh identity has arrived.
            await RefreshCompanyListAsync();
            await RefreshRankingAsync();
        }
        else if (response.Outcome == CommunityOutcome.SignedOut)
        {
            Me = null;
            Ranking = null;
            Message = "Reconnecte-toi avec Steam pour retrouver la communauté (classement, compagnie).";
        }
        // Bindings are raised on every path except the early return, even when the request failed.
        RaiseAll();
    }
    /// <summary>Active ou coupe le partage avec la communauté.</summary>
    public async Task<CommunityOutcome> SetSharingAsync(bool sharing, int? consentVersion = null)
    {
        var client = _client;
        if (client is null || !IsConnected)
            return CommunityOutcome.SignedOut;
        var response = await client.SetSharingAsync(sharing, consentVersion, CancellationToken.None);
        if (response.IsOk)
            Me = response.Value;
        return response.Outcome;
    }
    /// <summary>
    /// Opt-in carrière : envoie tes livraisons terminées au classement.
    /// Le résultat est rendu tel quel à l'appelant.
    /// </summary>
    public async Task<CommunityResponse<ReportResult>> ReportAsync(JournalReport report)
    {
        var client = _client;
        return client is not null && IsConnected
            ? await client.ReportJournalAsync(report, CancellationToken.None)
            : new CommunityResponse<ReportResult>(CommunityOutcome.SignedOut, null);
    }
    /// <summary>Les corrections du Logbook renvoyées par le serveur.</summary>
    public async Task<CommunityResponse<LogbookCorrections>> GetCorrectionsAsync()
    {
        var client = _client;
        return client is not null && IsConnected
            ? await client.GetCorrectionsAsync(CancellationToken.None)
            : new CommunityResponse<LogbookCorrections>(CommunityOutcome.SignedOut, null);
    }
    /// <summary>Envoie ta position au serveur de la communauté.</summary>
    public async Task SendPositionAsync(PositionReport position)
    {
        var client = _client;
        if (client is not null && IsConnected)
            await client.SendPositionAsync(position, CancellationToken.None);
    }
    public CommunityLeaderboard? Board
    {
        get => _board;
        private set
        {
            // Set returns true only when the value really changes, so re-assigning the same board
            // does not refill the company lists or fire BoardChanged.
            if (Set(ref _board, value))
            {
                FillCompanyBoards();
                FillCompanyFocus();
                FillCompanyWeek();
                BoardChanged?.Invoke();
            }
        }
    }
    /// <summary>Le classement affiché a changé : l'onglet se redessine.</summary>
    public event Action? BoardChanged;
    /// <summary>
    /// Le camionneur à rappeler en tête de tableau : celui du classement de vitrine quand
    /// c'est lui qui fait foi, sinon le tien (il vient du serveur, sinon de la session).
    /// </summary>
    public string? MyPublicId => _sampleRanking?.You ?? Me?.PublicId ?? _client?.Session?.PublicId;

    public async Task RefreshBoardAsync(bool force = false)
    {
        // La vitrine : le classement vient de l'exemple, pour chaque filtre.
        if (_sampleRanking is { } sample)
        {
            // In sample mode every filter is answered locally from the sample, and the method
            // returns before any network call or freshness check.
            Board = sample.Board(BoardFilter.All);
            await RefreshFilteredBoardAsync(_ => Task.FromResult(new CommunityResponse<CommunityLeaderboard>(
                CommunityOutcome.Ok, sample.Board(_), null)));
            return;
        }
        var client = _client;
        // This reads as (!force && recent). Without force, a read within BoardMaxAge of the last
        // attempt is skipped. With force, only a missing client stops it.
        if (client is null || !force && DateTimeOffset.UtcNow - _boardAt < BoardMaxAge) return;
        // The attempt is stamped before the request, so a failing server is not polled again until
        // BoardMaxAge has passed.
        _boardAt = DateTimeOffset.UtcNow;
        // The cards info starts now and is awaited only at the end, so it runs alongside the board
        // reads.
        var info = RefreshCardsInfoAsync(client);
        // Le classement et le filtre déjà visible sont demandés en même temps.
        var boardTask = client.GetLeaderboardAsync(CancellationToken.None);
        var earlyFilter = FilterToRead();
        // The filter currently on screen is requested at the same time as the main board. Its task
        // is reused below instead of being sent twice.
        var earlyRead = earlyFilter is null ? null : ReadFilterAsync(client, earlyFilter, fresh: true);
        var first = await boardTask;
        // The offline flag follows only the main board read, not the filtered reads.
        LastBoardFailed = !first.IsOk;
        if (first.IsOk)
        {
            Board = first.Value;
            // _boardOkAt moves only on success, so IsBoardFresh ignores failed attempts.
            _boardOkAt = DateTimeOffset.UtcNow;
        }
        // Le filtre déjà demandé est repris tel quel ; les autres sont lus maintenant.
        await RefreshFilteredBoardAsync(ranking
            => earlyRead is not null && ranking == earlyFilter ? earlyRead
                : ReadFilterAsync(client, ranking, fresh: true));
        await info;
    }
    /// <summary>Vrai si la dernière lecture du classement a échoué : l'onglet montre alors son état « hors-ligne ».</summary>
    public bool LastBoardFailed { get; private set; }
    /// <summary>Vrai si le classement réel date de moins que <paramref name="age"/> : pas la peine de le reprendre.</summary>
    public bool IsBoardFresh(TimeSpan age)
        => _sampleRanking is not null || _board is not null && DateTimeOffset.UtcNow - _boardOkAt < age;
    /// <summary>
    /// Montre un classement-exemple tant qu'aucune vraie donnée n'est arrivée du serveur.
    /// </summary>
    public void ShowSampleBoard(CommunityLeaderboard board) => Board = board;
    /// <summary>Vrai quand le classement affiché vient d'une série d'exemple.</summary>
    public bool HasSampleRanking => _sampleRanking is not null;
    /// <summary>
    /// Vitrine locale : le classement et le rang viennent de la série d'exemple.
    /// </summary>
    public void ShowSampleRanking(SampleRanking sample)
    {
        _sampleRanking = sample;
        Board = sample.Board(BoardFilter.All);
        Ranking = sample.Ranking;
        // The refresh is not awaited. In sample mode it completes from local data and never
        // reaches the network.
        RefreshBoardAsync(force: true);
    }
    public ObservableCollection<BoardRow> CompanyBestHabits { get; } = [];
    public ObservableCollection<BoardRow> CompanyTopEarners { get; } = [];
    public bool HasCompanyBoard => CompanyBestHabits.Count > 0;

    /// <summary>
    /// One board row per company, in the board's order; the row carries the company's id, and so
    /// opens its card, only while the cards are open.
    /// </summary>
    private static IEnumerable<BoardRow> CompanyRows(IReadOnlyList<CompanyBoardEntry>? entries, long? mine, bool open,
        Func<CompanyBoardEntry, string> value, Func<CompanyBoardEntry, string> detail) =>
        (entries ?? []).Select((entry, index) => new BoardRow(index + 1, $"{entry.Name}  [{entry.Tag}]",
            value(entry), detail(entry), entry.CompanyId == mine, CompanyId: open ? entry.CompanyId : null));

    /// <summary>Les deux palmarès de compagnies.</summary>
    private void FillCompanyBoards()
    {
        var mine = Me?.Company?.Id;
        var open = AreCardsOpen;
        var board = ShownBoard;
        Replace(CompanyBestHabits, CompanyRows(board?.CompanyBestHabits, mine, open, entry => $"{entry.OffencesPer1000Km:0.0}",
            entry => $"infractions par 1000 km  ·  {Messages.FormatKm(entry.DistanceKm)}  ·  {entry.Members} camionneur(s)"));
        Replace(CompanyTopEarners, CompanyRows(board?.CompanyTopEarners, mine, open, entry => Messages.FormatMoney(entry.Revenue),
            entry => $"{entry.Deliveries} livraison(s)  ·  {entry.Members} camionneur(s)"));
        Raise(nameof(HasCompanyBoard));
    }
    // ------------------------------------------------------------------
    // Compagnie
    // ------------------------------------------------------------------
    /// <summary>
    /// Vrai quand tu es dans une compagnie.
    /// </summary>
    public bool HasCompany => Me?.Company is not null;
    /// <summary>Vrai quand c'est toi qui as créé la compagnie.</summary>
    public bool IsCreator => Me?.Company is { } company && company.CreatorPublicId == Me.PublicId;
    /// <summary>
    /// Vrai quand tu peux en fonder une : connecté, identifié et encore sans compagnie.
    /// </summary>
    public bool CanCreateCompany => IsConnected && Me is not null && !HasCompany;
    public string CompanyTitle => Me?.Company is { } company
        ? $"{company.Name.ToUpperInvariant()}  [{company.Tag}]"
        : _sampleMembers != null ? $"{"Transport Exemple".ToUpperInvariant()}  [EX]" : "CRÉE TA COMPAGNIE";
    public string CompanySeats => Me?.Company is { } company
        ? Messages.CompanySeats(company.Members.Count, company.MaxMembers)
        : _sampleMembers != null ? Messages.CompanySeats(_sampleMembers.Count, CompanyMax) : Messages.CompanySeats(1, CompanyMax);
    /// <summary>
    /// Without a company, 3 seats are assumed for the titles, the pitch and the seat grid.
    /// </summary>
    private int CompanyMax => Me?.Company?.MaxMembers ?? CommunityFacts.CompanyMaxMembers;
    public string CompanyKicker => Messages.CompanyKicker(CompanyMax);
    public string CompanyPitch => Messages.CompanyPitch(CompanyMax);
    public string? CompanyNotice => _sampleMembers != null ? null : HasApi
        ? IsConnected ? null /* la liste vide parle d'elle-même */ : "Reconnecte-toi avec Steam pour retrouver la communauté (classement, compagnie)."
        : "Les compagnies arrivent avec le serveur de la communauté : bientôt dans ton Logbook.";
    public ObservableCollection<SeatRow> Seats { get; } = [];
    public ObservableCollection<InvitationRow> Received { get; } = [];
    public ObservableCollection<InvitationRow> Pending { get; } = [];
    public ObservableCollection<CandidateRow> Candidates { get; } = [];
    public bool HasReceived => Received.Count > 0;
    public bool HasPending => Pending.Count > 0;
    public bool HasCandidates => Candidates.Count > 0;
    /// <summary>
    /// Pending invitations hold seats. With 2 members, 1 invitation pending and a maximum of 3, no
    /// further invitation is offered.
    /// </summary>
    public bool CanInvite => CanManage && Me?.Company is { } company
                             && company.Members.Count + company.PendingInvitations.Count < company.MaxMembers;
    public string NewCompanyName { get => _newCompanyName; set => Set(ref _newCompanyName, value); }
    public string NewCompanyTag
    {
        get => _newCompanyTag;
        // The tag is stored uppercase as it is typed, so the bound field shows the stored form.
        set => Set(ref _newCompanyTag, value.ToUpperInvariant());
    }
    public string InviteName { get => _inviteName; set => Set(ref _inviteName, value); }
    public bool IsConfirmingDisband
    {
        get => _isConfirmingDisband;
        private set => Set(ref _isConfirmingDisband, value);
    }
    public ICommand CreateCompanyCommand { get; }
    public ICommand InviteCommand { get; }
    public ICommand LeaveCommand { get; }
    public ICommand DisbandCommand { get; }
    public ICommand ConfirmDisbandCommand { get; }
    public ICommand CancelDisbandCommand { get; }
    private void FillCompany()
    {
        var me = _me;
        var company = me?.Company;
        var max = company?.MaxMembers ?? CommunityFacts.CompanyMaxMembers;
        var rows = new List<SeatRow>();
        if (company is not null)
        {
            // Le créateur toujours en premier, puis par date d'arrivée.
            foreach (var member in company.Members.OrderByDescending(m => m.IsCreator).ThenBy(m => m.JoinedAt))
            {
                var line = SeatRole(member);
                rows.Add(new SeatRow(rows.Count + 1, member.DisplayName,
                    member.IsInactive ? $"{line}  ·  INACTIF" : line,
                    false, member.PublicId == me.PublicId, member.PublicId));
            }
        }
        // Invitations fill only the seats left after members. If the members already reach max,
        // Math.Max keeps the count at zero, not negative.
        foreach (var pending in (company?.PendingInvitations ?? []).Take(Math.Max(0, max - rows.Count)))
            rows.Add(new SeatRow(rows.Count + 1, pending.ToDisplayName, "INVITÉ, EN ATTENTE", true, false));
        // The remaining seats are padded up to max. Without a company, the first empty seat stands
        // for you as the future creator.
        while (rows.Count < max)
            rows.Add(new SeatRow(rows.Count + 1,
                company is null && rows.Count == 0 ? "toi, qui crées la compagnie" : "un camionneur de ton choix",
                company is null && rows.Count == 0 ? Messages.CompanyRoleManager(UiEnglish) : "PLACE LIBRE", true, false));
        FillIdentity(company);
        Replace(Seats, rows);
        Replace(Received, (me?.Invitations ?? []).Select(ReceivedRow));
        Replace(Pending, company?.PendingInvitations.Select(invitation => new InvitationRow(
            Messages.CompanyPendingLine(invitation), null, null,
            new RelayCommand(() => RunAsync(() => ActAsync(
                client => client.CancelInvitationAsync(invitation.Id, CancellationToken.None),
                "Invitation annulée."))), "Accepter")) ?? []);
        FillManagement(me, company);
        FillCompanyBoards();
        FillCompanyWeek();
    }

    private InvitationRow ReceivedRow(EvsaNex.Core.Community.InvitationView inv)
    {
        var current = _me?.Company;
        var decline = new EvsaNex.App.Mvvm.RelayCommand(() =>
            RunAsync(() => ActAsync(client => client.DeclineInvitationAsync(inv.Id, System.Threading.CancellationToken.None),
                "Invitation refusée.")));
        // Un dirigeant ne peut pas accepter tant qu'il tient sa propre compagnie.
        if (current is not null && !EvsaNex.Core.Community.CompanyMoves.MayJoinAnother(_me))
            return new InvitationRow(
                Messages.CompanyInvitationLine(inv),
                null, decline, null, "Accepter",
                "Tu diriges ta compagnie : cède la direction ou quitte ton poste avant d'accepter.");
        // When you already belong to a company, accepting asks the server to leave it in the same
        // request, and the button names the company being left.
        var leaveCurrent = current is not null;
        return new InvitationRow(Messages.CompanyInvitationLine(inv),
            new EvsaNex.App.Mvvm.RelayCommand(() => RunAsync(()
                => ActAsync(client => client.AcceptInvitationAsync(inv.Id, System.Threading.CancellationToken.None, leaveCurrent),
                    "Bienvenue dans la compagnie!"))),
            decline, null, leaveCurrent ? Messages.CompanyAcceptAndLeave(current!.Tag) : "Accepter");
    }
    private async Task CreateCompanyAsync()
    {
        await ActAsync(client => client.CreateCompanyAsync(NewCompanyName.Trim(), NewCompanyTag.Trim(), CancellationToken.None),
            Messages.CompanyCreated);
        // The form is cleared only if a company now exists, so a refused name or tag stays
        // editable.
        if (HasCompany) (NewCompanyName, NewCompanyTag) = (string.Empty, string.Empty);
    }
    private async Task InviteAsync(string? displayName, string? publicId)
    {
        var client = _client;
        if (client is null) return;
        // Les candidats d'une recherche précédente s'effacent.
        Replace(Candidates, []);
        var response = await client.InviteAsync(
            publicId is null ? displayName?.Trim() : null, publicId, CancellationToken.None);
        if (response.IsOk)
        {
            InviteName = string.Empty;
            Message = Messages.CompanyInvitationSent;
            await RefreshMeAsync();
        }
        else if (response.ErrorCode == "ambiguous_name" && response.Error?.Candidates is { Count: > 0 } candidates)
        {
            Message = "Plusieurs camionneurs portent ce nom : choisis le bon.";
            Replace(Candidates, candidates.Select(candidate => new CandidateRow(
                candidate.DisplayName, candidate.CompanyTag,
                new RelayCommand(() => RunAsync(() => InviteAsync(null, candidate.PublicId))))));
        }
        else
            Message = Explain(response.Outcome, response.ErrorCode);
        Raise(nameof(HasCandidates));
    }

    private async Task ActAsync(Func<CommunityApiClient, Task<CommunityResponse<MeView>>> action, string done)
    {
        var client = _client;
        if (client is null) return;
        // Only responses that carry a MeView come here. On success the new identity replaces the
        // old one directly.
        var response = await action(client);
        if (response.IsOk)
        {
            Me = response.Value;
            Message = done;
            // Neither refresh is awaited, so the confirmation shows at once and the lists update
            // when the calls return.
            RefreshBoardAsync(force: true); // la compagnie a changé : le classement aussi
            RefreshCompanyListAsync();
        }
        else
        {
            Message = Explain(response.Outcome, response.ErrorCode, response.Status);
            // Un état périmé ne doit pas rester affiché : on relit l'état du serveur.
            await RefreshMeAsync();
        }
    }
    private string Explain(CommunityOutcome outcome, string? code, System.Net.HttpStatusCode? status = null) => outcome switch
    {
        CommunityOutcome.Offline or CommunityOutcome.ServerError
            => "Le serveur de la communauté ne répond pas pour l'instant. Ton Logbook continue sur ce PC.",
        CommunityOutcome.SignedOut => "Reconnecte-toi avec Steam pour retrouver la communauté (classement, compagnie).",
        CommunityOutcome.TooFast => "Le serveur de la communauté est occupé : réessaie dans une minute.",
        _ => Messages.CommunityRefusal(code, status, UiEnglish)
    };
    /// <summary>
    /// This is async void for command handlers. IsBusy drops a second click while an action runs.
    /// Only the listed exceptions are caught; any other one escapes on the UI context.
    /// </summary>
    private async void RunAsync(Func<Task> action)
    {
        if (IsBusy) return;
        IsBusy = true;
        try { await action(); }
        catch (Exception ex) when (ex is HttpRequestException or OperationCanceledException or InvalidOperationException)
        {
            _services.Log.Error("Community action failed", ex);
            Message = "Le serveur de la communauté ne répond pas pour l'instant. Ton Logbook continue sur ce PC.";
        }
        finally { IsBusy = false; RaiseCompany(); }
    }

    /// <summary>
    /// Le mot de passe du serveur de jeu.
    /// <c>null</c> sans connexion ou quand le serveur ne le donne pas :
    /// l'appelant affiche alors le texte de secours.
    /// </summary>
    public async Task<string?> GetServerPasswordAsync(string serverId)
    {
        var client = _client;
        if (client is null || !IsConnected) return null;
        var response = await client.GetServerPasswordAsync(serverId, CancellationToken.None);
        // An unreachable server is expected and not logged. Other refusals are logged with their
        // code. Any failure returns null.
        if (!response.IsOk && response.Outcome != CommunityOutcome.Offline)
            _services.Log.Info($"Server password for {serverId} not given: {response.Outcome} {response.ErrorCode}");
        return response.Value?.Password;
    }
    public bool IsEraseOpen { get => _isEraseOpen; set => Set(ref _isEraseOpen, value); }
    public string EraseTitle => "Effacer mes données du serveur";
    public string EraseLead => "Tes trajets, tes infractions, tes semaines, ta place dans une compagnie (et ta compagnie, si c'est toi qui la diriges) et toutes tes connexions sont effacés tout de suite.";
    public string EraseKeptTitle => "Ce qui reste :";
    public IReadOnlyList<string> EraseKept { get; } =
    [
        "les lignes du logbook déjà reçues dans des semaines publiées — le compteur de communauté en dépend, elles n'ont plus de lien avec toi ;",
        "la formation de conduite — si tu l'as, fournie par Centre Alphaville : voir ses messages privés dans tes réglages."
    ];
}
