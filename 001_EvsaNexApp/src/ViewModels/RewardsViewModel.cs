/*
 * Drives the daily rewards panel: it holds the server's view of the player's rewards
 * (`RewardsMe`), the rule texts, and the prize, question and Discord link-code state the panel
 * binds to. Telemetry passes arrive through `OnTelemetry`, which feeds the local `PlayClock` and
 * either sends a heartbeat or asks for a throttled refresh. User actions run through `RunAsync`,
 * which allows only one at a time through `IsBusy`. Most server answers replace `Me` wholesale,
 * and that raises every binding. When a sample name is configured, canned data is loaded and
 * server calls are skipped or faked.
 */
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Threading;
using EvsaNex.App.Mvvm;
using EvsaNex.Core.Community;
using EvsaNex.Core.Game;
using EvsaNex.Core.Localization;
using EvsaNex.Core.Telemetry;

namespace EvsaNex.App.ViewModels;

/// <summary>Daily rewards panel. The figures and rules come from the
/// server. The play clock runs from telemetry, not from window focus.</summary>
public sealed class RewardsViewModel : ObservableObject
{
    /// <summary>
    /// How stale the rewards view may get while the game is live before `OnTelemetry` asks for a
    /// non-forced refresh.
    /// </summary>
    private static readonly TimeSpan RefreshEvery = TimeSpan.FromMinutes(5);

    /// <summary>How long the draw animation runs before the real
    /// answer is shown. The server has answered already; the delay is
    /// only so the result gets a reveal instead of a label change.</summary>
    private static readonly TimeSpan RevealDelay = TimeSpan.FromMilliseconds(1400);

    private readonly LauncherServices _services;
    private readonly CommunityViewModel _community;
    private readonly PlayClock _clock;
    /// <summary>
    /// Ticks once a second while the panel is open, so the day-end countdown and the
    /// open-versus-rolled line keep moving without any server call.
    /// </summary>
    private readonly DispatcherTimer _countdown = new() { Interval = TimeSpan.FromSeconds(1) };
    /// <summary>
    /// Non-null puts the whole view model in sample mode. In that mode data comes from
    /// `SampleRewards`, and telemetry, refresh and most server calls return early.
    /// </summary>
    private readonly string? _sample;

    private RewardsMe? _me;
    private RewardRulesView? _rules;
    private bool _isOpen;
    private bool _isBusy;
    private bool _isOpening;
    private bool _isSending;
    private bool _isOffline;
    /// <summary>
    /// Starts at `MinValue`, so the first telemetry check or refresh always finds the view stale.
    /// `Reset` sets it back to this value.
    /// </summary>
    private DateTimeOffset _refreshedAt = DateTimeOffset.MinValue;
    /// <summary>
    /// Last heartbeat code written to the log. `LogHeartbeat` compares against it to skip repeats.
    /// </summary>
    private string? _loggedOutcome;

    private RewardDrawView? _lastDraw;
    private PrizeKey? _prize;
    private DiscordLinkCode? _code;
    private PrizeQuestion? _question;
    private string _answer = string.Empty;
    private bool _eligible;
    private string? _message;

