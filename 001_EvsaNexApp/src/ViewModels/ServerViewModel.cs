using System.IO;
using EvsaNex.App.Mvvm;
using EvsaNex.Core.A2S;
using EvsaNex.Core.Api;
using EvsaNex.Core.Localization;
using EvsaNex.Core.Manifest;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace EvsaNex.App.ViewModels;

/// <summary>
/// One server card. One instance per manifest entry: polling writes new data in, the card never
/// gets rebuilt.
///
/// A server must be distinguishable from every other server by TEXT, in any state, without colour.
/// That is what the season badge, the status text and the address label are for.
/// </summary>
public sealed class ServerViewModel : ObservableObject
{
    // 40 stamps of player counts kept for the sparkline.
    private const int HistoryLength = 40;

    /// <summary>
    /// The sparkline's drawn size on the card.
    /// </summary>
    public const double SparklineWidth = 190;

    public const double SparklineHeight = 40;

    /// <summary>
    /// Each action is supplied by the host; the card only invokes it.
    /// </summary>
    private readonly Action<string> copySearchId;
    private readonly Action<ServerViewModel> select;
    // Three seams the password block needs and the VM cannot own: whether this device holds a
    // credential (session state), the place a signed-out player signs in (a view concern), and the
    // clipboard (UI toolkit).
    // All default to "signed out / do nothing" so a card with no password never reaches for them.
    private readonly Func<bool> isSignedIn;
    private readonly Action signIn;
    private readonly Action<string?> copyPassword;

    /// <summary>
    /// The recent player counts this server reported, drawn as the card's sparkline.
    /// </summary>
    private readonly PresenceHistory _history = new(HistoryLength);
    private string? _serverPassword;
    private ServerStatus? _status;

    private ICommand? _copyPasswordCommand;
    private ICommand? _passwordSignInCommand;
    private ICommand? _selectCommand;
    private ICommand? _copySearchIdCommand;
    private ICommand? _toggleModsCommand;

    public ServerViewModel(ServerEntry entry, ModSet modSet,
        Action<string> copySearchId, Action<ServerViewModel> select,
        Func<bool>? isSignedIn = null, Action? signIn = null, Action<string?>? copyPassword = null)
    {
        this.copySearchId = copySearchId;
        this.select = select;
        // With no session probe the card counts as signed out, so it shows the sign-in ask instead
        // of the secret.
        this.isSignedIn = isSignedIn ?? (() => false);
        this.signIn = signIn ?? (() => { });
        this.copyPassword = copyPassword ?? (_ => { });
        ModSet = modSet;
        Entry = entry;
    }

    /// <summary>
    /// The API's own id for this server — the key a password is published under. Null when the
    /// server list did not come from the API.
    /// </summary>
    public string? ApiId { get; set; }

    /// <summary>
    /// The relayed join password. It lands **after** construction, so it must be a notifying value,
    /// not a constructor field: the password block is re-raised when it changes.
    /// </summary>
    public string? ServerPassword
    {
        get => _serverPassword;
        set
        {
            // Only a real change re-raises, and every property that depends on the password is
            // raised together.
            if (Set(ref _serverPassword, value)) RaisePassword();
        }
    }

    /// <summary>
    /// The secret: a relayed password wins over the public `Entry.Password`.
    /// </summary>
    private string? Password => ServerPassword ?? Entry.Password;

    /// <summary>
    /// Whether this server has a password block at all: a public password in the manifest, or an API
    /// id a password can be published under.
    /// </summary>
    public bool HasPassword => Entry.Password != null || ApiId != null;

    /// <summary>
    /// The secret is shown only to a signed-in device; the probe is called on every read, so a
    /// sign-in or sign-out shows up at the next raise.
    /// </summary>
    public bool ShowPassword => Password != null && (isSignedIn?.Invoke() ?? false);

    /// <summary>
    /// Uses HasPassword rather than Password, so a signed-out player is offered sign-in even before
    /// the relayed password has landed.
    /// </summary>
    public bool ShowPasswordSignIn => HasPassword && !(isSignedIn?.Invoke() ?? false);