    public RewardsViewModel(LauncherServices services, CommunityViewModel community, string device)
    {
        _services = services;
        _community = community;
        _clock = new PlayClock(device);
        _sample = services.Options.RewardsSample;

        OpenCommand = new RelayCommand(() => IsOpen = true);
        CloseCommand = new RelayCommand(() => IsOpen = false);

        // Accepting needs both the server asking for a newer consent version and the eligibility
        // box ticked. The `!IsBusy` guard on each command greys buttons while any action runs.
        AcceptConsentCommand = new RelayCommand(() => RunAsync(AcceptConsentAsync),
            () => !IsBusy && NeedsConsent && EligibleConfirmed);
        OpenRulesCommand = new RelayCommand(() => _services.Shell.Open(RulesUrl));
        WithdrawConsentCommand = new RelayCommand(() => RunAsync(WithdrawConsentAsync),
            () => !IsBusy && HasConsent);

        OpenCandyCommand = new RelayCommand(() => RunAsync(() => DrawAsync("candy")),
            () => !IsBusy && CanOpenCandy);
        TryCaviarCommand = new RelayCommand(() => RunAsync(() => DrawAsync("caviar")),
            () => !IsBusy && CanTryCaviar);
        ShowPrizeCommand = new RelayCommand(() => RunAsync(ShowPrizeAsync),
            () => !IsBusy && CanShowPrize);
        SubmitAnswerCommand = new RelayCommand(() => RunAsync(SubmitAnswerAsync),
            () => !IsBusy && Question is not null && TryReadAnswer(out _));
        // The message depends on whether `CopySecret` reports success. A false return, or a
        // missing prize at run time, shows the retry text.
        CopyPrizeCommand = new RelayCommand(
            () => Message = Prize is not null && _services.Shell.CopySecret(Prize.Key)
                ? "Clé copiée (effacée du presse-papiers dans 60 secondes). Active-la dans Steam : Jeux › Activer un produit."
                : "Le presse-papiers est occupé. Réessaie.",
            () => Prize is not null);
        HidePrizeCommand = new RelayCommand(() => { Prize = null; Question = null; });

        LinkDiscordCommand = new RelayCommand(() => RunAsync(LinkDiscordAsync), () => !IsBusy && IsAvailable);
        CopyDiscordCodeCommand = new RelayCommand(
            () => Message = _code is not null && _services.Shell.CopyText(_code.Code)
                ? "Code copié : colle-le dans Relais Nord (bouton « Lier mon compte Overdrive » ou /lier)."
                : "Le presse-papiers est occupé. Réessaie.",
            () => _code is not null);
        // Unlink is offered only when the server reports the Discord account as linked. `Me?.`
        // keeps it disabled before the first answer.
        UnlinkDiscordCommand = new RelayCommand(() => RunAsync(UnlinkDiscordAsync), () => !IsBusy && Me?.Discord.Linked == true);

        // Only these two lines depend on the wall clock between server answers, so only they are
        // raised each tick.
        _countdown.Tick += (_, _) => { Raise(nameof(DayEndsLine)); Raise(nameof(OpenVersusRolledLine)); };
        // A season switch changes titles and button texts, so every binding is raised.
        ThemeSeason.Instance.PropertyChanged += (_, _) => RaiseAll();

        if (_sample is not null)
        {
            _me = SampleRewards.For(_sample, DateTimeOffset.Now);
            _lastDraw = SampleRewards.DrawFor(_sample);
            _prize = SampleRewards.PrizeFor(_sample);
            _code = SampleRewards.CodeFor(_sample);
            // The sample named "opening" starts with the draw animation already playing.
            _isOpening = _sample == "opening";
        }
    }

    public ICommand OpenCommand { get; }
    public ICommand CloseCommand { get; }
    public RelayCommand AcceptConsentCommand { get; }
    public ICommand OpenRulesCommand { get; }
    public RelayCommand SubmitAnswerCommand { get; }
    public RelayCommand WithdrawConsentCommand { get; }
    public RelayCommand OpenCandyCommand { get; }
    public RelayCommand TryCaviarCommand { get; }
    public RelayCommand ShowPrizeCommand { get; }
    public RelayCommand CopyPrizeCommand { get; }
    public ICommand HidePrizeCommand { get; }
    public RelayCommand LinkDiscordCommand { get; }
    public RelayCommand CopyDiscordCodeCommand { get; }
    public RelayCommand UnlinkDiscordCommand { get; }

    public bool IsOpen
    {
        get => _isOpen;
        set
        {
            // `Set` reports whether the value changed. Setting the same state twice neither
            // restarts the timer nor triggers another refresh.
            if (!Set(ref _isOpen, value))
            {
                return;
            }
            if (value)
            {
                _countdown.Start();
                // Opening forces a refresh, bypassing the 30-second throttle, so the panel shows
                // current server figures. The task is not awaited.
                _ = RefreshAsync(force: true);
            }
            else
            {
                _countdown.Stop();
                // Closing drops any revealed key and pending question, so reopening never shows a
                // key left on screen.
                Prize = null;
                Question = null;
                Message = null;
            }
        }
    }

    public RewardsMe? Me
    {
        get => _me;
        // Every derived property reads `Me`, so a new value raises all bindings instead of listing
        // them.
        private set { _me = value; RaiseAll(); }
    }

    public bool IsBusy
    {
        get => _isBusy;
        // WPF re-queries `CanExecute` only on input or when asked. Without this, buttons would
        // stay greyed after an action ends.
        private set { if (Set(ref _isBusy, value)) CommandManager.InvalidateRequerySuggested(); }
    }

    /// <summary>True while the draw animation is playing: the result must
    /// keep hidden until the reveal.</summary>
    public bool IsOpening
    {
        get => _isOpening;
        private set => Set(ref _isOpening, value);
    }

    public string? Message { get => _message; private set => Set(ref _message, value); }

    private bool IsSample => _sample is not null;

    public bool IsHalloween => ThemeSeason.Instance.IsHalloween;

    public string Title => IsHalloween ? "TON CADEAU D'HALLOWEEN" : "TON BONBON DU JOUR";

    public string Kicker => IsHalloween ? "HALLOWEEN  ·  UN CADEAU PAR JOUR" : "RÉCOMPENSES  ·  CHAQUE JOUR";

    public string CandyButtonText => IsHalloween ? "OUVRIR MON CADEAU" : "OUVRIR MON BONBON";

    /// <summary>
    /// Sample mode needs no community connection, but the server must still report rewards as
    /// enabled.
    /// </summary>
    public bool IsAvailable => Me is { Enabled: true } && (IsSample || _community.IsConnected);

    public string? StatusNote
    {
        get
        {
            // Checks run in order: no connection first, then a first load still pending (null, no
            // note), then offline with nothing loaded. The disabled note is shown only when a view
            // exists.
            if (!IsSample && !_community.IsConnected)
            {
                return "Connecte-toi à la communauté pour jouer aux récompenses.";
            }
            if (!IsSample && !_isOffline && Me is null)
            {
                return null;
            }
            if (!IsSample && _isOffline && Me is null)
            {
                return "Le serveur de la communauté ne répond pas pour l'instant. Ton temps reprend dès qu'il revient.";
            }
            return Me is { Enabled: false }
                ? "Les récompenses ne sont pas encore ouvertes sur le serveur. Reviens bientôt!"
                : null;
        }
    }

    /// <summary>
    /// `NeedsConsent`, `NeedsLauncherUpdate` and `HasConsent` split one comparison. When the
    /// consent version is behind, exactly one of the first two is true depending on
    /// `NeedsNewerLauncher`; when it has caught up, only `HasConsent` is.
    /// </summary>
    public bool NeedsConsent => IsAvailable && Me!.ConsentVersion < Me.RequiredConsentVersion
        && !RewardRules.NeedsNewerLauncher(Me.RequiredConsentVersion);

    /// <summary>The server's text is newer than this launcher: the user
    /// updates the launcher rather than accepting text he never saw.</summary>
    public bool NeedsLauncherUpdate => IsAvailable && Me!.ConsentVersion < Me.RequiredConsentVersion
        && RewardRules.NeedsNewerLauncher(Me.RequiredConsentVersion);

    public string LauncherUpdateNote =>
        "Mets à jour le lanceur pour continuer les récompenses : le serveur a un nouveau texte des récompenses, la nouvelle version du lanceur te le montre avant que tu acceptes.";

    public bool HasConsent => IsAvailable && Me!.ConsentVersion >= Me.RequiredConsentVersion;

    /// <summary>The disclosure: what leaves the machine and why.</summary>
    public string ConsentText =>
        "Pour les récompenses, le lanceur envoie au serveur de la communauté, une fois par minute pendant que "
        + "tu joues : ton temps à rouler (camion en mouvement, jeu pas en pause), le compteur de kilomètres et "
        + "l'heure du jeu (pour vérifier que c'est du vrai temps), et une marque de ce PC. Cette marque n'est "
        + "pas anonyme : c'est un pseudonyme fixe calculé à partir de l'identifiant de Windows (une seule "
        + "victoire par PC et par jour).\n"
        + "Il envoie aussi si les amendes du jeu sont activées dans le profil que tu joues, et depuis quand. "
        + "Pourquoi : les récompenses comptent seulement avec les amendes du jeu activées, à partir de 48 heures "
        + "après que tu les actives et que le serveur le voit ; coupées, elles arrêtent de compter tout de suite. "
        + "Le serveur garde cet état (et le moment où il l'a vu changer) tant que tu gardes ton accord. Rien "
        + "d'autre : ni ta position, ni le nom ou les autres réglages de ton profil, ni tes sauvegardes.\n"
        + "Pour savoir que tu roules sur le serveur Overdrive, le serveur compare ton nom Steam à la liste des "
        + "joueurs du serveur.\n"
        + "Il faut lier ton compte Discord (Relais Nord) : le bot vérifie chaque heure que tu as encore le "
        + "rôle American Truck. Les comptes Overdrive liés à un même Discord sont gardés 90 jours après le lien "
        + "(contre les faux comptes).\n"
        + "On garde : ton temps de jeu par jour 60 jours; tes tirages (avec ton compte Steam et la marque du PC) 60 jours pour un tirage perdu, plus longtemps pour un gain (pour "
        + "te remettre ta clé et vérifier les abus). Chaque gain peut être vérifié par le staff pendant 24 h (ou "
        + "jusqu'à ce qu'il l'approuve) avant que la clé te soit remise.\nSi tu gagnes, c'est public : ton nom public et ton "
        + "code de joueur restent dans le registre des tirages, et ton nom et le jeu gagné sont annoncés sur "
        + "Discord (jamais la clé).\n"
        + "Tu peux retirer ton accord quand tu veux (ton temps de jeu est effacé), ou effacer toutes tes données "
        + "(un gain pas encore réclamé est alors annulé).";

    public bool EligibleConfirmed
    {
        get => _eligible;
        // Ticking the box changes whether `AcceptConsentCommand` can run, so commands are
        // re-queried.
        set { if (Set(ref _eligible, value)) CommandManager.InvalidateRequerySuggested(); }
    }