    public string? PasswordText => ShowPassword ? Password : null;

    /// <summary>
    /// CanExecute mirrors ShowPassword, so the copy command is disabled whenever the secret is
    /// hidden.
    /// </summary>
    public ICommand CopyPasswordCommand => _copyPasswordCommand ??= new RelayCommand(
        () => copyPassword?.Invoke(Password),
        () => ShowPassword);

    /// <summary>
    /// ApiId is a plain auto-property, so after setting it the host must call this for the password
    /// block to update.
    /// </summary>
    public void RaisePassword()
    {
        Raise(nameof(HasPassword));
        Raise(nameof(ShowPassword));
        Raise(nameof(ShowPasswordSignIn));
        Raise(nameof(PasswordText));
        Raise(nameof(ShowPasswordHint));
    }

    public ICommand PasswordSignInCommand => _passwordSignInCommand ??= new RelayCommand(
        () => signIn?.Invoke(),
        () => ShowPasswordSignIn);

    /// <summary>
    /// The **soft** ask, shown only where there is no real password block.
    /// </summary>
    public bool ShowPasswordHint => !HasPassword && PasswordHint != null;

    public ServerEntry Entry { get; }
    public ModSet ModSet { get; }
    public Season Season => ModSet.Season;

    /// <summary>The season label of this server's mod set.</summary>
    public string SeasonBadge => Messages.SeasonBadge(Season);
    public ICommand SelectCommand => _selectCommand ??= new RelayCommand(() => select(this));

    /// <summary>
    /// Whether this card is the selected server.
    /// </summary>
    private bool _isSelected;

    public bool IsSelected
    {
        get => _isSelected;
        set => Set(ref _isSelected, value);
    }

    /// <summary>
    /// Whether choosing this card means anything — the host sets it.
    /// Default off.
    /// </summary>
    public bool CanChoose { get; set; }
    public bool ShowSelected => CanChoose && IsSelected;
    public bool ShowSelect => CanChoose && !IsSelected;

    public string Name => Entry.Name;

    /// <summary>
    /// The manifest's own blurb for this server.
    /// </summary>
    public string? Description => Entry.Description;

    /// <summary>
    /// The **soft** ask — what the admins put in the manifest as a hint. Never a grant.
    /// </summary>
    public string? PasswordHint => Entry.PasswordHint;

    /// <summary>
    /// The null-forgiving operator holds because CanExecute only allows the call when SearchId is
    /// set.
    /// </summary>
    public ICommand CopySearchIdCommand => _copySearchIdCommand ??= new RelayCommand(() => copySearchId(SearchId!), () => SearchId is not null);

    /// <summary>
    /// Returns true only when the stale flag flipped and the whole card was re-raised; otherwise at
    /// most AgeText is raised, and only if its wording changed.
    /// </summary>
    public bool Tick(DateTimeOffset now, TimeSpan refreshInterval)
    {
        // There is no check time before the first answer or while the server cannot be watched, so
        // there is nothing to age.
        if (_checkedAt is not { } checkedAt)
        {
            return false;
        }

        var previousAgeText = AgeText;
        _age = now - checkedAt;
        var stale = ServerFreshness.IsStale(_age, refreshInterval);
        if (stale != _isStale)
        {
            _isStale = stale;
            Refresh();
            return true;
        }

        if (AgeText != previousAgeText)
        {
            Raise(nameof(AgeText));
        }

        return false;
    }

    // -- State -----------------------------------------------------------------------------------

    public ServerState State
    {
        get
        {
            // No answer yet, or the status was dropped for a capture.
            if (_status is null)
            {
                return ServerState.Checking;
            }

            // A stale answer is its own word: "En ligne" from ten minutes ago would be dishonest.
            return _status.Failure is ServerFailure.NotWatched ? ServerState.NotWatched
                : _isStale ? ServerState.Stale
                : _status.IsOnline ? ServerState.Online : ServerState.Offline;
        }
    }

    /// <summary>Time since the last information.</summary>
    public string AgeText => _checkedAt is { } checkedAt ? Messages.ServerAge(_age) : string.Empty;