    /// <summary>0..1 for the ring: today's qualifying play against the
    /// day's threshold (which the server reports).</summary>
    public double PlayProgress => Me is { QualifyingSeconds: > 0 } me
        ? Math.Clamp(me.TodaySeconds / (double)me.QualifyingSeconds, 0, 1)
        : 0;

    public string PlayLine => Me is { } me
        ? Messages.RewardsPlayLine(me.TodaySeconds, me.QualifyingSeconds)
        : string.Empty;

    /// <summary>Why the counted seconds are not growing, from the server's
    /// last reason. The fines line takes its place when there is one.</summary>
    public string? ReasonLine => HasConsent && FinesLine is null
        ? Messages.RewardsReason(Me!.LastReason, Rules)
        : null;

    /// <summary>The fines state as the server reports it; null without consent.</summary>
    public string? FinesLine => HasConsent ? Messages.RewardsFinesLine(Me!.Fines) : null;

    /// <summary>The game's own fines state, sent with the heartbeat.</summary>
    public Func<FinesRecord?>? PlayedFines { get; set; }

    /// <summary>
    /// Before the server rules are fetched, or if fetching fails, texts use the built-in fallback
    /// rules.
    /// </summary>
    public RewardRulesView Rules => _rules ?? RewardRulesView.Fallback;

    public int QualifyingSeconds => Me?.QualifyingSeconds ?? Rules.QualifyingSeconds;

    /// <summary>
    /// Falls back to a fixed address when the community manifest has not been loaded.
    /// </summary>
    private string RulesUrl =>
        _community.Manifest?.PageOnSite("recompenses/").AbsoluteUri ?? "https://community-site.example/recompenses/";

    /// <summary>Open time against rolling time today. Hidden until a
    /// minute of open time has been counted.</summary>
    public string? OpenVersusRolledLine => IsSample
        ? Messages.RewardsOpenVersusRolled(5 * 3600 + 30 * 60, 1 * 3600 + 58 * 60)
        : _clock.OpenSecondsToday < 60
            ? null
            : Messages.RewardsOpenVersusRolled((int)_clock.OpenSecondsToday, (int)_clock.RolledSecondsToday);

    public string StreakLine => Messages.RewardsStreak(Me?.Streak ?? 1);

    /// <summary>
    /// Without a server view, the chance line uses 10000 parts per million, which is 1%.
    /// </summary>
    public string ChanceLine => Messages.RewardsChance(Me?.Candy.ChancePpm ?? 10000);

    /// <summary>Last seven days, today included, oldest first: drives the
    /// calendar row under the ring. Built from the server's days and its
    /// threshold, nothing counted locally.</summary>
    public IReadOnlyList<RewardDayChip> Calendar => Me is null
        ? Array.Empty<RewardDayChip>()
        : Me.Calendar.AsEnumerable().Reverse().Select(day => new RewardDayChip(
            DayLetter(day.Day),
            day.Day + " · " + Messages.FormatPlay(day.RollingSeconds) + (day.CandyOutcome == "win" ? " · gagné!" : string.Empty),
            day.Qualified,
            day.Day == Me.Today,
            day.CandyOutcome == "win")).ToList();

    /// <summary>
    /// Draw buttons depend on consent and on the exact state word "ready" sent by the server. Any
    /// other state disables them.
    /// </summary>
    public bool CanOpenCandy => HasConsent && Me!.Candy.State == "ready";
    public bool CanTryCaviar => HasConsent && Me!.Caviar.State == "ready";

    /// <summary>A ready candy from an earlier day is named as such.</summary>
    public string CandyNote => Me?.Candy.State switch
    {
        "paused" => Messages.RewardsFinesLine(Me.Fines) ?? "Encore un peu de route avant de l'ouvrir.",
        "ready" when Me.Candy.Day != Me.Today => "Le bonbon d'hier t'attend encore : il s'ouvre en premier.",
        "ready" => Messages.RewardsChance(Me.Candy.ChancePpm),
        "opened" => "Déjà ouvert aujourd'hui. Reviens demain!",
        "no_stock" => Messages.RewardsStock(0),
        _ => "Encore un peu de route avant de l'ouvrir.",
    };

    /// <summary>When paused, the fines line first, else the attempt's rule.</summary>
    public string CaviarNote => Me?.Caviar.State switch
    {
        "paused" => Messages.RewardsFinesLine(Me.Fines) ?? Messages.CaviarRule(Rules),
        "opened" => "Ton essai d'aujourd'hui est fait. Reviens demain!",
        "no_stock" => Messages.RewardsStock(0),
        _ => Messages.CaviarRule(Rules),
    };

    /// <summary>
    /// Each of these derived properties reads `LastDraw`, so the setter raises them together.
    /// </summary>
    public RewardDrawView? LastDraw
    {
        get => _lastDraw;
        private set
        {
            _lastDraw = value;
            Raise(nameof(LastDraw));
            Raise(nameof(HasResult));
            Raise(nameof(ResultText));
            Raise(nameof(CheckLine));
            Raise(nameof(IsWinResult));
        }
    }
    /// <summary>
    /// The result stays hidden during the animation even if `LastDraw` is already set.
    /// </summary>
    public bool HasResult => LastDraw is not null && !IsOpening;
    public bool IsWinResult => LastDraw?.Outcome == "win";

    public string? ResultText => LastDraw is { } draw ? Messages.DrawResult(draw) : null;
    public string? CheckLine => LastDraw is { } draw ? Messages.DrawCheck(draw) : null;

    /// <summary>The unclaimed prize, whichever draw it comes from.</summary>
    public RewardPrizeView? PendingPrize => new[] { LastDraw?.Prize }.Concat(Me?.History.Select(draw => draw.Prize) ?? [])
        .OfType<RewardPrizeView>().FirstOrDefault(prize => prize.Review != "void");

    /// <summary>Claimable only once the gain is approved: a won gift
    /// first stays `held` server-side while it is checked.</summary>
    public bool CanShowPrize => PendingPrize is { Review: "approved" };

    /// <summary>
    /// The "prize waiting" hint hides once the player has a question or the key open.
    /// </summary>
    public bool HasPendingPrize => CanShowPrize && Prize is null && Question is null;

    public string? PrizeHeldLine => PendingPrize is { Review: "held" } prize
        ? Messages.PrizeHeld(prize.ReleaseAt)
        : null;

    public PrizeQuestion? Question
    {
        get => _question;
        // A new question, or clearing it, always empties the typed answer, so an old answer cannot
        // be sent for a new question.
        private set
        {
            _question = value;
            _answer = string.Empty;
            Raise(nameof(Question));
            Raise(nameof(HasQuestion));
            Raise(nameof(AnswerText));
            Raise(nameof(HasPendingPrize));
            CommandManager.InvalidateRequerySuggested();
        }
    }

    public bool HasQuestion => Question is not null;

    /// <summary>Free text, integer-only: enough to enable the send button.</summary>
    private bool TryReadAnswer(out int value)
        => int.TryParse(_answer.Trim(), System.Globalization.NumberStyles.AllowLeadingSign, System.Globalization.CultureInfo.InvariantCulture, out value);

    public string AnswerText
    {
        get => _answer;
        // A null from the binding is stored as empty, so `TryReadAnswer` never trims null.
        set { if (Set(ref _answer, value ?? string.Empty)) CommandManager.InvalidateRequerySuggested(); }
    }

    public PrizeKey? Prize
    {
        get => _prize;
        // Showing or hiding the key changes `HasPendingPrize` and the copy button's state, so both
        // are refreshed with it.
        private set { _prize = value; Raise(nameof(Prize)); Raise(nameof(HasPrize)); Raise(nameof(HasPendingPrize)); CommandManager.InvalidateRequerySuggested(); }
    }

    public bool HasPrize => Prize is not null;

    /// <summary>What the discord binding really says today.</summary>
    public string DiscordLine
    {
        get
        {
            // No view at all and a linked-but-roleless account get different texts. Only `RoleOk`
            // gives the all-good line, even if `Linked` were false.
            RewardDiscordView? discord = Me?.Discord;
            if (discord is null)
            {
                return "Lie ton compte Discord (Relais Nord, rôle American Truck) pour pouvoir gagner.";
            }
            if (discord.RoleOk)
            {
                return "Discord lié, rôle American Truck : tout est beau.";
            }
            return discord.Linked
                ? "Ton Discord est lié, mais le rôle American Truck manque. Prends-le dans #rôles du Relais."
                : "Lie ton compte Discord (Relais Nord, rôle American Truck) pour pouvoir gagner.";
        }
    }

    public bool IsDiscordOk => Me?.Discord.RoleOk == true;

    public bool NeedsDiscordLink => IsAvailable && Me?.Discord.Linked != true;

    public string? DiscordCodeLine => _code is null
        ? null
        : Messages.DiscordCodeLine(_code.Code);

    public string? DiscordCodeExpiry => _code is null
        ? null
        : Messages.DiscordCodeExpires(_code.ExpiresAt, Rules.LinkCodeMinutes);

    /// <summary>
    /// A fetched code is shown only while the account still needs linking, so it disappears once
    /// the server reports a link.
    /// </summary>
    public bool HasDiscordCode => _code is not null && NeedsDiscordLink;

    public string StockLine => Messages.RewardsStock(Me?.CandyStock ?? 0);