    public bool IsChecking => State is ServerState.Checking;
    public bool IsOnline => State is ServerState.Online;

    /// <summary>
    /// Always present — colour alone is never the state. **Stale** is its own word.
    /// </summary>
    public string StateText => State switch
    {
        ServerState.Online => "En ligne",
        ServerState.Offline => "Hors ligne",
        ServerState.Stale => "Non vérifié récemment",
        ServerState.NotWatched => "Non vérifié",
        _ => "Vérification…",
    };

    /// <summary>
    /// Only present when the launcher cannot see the server (<see cref="ServerFailure.NotWatched"/>).
    /// It is worded for play: it explains that the server can be joined anyway.
    /// </summary>
    public string? WatchNote => State is ServerState.NotWatched
        ? "Le lanceur ne peut pas vérifier ce serveur d'ici, mais tu peux le rejoindre : copie son identifiant de recherche ci-dessous et colle-le dans le jeu."
        : null;

    // -- Identity and instrument -----------------------------------------------------------------

    public string Address => Entry.Host is { } host ? $"{host}:{Entry.QueryPort}" : "—";

    /// <summary>
    /// The map's *file* name, never its path.
    /// </summary>
    public string Map
    {
        get
        {
            var info = _status?.Info;
            // For example, a reported path like "maps/europe.mbd" is shown as "europe".
            return info is null ? "—" : Path.GetFileNameWithoutExtension(info.Map);
        }
    }

    /// <summary>
    /// Raw, so the sparkline can be drawn and the note can tell a reported zero from a count.
    /// `PlayerCountText` is the same number for display.
    /// </summary>
    public int PlayerCount => _status?.Info?.Players ?? 0;

    /// <summary>
    /// Routed through <see cref="ServerFreshness.PlayerCount"/> with the stale flag, so an aged
    /// answer does not hold a number nobody has seen since.
    /// </summary>
    public string PlayerCountText => ServerFreshness.PlayerCount(_status, _isStale);

    /// <summary>
    /// Before any answer the manifest's capacity stands in, which keeps the sparkline's vertical
    /// scale defined.
    /// </summary>
    public int MaxPlayers => _status?.Info?.MaxPlayers ?? Entry.MaxPlayers;
    public string Ping => _status?.RoundTrip is { } rtt ? $"{rtt.TotalMilliseconds:0} ms" : "—";

    public string? FailureText => _status?.Failure switch
    {
        ServerFailure.NoAnswer => "Le serveur ne répond pas.",
        ServerFailure.HostNotFound => "Adresse du serveur introuvable.",
        ServerFailure.InvalidReply => "Réponse du serveur illisible.",
        _ => null,
    };

    /// <summary>
    /// The id you actually join with: the one the server reports, else the manifest's.
    /// Null when neither publishes one; it is never guessed by this class.
    /// </summary>
    public string? SearchId => SearchIds.ForPlayers(_status?.LiveSearchId ?? Entry.SearchId);

    /// <summary>Null shows as the explanation, not as a gap in the card.</summary>
    public string SearchIdText => SearchId ?? (State is ServerState.NotWatched
        ? "pas encore publié : demande-le à un administrateur"
        : "inconnu tant que le serveur est hors ligne");

    /// <summary>
    /// Where this id came from, in words: read from the server, published by the community, or a
    /// manifest copy that may be out of date.
    /// </summary>
    public string SearchIdCaption
    {
        get
        {
            // Only a fresh answer can say "read from the server"; an aged live id falls
            // through to the manifest's words.
            if (_status?.LiveSearchId is not null && !_isStale)
                return "IDENTIFIANT DE RECHERCHE  ·  lu sur le serveur";
            return SearchId is null
                ? "IDENTIFIANT DE RECHERCHE"
                : State is ServerState.NotWatched
                    ? "IDENTIFIANT DE RECHERCHE  ·  publié par la communauté" // the launcher cannot see this one
                    : "IDENTIFIANT DE RECHERCHE  ·  copie du manifeste, peut-être périmée";
        }
    }