    public string DayEndsLine => Me is { } me
        ? Messages.RewardsDayEnds(me.DayEndsAt - DateTimeOffset.Now)
        : string.Empty;

    public string RuleLine => Messages.RewardsRuleLine(QualifyingSeconds);

    public string StreakRule => Messages.RewardsStreakRule(Rules);

    public string VerifiableLine =>
        "Chaque tirage est vérifiable : l'empreinte du tirage de demain est publiée d'avance, "
        + "sa clé est dévoilée le lendemain, et tout est enchaîné dans un registre public.";

    /// <summary>The chip that flags that rewards are waiting.</summary>
    public string ChipText => Messages.RewardsChip(IsAvailable && HasConsent ? Me : null, IsHalloween);

    /// <summary>Something can be done right now.</summary>
    public bool IsChipReady => CanOpenCandy || CanTryCaviar || HasPendingPrize;

    /// <summary>Called by the shell on every telemetry pass.</summary>
    public void OnTelemetry(DateTimeOffset now, TelemetrySnapshot? live)
    {
        // Sample mode never feeds the clock or talks to the server.
        if (IsSample)
        {
            return;
        }

        // The clock always reads the snapshot, even when no heartbeat will be sent. `Due` then
        // decides whether a heartbeat is owed at this moment.
        _clock.Read(now, live);
        // `_isSending` keeps a slow heartbeat from overlapping the next pass. A heartbeat takes
        // priority, and the refresh branch runs only when no heartbeat goes out on this pass.
        if (HasConsent && !_isSending
            && _clock.Due(now) is { } heartbeat)
        {
            _ = SendAsync(WithFines(heartbeat));
        }
        else if (live is not null && now - _refreshedAt > RefreshEvery && _community.IsConnected)
        {
            _ = RefreshAsync(force: false);
        }
    }

    private HeartbeatRequest WithFines(HeartbeatRequest heartbeat)
    {
        // Fines fields are added only when the server view shows consent version 3 or higher.
        // Older consents send the heartbeat unchanged.
        if (Me is not { ConsentVersion: >= 3 })
        {
            return heartbeat;
        }
        FinesRecord? fines = PlayedFines?.Invoke();
        // With no provider, or no record, the state is `Unknown`. An unknown state never sends a
        // "since" time.
        FinesState state = fines?.State ?? FinesState.Unknown;
        return heartbeat with
        {
            Fines = GameFines.Word(state),
            FinesSince = state == FinesState.Unknown ? null : fines?.Since,
        };
    }

    private async Task SendAsync(HeartbeatRequest heartbeat)
    {
        // The flag is cleared in `finally`, so an exception from the send cannot block later
        // heartbeats.
        _isSending = true;
        try
        {
            CommunityResponse<HeartbeatResult> answer = await _community.SendHeartbeatAsync(heartbeat);
            // Logs the server reason, or "counted" when there is none. On refusal it logs the
            // error code, or the outcome name when no code is given.
            LogHeartbeat(answer.IsOk ? answer.Value.Reason ?? "counted" : "refused " + (answer.ErrorCode ?? answer.Outcome.ToString()));
            if (answer.IsOk)
            {
                _clock.Answered(answer.Value);
                // `Me` is replaced, which raises every binding, only when the counted seconds or
                // the reason changed. Identical answers cause no redraw.
                if (Me is { } me && (answer.Value.TodaySeconds != me.TodaySeconds || answer.Value.Reason != me.LastReason))
                {
                    // Example: threshold 3600, previous 3540, answer 3600 means just qualified.
                    // The forced refresh then fetches the new candy state the server now reports.
                    bool justQualified = me.TodaySeconds < me.QualifyingSeconds && answer.Value.TodaySeconds >= me.QualifyingSeconds;
                    Me = me with
                    {
                        TodaySeconds = answer.Value.TodaySeconds,
                        LastReason = answer.Value.Reason,
                        LastHeartbeatAt = DateTimeOffset.Now,
                    };
                    if (justQualified)
                    {
                        await RefreshAsync(force: true);
                    }
                }
            }
            else
            {
                // The clock is told about the failure. A consent-required refusal means the local
                // view of consent is stale, so it is reloaded.
                _clock.Failed(answer.Outcome);
                if (answer.ErrorCode == "rewards_consent_required")
                {
                    await RefreshAsync(force: true);
                }
            }
        }
        finally
        {
            _isSending = false;
        }
    }

    /// <summary>One line per change of answer, not per minute.</summary>
    private void LogHeartbeat(string outcome)
    {
        // Outcomes are reduced to a code before comparing, so different texts that map to one code
        // log once.
        string code = HeartbeatLog.Code(outcome);
        if (code == _loggedOutcome)
        {
            return;
        }
        _loggedOutcome = code;
        _services.Log.Info("Rewards heartbeat: " + code);
    }

    /// <summary>Throttled so opening the window on a flaky connection
    /// cannot spam the route.</summary>
    public async Task RefreshAsync(bool force)
    {
        // Non-forced calls within 30 seconds of the last refresh only re-raise bindings. Sample
        // mode always takes this path. The stamp is set before the await, so overlapping calls are
        // throttled too.
        if (IsSample || (!force && DateTimeOffset.UtcNow - _refreshedAt < TimeSpan.FromSeconds(30)))
        {
            RaiseAll();
            return;
        }
        _refreshedAt = DateTimeOffset.UtcNow;
        CommunityResponse<RewardsMe> answer = await _community.GetRewardsAsync();
        // Only an offline or server-error outcome counts as offline. Other refusals leave the flag
        // false.
        _isOffline = answer.Outcome is CommunityOutcome.Offline or CommunityOutcome.ServerError;
        // Rules are fetched only when online and when `NeedsFetch` decides the cached rules do not
        // match the new answer. A failed rules fetch keeps the previous rules.
        if (!_isOffline && RewardRulesView.NeedsFetch(_rules, answer.Value))
        {
            CommunityResponse<RewardRulesView?> rules = await _community.GetRewardRulesAsync();
            if (rules.IsOk && rules.Value is { } fetched)
            {
                _rules = fetched;
            }
        }
        if (answer.IsOk)
        {
            Me = answer.Value;
        }
        else if (answer.ErrorCode == "rewards_closed")
        {
            // A "rewards_closed" refusal still carries a view, which is stored so `StatusNote` can
            // show the closed text.
            Me = answer.Value;
        }
        else
        {
            // Offline: what was shown stays.
            RaiseAll();
        }
    }

    private async Task AcceptConsentAsync()
    {
        // `ConsentToSend` maps the server's required version to a version this launcher can send.
        // Null means none, so nothing is sent.
        if (RewardRules.ConsentToSend(Me!.RequiredConsentVersion) is not { } version)
        {
            // The server asks beyond what this launcher knows: the button
            // is disabled too (see NeedsLauncherUpdate), this refusal is
            // the second floor.
            RaiseAll();
            return;
        }
        // The eligibility confirmation is sent along with the version. `Apply` stores the returned
        // view, or shows the refusal.
        Apply(await _community.SetRewardsConsentAsync(version, EligibleConfirmed), null);
    }

    /// <summary>
    /// Withdrawing sends version 0 with no eligibility and shows a confirmation only on success.
    /// </summary>
    private async Task WithdrawConsentAsync()
        => Apply(await _community.SetRewardsConsentAsync(0, false), "Accord retiré : ton temps de jeu est effacé du serveur.");

    private async Task DrawAsync(string kind)
    {
        // Clears the previous message, key and result before the call, so nothing from an older
        // draw shows during the animation.
        Message = null;
        Prize = null;
        LastDraw = null;
        IsOpening = true;
        Raise(nameof(HasResult));
        DateTimeOffset started = DateTimeOffset.UtcNow;
        CommunityResponse<RewardDrawView> answer = kind == "candy"
            ? await _community.OpenCandyAsync()
            : await _community.TryCaviarAsync();
        // The server's response time counts toward the reveal. Example: a 500 ms answer waits 900
        // ms more; a 2 s answer waits nothing. When `Motion` is disabled there is never a wait.
        TimeSpan remaining = RevealDelay - (DateTimeOffset.UtcNow - started);
        if (Motion.Enabled && remaining > TimeSpan.Zero)
        {
            await Task.Delay(remaining);
        }
        IsOpening = false;
        if (answer.IsOk)
        {
            LastDraw = answer.Value;
            _services.Log.Info($"Rewards: {kind} drawn ({answer.Value.Outcome}).");
        }
        else
        {
            Message = Messages.RewardsRefusal(answer.ErrorCode);
            LastDraw = null;
        }
        // The draw changes the candy or caviar state and the history, so the view is always
        // reloaded after a draw, whether it succeeded or failed.
        await RefreshAsync(force: true);
    }

    private async Task ShowPrizeAsync()
    {
        RewardPrizeView? prize = PendingPrize;
        if (prize is null)
        {
            return;
        }
        if (IsSample)
        {
            // Sample mode builds a local question and never fetches one.
            Question = new PrizeQuestion(prize.DrawSeq, "Combien font 7 × 8 + 15 − 6 ?", false);
            return;
        }
        CommunityResponse<PrizeQuestion> answer = await _community.GetPrizeQuestionAsync(prize.DrawSeq);
        if (!answer.IsOk)
        {
            Message = Messages.RewardsRefusal(answer.ErrorCode);
            await RefreshAsync(force: true);
            return;
        }
        // A question already passed goes straight to the key, with no answer sent.
        if (answer.Value.Passed)
        {
            await FetchKeyAsync(prize.DrawSeq, null);
        }
        else
        {
            Message = null;
            Question = answer.Value;
        }
    }