    /// <summary>
    /// Who is on the road — the player lines from the last status, empty before any answer.
    /// </summary>
    public IReadOnlyList<string> Players => _status is { } status
        ? Messages.PlayerLines(status.Players)
        : Array.Empty<string>();

    /// <summary>Shown for an online server with no named players.</summary>
    public string? PlayersNote
    {
        get
        {
            // Only an online card with no named players gets a note; a non-zero count means the
            // server sends a number without names.
            if (!IsOnline || Players.Count > 0) return null;
            return PlayerCount != 0
                ? "Le serveur donne le nombre de camionneurs, mais pas leurs noms."
                : "Personne sur la route pour l'instant. Ouvre le bal!";
        }
    }

    /// <summary>
    /// The card's player history as a line, drawn 38px high and shifted down by 1px.
    /// </summary>
    public PointCollection Sparkline
    {
        get
        {
            // The history is scaled to a 38px band and shifted down 1px inside the 40px sparkline
            // height, leaving 1px free at the top and bottom.
            var local = new PointCollection(
                _history.ToPoints(SparklineWidth, 38, MaxPlayers)
                        .Select(p => new Point(p.Item1, p.Item2 + 1)));
            // Frozen so the binding can use the collection across threads; a new collection is
            // built on every read.
            local.Freeze();
            return local;
        }
    }

    // -- Mods ------------------------------------------------------------------------------------

    /// <summary>
    /// The mods the server reports, one line each; empty when there is no answer yet.
    /// </summary>
    public IReadOnlyList<string> Mods => _status?.Mods is { } found
        ? found.Select(ServerModLine).ToList()
        : new List<string>();

    /// <summary>
    /// Names are matched against the mod set so a server's short mod name can be shown in full.
    /// </summary>
    private string ServerModLine(AtsServerMod mod)
        => Messages.ServerModLine(mod, AtsServerMod.FullNameFrom(mod.Name,
            from known in ModSet.Mods select known.Name));

    /// <summary>How many mods the server says it carries.</summary>
    public string ModsHeader => Messages.ServerMods(Mods.Count);

    public bool HasMods => Mods.Count > 0;

    /// <summary>
    /// An empty property name raises every binding on the card in one notification.
    /// </summary>
    public void Refresh() => Raise(string.Empty);

    private bool _areModsShown;
    private bool _isStale;
    private TimeSpan _age;

    /// <summary>
    /// Toggled by a command so a keyboard or assistive-technology press can expand the mod list.
    /// </summary>
    public bool AreModsShown
    {
        get => _areModsShown;
        set => Set(ref _areModsShown, value);
    }

    public ICommand ToggleModsCommand => _toggleModsCommand ??= new RelayCommand(() => AreModsShown = !AreModsShown);

    // -- Data in ---------------------------------------------------------------------------------

    /// <summary>
    /// The poll's write. <paramref name="checkedAt"/> is when the answer was read.
    /// <paramref name="history"/>, when given, **replaces** the window with its last entries;
    /// absent, the live query's own count is added.
    /// </summary>
    public void Apply(ServerStatus status, DateTimeOffset checkedAt, IReadOnlyList<int?>? history = null)
    {
        _status = status;
        // NoAccount answers get no check time, so Tick leaves them alone and they never go stale.
        _checkedAt = status.Failure is ServerFailure.NotWatched ? null : checkedAt;
        _age = TimeSpan.Zero;
        // A new answer is fresh by definition, so the age and stale flag restart before Refresh
        // raises everything.
        _isStale = false;
        if (history is not null)
            _history.Reset(history.TakeLast(HistoryLength));
        else
            _history.Add(status.IsOnline ? status.Info?.Players : null); // Offline → the marker
        Refresh();
    }

    private DateTimeOffset? _checkedAt;

    /// <summary>
    /// Demo captures only: drop the status and its check time so the card presents as checking.
    /// </summary>
    internal void ForgetStatusForCapture()
    {
        // Both are cleared together, so State reads Checking and Tick stops aging the card.
        _status = null;
        _checkedAt = null;
        Refresh();
    }
}