    private async Task SubmitAnswerAsync()
    {
        PrizeQuestion? question = Question;
        // Guards again because the command can run while the text or question changes between
        // query and execution.
        if (question is null || !TryReadAnswer(out int number))
        {
            return;
        }
        if (IsSample)
        {
            Question = null;
            // Sample mode swaps in the sample "won" key, keeping the current one if there is none.
            Prize = SampleRewards.PrizeFor("won") ?? Prize;
            return;
        }
        await FetchKeyAsync(question.DrawSeq, number);
    }

    private async Task FetchKeyAsync(long seq, int? value)
    {
        // A null value is used when the question has already been passed.
        CommunityResponse<PrizeKey> answer = await _community.GetPrizeKeyAsync(seq, value);
        if (answer.IsOk)
        {
            Question = null;
            Prize = answer.Value;
            Message = null;
            return;
        }
        Message = Messages.RewardsRefusal(answer.ErrorCode);
        // After a wrong answer the refusal message stays, and a new question replaces the old one.
        // If the new fetch fails or reports passed, the question is cleared.
        if (answer.ErrorCode == "wrong_answer")
        {
            // The server asks another question: show it, not stay stuck.
            CommunityResponse<PrizeQuestion> again = await _community.GetPrizeQuestionAsync(seq);
            Question = again.IsOk && !again.Value.Passed ? again.Value : null;
        }
    }

    private async Task LinkDiscordAsync()
    {
        if (IsSample)
        {
            return;
        }
        CommunityResponse<DiscordLinkCode> answer = await _community.GetDiscordLinkCodeAsync();
        if (answer.IsOk)
        {
            // `_code` has no raising setter, so every binding is raised to show the code and its
            // expiry.
            _code = answer.Value;
            RaiseAll();
        }
        else
        {
            Message = Messages.RewardsRefusal(answer.ErrorCode);
        }
    }

    private async Task UnlinkDiscordAsync()
        => Apply(await _community.UnlinkDiscordAsync(), null);

    private void Apply(CommunityResponse<RewardsMe> answer, string? done)
    {
        // On success the done message replaces any earlier one, and null clears it. On failure the
        // current view stays and only the refusal is shown.
        if (answer.IsOk)
        {
            Me = answer.Value;
            Message = done;
        }
        else
        {
            Message = Messages.RewardsRefusal(answer.ErrorCode);
        }
    }

    /// <summary>
    /// `async void`, so commands can fire it directly. The `IsBusy` check drops a second action
    /// while one runs.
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
        catch (Exception exc) when (exc is HttpRequestException or TaskCanceledException or InvalidOperationException)
        {
            _services.Log.Error("Rewards: " + exc.GetType().Name);
            Message = "Le serveur de la communauté ne répond pas pour l'instant. Ton temps reprend dès qu'il revient.";
        }
        finally
        {
            IsBusy = false;
            // Resetting `IsOpening` here stops the draw animation even when `DrawAsync` throws
            // before it clears the flag itself.
            IsOpening = false;
        }
    }

    /// <summary>Forgets what was shown and asks the server again.</summary>
    public void Reset()
    {
        if (IsSample)
        {
            return;
        }
        // The other cleared fields are written raw too. `Prize` and `Question` go through their
        // setters so the typed answer is also emptied.
        _me = null;   // raw, not the wrapper: RaiseAll below covers it
        _code = null;
        _lastDraw = null;
        _eligible = false;
        Prize = null;
        Question = null;
        // With the stamp at `MinValue`, the next telemetry pass will also see the view as stale.
        _refreshedAt = DateTimeOffset.MinValue;
        RaiseAll();
        _ = RefreshAsync(force: true);
    }

    /// <summary>
    /// Maps the weekday to a one-letter French initial; Tuesday and Wednesday both give "M". Any
    /// weekday not listed, meaning Sunday, gives "D". A day string that cannot be parsed shows a
    /// dot.
    /// </summary>
    private static string DayLetter(string day) => RewardRules.TryParseDay(day, out DateOnly date)
        ? (date.DayOfWeek switch { DayOfWeek.Monday => "L", DayOfWeek.Tuesday => "M", DayOfWeek.Wednesday => "M", DayOfWeek.Thursday => "J", DayOfWeek.Friday => "V", DayOfWeek.Saturday => "S", _ => "D" })
        : "·";

    private void RaiseAll()
    {
        // By the `INotifyPropertyChanged` convention, an empty property name tells WPF that every
        // property changed.
        Raise(string.Empty);
        CommandManager.InvalidateRequerySuggested();
    }
}
