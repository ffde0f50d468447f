using System.Windows.Input;
using EvsaNex.App.Mvvm;
using EvsaNex.Core.Community;
using EvsaNex.Core.Localization;

namespace EvsaNex.App.ViewModels;

/// <summary>
/// A season board is carried as a title and preformatted lines; the view does no further
/// formatting.
/// </summary>
public sealed record SeasonBoardView(string Title, IReadOnlyList<string> Lines);

/// <summary>One button of a staff card: a label, a command, an emphasis.</summary>
public sealed record StaffActionRow(string Label, ICommand Command, bool IsLoud = false);

/// <summary>
/// One card of the switch's queue: the request, in one breath, then what the moderator may do, each
/// action made confirmable where leaving a word behind is worth something.
/// </summary>
public sealed class StaffStreamerCard
{
    public StaffStreamerCard(StaffStreamer entry, IReadOnlyList<StaffActionRow> actions, string? why)
    {
        Entry = entry;
        Actions = actions;
        // A card with no actions never shows a why, whatever the caller passes, since there is
        // nothing for it to justify.
        Why = actions.Count > 0 ? why : null;
    }

    public StaffStreamer Entry { get; }

    public string Name => Entry.DisplayName;

    public string StatusText => Messages.StaffStatus(Entry.Status);

    public bool IsPending => Entry.Status == "pending";

    public bool IsApproved => Entry.Status == "approved";

    public string PlayerLine => "Joueur : " + Entry.PlayerName + "  ·  " + Entry.Id
        + (Entry.PlayerBanned ? "  ·  SUSPENDU" : string.Empty);

    public string ChannelsLine
    {
        get
        {
            var channels = Entry.Channels.All();
            // The property pattern covers both a null result and an empty list with one test,
            // falling back to the "no channel" text.
            return channels is { Count: > 0 }
                ? string.Join("   ", channels.Select(channel => Messages.PlatformName(channel.Platform) + " : " + channel.Url))
                : "Aucune chaîne";
        }
    }

    public string LanguagesLine => Entry.Languages.Count == 0
        ? string.Empty
        : "Langues : " + string.Join(", ", Entry.Languages.Select(language => language.ToUpperInvariant()));

    public string ConsentLine => Messages.StaffConsentLine(Entry.Consent)
        + (Entry.InGameApproved ? "  ·  panneaux en jeu approuvés" : string.Empty);

    /// <summary>Pending requests carry the contract the bot will mail, spelled out from the consent record.</summary>
    public string? ContractLine => Messages.StaffContractLine(Entry);

    public bool HasContract => ContractLine is not null;

    /// <summary>
    /// Both dates are converted to the local time zone before formatting, so the day shown is the
    /// moderator's calendar day, not the stored one.
    /// </summary>
    public string SubmittedLine => "Inscrit le " + Entry.SubmittedAt.ToLocalTime().ToString("yyyy-MM-dd")
        + (Entry.ReviewedAt is { } reviewed ? "  ·  décidé le " + reviewed.ToLocalTime().ToString("yyyy-MM-dd") : string.Empty);

    public string? ApplicationLine
    {
        get
        {
            var application = Entry.Application;
            if (application is null)
            {
                return null;
            }

            var parts = new[] { application.Games, application.Schedule, application.Audience };
            // Blank parts are dropped so no empty separators appear; with all three blank and no
            // Discord wish this yields an empty string, which HasApplication treats as absent.
            return string.Join("  ·  ", parts.Where(part => !string.IsNullOrWhiteSpace(part)))
                + (application.WantsDiscordSection ? "  ·  veut une section Discord" : string.Empty);
        }
    }

    /// <summary>
    /// Tested on the built line rather than on Application itself, so an application whose fields
    /// are all blank hides the row.
    /// </summary>
    public bool HasApplication => !string.IsNullOrWhiteSpace(ApplicationLine);

    /// <summary>
    /// Both null and empty notes give no line, so an empty prefix is never shown.
    /// </summary>
    public string? ReviewNote => Entry.ReviewNote is { Length: > 0 } note ? "Raison donnée : " + note : null;

    public IReadOnlyList<StaffActionRow> Actions { get; }

    public bool HasActions => Actions.Count > 0;

    /// <summary>Why the moderator may press this, taken from the bot's own rules.</summary>
    public string? Why { get; }
}

/// <summary>
/// The word a moderator leaves behind when deciding who is on the air: the form the card shows, as a
/// draft, the bot's own rules governing what counts as an answer, and one continuation only
/// (<see cref="StaffStreamerRules" />).
/// The question is written only once the word is there to read back, <see cref="Question" />: a
/// moderator reconfirms the word he chose, he is not asked for a second one.
/// The grammar lives in <c>Localization</c> under <c>Core</c>
/// (<see cref="Messages.StaffConfirmQuestion(StreamerDecision, string)" />).
/// </summary>
public abstract class StaffReasonDraft : ObservableObject
{
    private readonly Func<StaffReasonDraft, Task> _send;
    private readonly Action _close;
    private bool _isConfirming;
    private string _reason = string.Empty;
    private string? _error;

    /// <summary>The window title and the heading of the form.</summary>
    public abstract string Title { get; }

    /// <summary>Who the question is asked about.</summary>
    public abstract string Name { get; }

    /// <summary>What the decision does, in the moderator's words.</summary>
    public abstract string Effect { get; }

    /// <summary>The question the word answers, named without an instruction.</summary>
    public abstract string ReasonLabel { get; }

    /// <summary>
    /// The question this press is about, written against the word the moderator is about to leave
    /// behind, so it answers itself.
    /// </summary>
    public abstract string Question { get; }

    protected StaffReasonDraft(Func<StaffReasonDraft, Task> send, Action close)
    {
        _send = send;
        _close = close;

        // Continue is gated on the same Problem that IsConfirming re-checks, so the button and the
        // setter agree on when the word is ready.
        ContinueCommand = new RelayCommand(() => IsConfirming = true, () => Problem is null);
        BackCommand = new RelayCommand(() => IsConfirming = false);
        CancelCommand = new RelayCommand(close);
        // Confirm stays disabled while IsSending is true, but IsSending raises no change
        // notification, so the button only re-evaluates on WPF's next requery; setting it before
        // awaiting the send is what keeps a double press from sending twice.
        ConfirmCommand = new RelayCommand(() => _send(this), () => Problem is null && !IsSending);
    }

    /// <summary>The small label above the title: the decision is overwhelmingly reached by its button
    /// on the queue card, so the context says that rather than presenting the form as the way in.</summary>
    public virtual string PanelKicker => "DÉCISION DU STAFF";

    public virtual string CancelText => "Annuler";

    public virtual string ContinueText => "Continuer";

    public virtual string BackText => "Retour";

    public virtual string ConfirmText => "Confirmer";

    /// <summary>The bot's own reason limit: 256; the form stops at it.</summary>
    public int ReasonMaxLength => 256;

    public string Reason
    {
        get => _reason;
        set
        {
            if (Set(ref _reason, value))
            {
                // Problem, HasProblem and CleanReason are all computed from Reason, so each needs
                // its own notification or the bound labels would show the old word.
                Raise(nameof(Problem));
                Raise(nameof(HasProblem));
                Raise(nameof(CleanReason));
                // RelayCommand availability is read through CommandManager, so without this
                // requery Continue and Confirm would stay greyed or lit on the previous word until
                // some other input event.
                CommandManager.InvalidateRequerySuggested();
            }
        }
    }

    /// <summary>What still stands between this word and the bot's rules.</summary>
    public virtual string? Problem => StaffStreamerRules.ReasonProblem(Reason);

    /// <summary>True while the decision asks for something besides the word; the moderator's window
    /// shows that line, absent by default.</summary>
    public virtual bool HasExtra => false;

    public virtual string ExtraLabel => string.Empty;

    public virtual string Extra
    {
        get => string.Empty;
        set { }
    }

    /// <summary>
    /// For subclasses whose Problem depends on more than Reason, such as an extra field, so the
    /// form and both gated commands refresh when that input changes.
    /// </summary>
    protected void RaiseProblem()
    {
        Raise(nameof(Problem));
        Raise(nameof(HasProblem));
        CommandManager.InvalidateRequerySuggested();
    }

    public bool HasProblem => Problem is not null;

    /// <summary>The bot trims the word the same way before keeping it.</summary>
    public string CleanReason => StaffStreamerRules.CleanReason(Reason);

    public bool IsConfirming
    {
        get => _isConfirming;
        set
        {
            // The value is stored ANDed with the validity check, so setting true while Problem is
            // non-null stores false: the confirmation page can only open on a word the rules
            // accept, even if a binding bypasses ContinueCommand.
            if (Set(ref _isConfirming, value && Problem is null))
            {
                Raise(nameof(IsWriting));
                // Question is raised when confirming flips because the confirmation page reads it
                // only then, against the word now fixed.
                Raise(nameof(Question));
            }
        }
    }

    /// <summary>
    /// The inverse of IsConfirming, exposed so the view can bind the writing page's visibility
    /// without a converter.
    /// </summary>
    public bool IsWriting => !IsConfirming;

    /// <summary>
    /// Set by the sender around the send; the draft itself never changes it.
    /// </summary>
    public bool IsSending { get; set; }

    public string? Error
    {
        get => _error;
        set => Set(ref _error, value);
    }

    public ICommand ContinueCommand { get; }

    public ICommand BackCommand { get; }

    public ICommand CancelCommand { get; }

    public ICommand ConfirmCommand { get; }

    /// <summary>
    /// Runs the close action supplied by the creator, so the owner decides what closing the draft
    /// means.
    /// </summary>
    public void Close() => _close();
}

/// <summary>One person kept at the switch's door, with the word that closed it.</summary>
public sealed class StaffDecisionDraft : StaffReasonDraft
{
    public StaffDecisionDraft(StaffStreamer streamer, StreamerDecision decision,
        Func<StaffDecisionDraft, Task> send, Action close)
        : base(draft => send((StaffDecisionDraft)draft), close)
    {
        Streamer = streamer;
        Decision = decision;
    }

    public StaffStreamer Streamer { get; }

    public StreamerDecision Decision { get; }

    public override string Title => Messages.StaffDecisionLabel(Decision).ToUpperInvariant();

    public override string Name => Streamer.DisplayName;

    public override string Effect => Messages.StaffDecisionEffect(Decision, Streamer.DisplayName);

    public override string ReasonLabel => Messages.StaffReasonLabel(Decision);

    public override string Question => Messages.StaffConfirmQuestion(Decision, Streamer.DisplayName);
}

/// <summary>One row of a staff card aimed at the person inside it rather than at the request: a record's
/// line, when it is there at all, and the moderation action that goes with it, with its own confirmation
/// (<see cref="StaffDutyVoidDraft" />, etc.).
/// </summary>
public sealed record StaffDutyRow(string Text, string ActionLabel, ICommand? Command)
{
    public bool HasAction => Command is not null;
}

/// <summary>
/// Striking out of — or putting back into — a streamer's know-the-rules record, with the word that
/// leaves behind, governed by the bot's <see cref="StaffStreamerRules.ReasonProblem" />, and the exact
/// sentence the moderator reconfirms (<see cref="Messages.StaffDutyQuestion" />).
/// </summary>
public sealed class StaffDutyVoidDraft : StaffReasonDraft
{
    public StaffDutyVoidDraft(StaffDutyOffenceView offence, string name,
        Func<StaffDutyVoidDraft, Task> send, Action close)
        : base(draft => send((StaffDutyVoidDraft)draft), close)
    {
        Offence = offence;
        Name = name;
    }

    public StaffDutyOffenceView Offence { get; }

    /// <summary>
    /// Derived from the offence's current state: a live offence opens a void draft, a voided one a
    /// restore draft, and the title and question follow.
    /// </summary>
    public bool Voiding => !Offence.IsVoided;

    public override string Title => (Voiding ? "Annuler" : "Remettre").ToUpperInvariant()
        + "  ·  " + "Infractions de service (Logbook)".ToUpperInvariant();

    /// <summary>Who the record belongs to: the reason goes out with their channel, not with the streamer's.</summary>
    public override string Name { get; }

    public override string Effect => Messages.StaffDutyEffect(Voiding, Name) + "  " + Messages.StaffDutyLine(Offence);

    public override string ReasonLabel => "Raison, pour le journal du staff (obligatoire, le joueur ne la voit pas)";

    public override string Question => Messages.StaffDutyQuestion(Voiding);
}

/// <summary>
/// Marking a member validated or not, with the word that leaves behind, the bot's own
/// <see cref="StaffStreamerRules.ReasonProblem" /> deciding what counts as an answer, and the exact
/// sentence the moderator reconfirms (<see cref="Messages.StaffVerificationQuestion" />).
/// </summary>
public sealed class StaffVerificationDraft : StaffReasonDraft
{
    public StaffVerificationDraft(string publicId, string name, VerificationDecision decision,
        Func<StaffVerificationDraft, Task> send, Action close)
        : base(draft => send((StaffVerificationDraft)draft), close)
    {
        PublicId = publicId;
        Name = name;
        Decision = decision;
    }

    public string PublicId { get; }

    public VerificationDecision Decision { get; }

    public override string Title => Messages.StaffVerificationLabel(Decision).ToUpperInvariant();

    /// <summary>Who the decision concerns: the reason goes out with their channel, not the moderator's.</summary>
    public override string Name { get; }

    public override string Effect => Messages.StaffVerificationEffect(Decision, Name);

    public override string ReasonLabel =>
        "Raison, pour le journal de modération (obligatoire, le joueur ne la voit pas). Ex. : « nouvelle partie commencée le 2026-10-21, vérifiée par … »";

    public override string Question => Messages.StaffVerificationQuestion(Decision, Name);
}

/// <summary>
/// Lifting the Discord block on one account, with the word that leaves behind and the exact sentence the
/// moderator reconfirms (<see cref="Messages.StaffDiscordUnblockQuestion" />).
/// The Discord numeric id asked for beside the word is the identity it is cleared under
/// (<see cref="StaffDiscordUnblockRules.IdIssue" />).
/// </summary>
public sealed class StaffDiscordUnblockDraft : StaffReasonDraft
{
    private string _discordId = string.Empty;

    public StaffDiscordUnblockDraft(string publicId, string name,
        Func<StaffDiscordUnblockDraft, Task> send, Action close)
        : base(draft => send((StaffDiscordUnblockDraft)draft), close)
    {
        PublicId = publicId;
        Name = name;
    }

    public string PublicId { get; }

    public override string Title => "Débloquer le lien Discord".ToUpperInvariant();

    public override string Name { get; }

    public override string Effect => Messages.StaffDiscordUnblockEffect(Name);

    public override string ReasonLabel =>
        "Raison, pour le journal du staff (obligatoire, le joueur ne la voit pas). Ex. : « il a un nouveau compte Steam et veut y relier son Discord, l'ancien compte est abandonné »";

    public override bool HasExtra => true;

    public override string ExtraLabel =>
        "Numéro du compte Discord du joueur (Discord : Paramètres, Avancés, Mode développeur, puis clic droit sur le membre, « Copier l'identifiant »)";

    public override string Extra
    {
        get => _discordId;
        set
        {
            if (Set(ref _discordId, value))
            {
                // The id takes part in Problem, so a changed id must re-run the checks and the
                // command gates just as a changed reason does.
                RaiseProblem();
            }
        }
    }

    /// <summary>The trimmed id the confirmation shows and the bot keys on (<see cref="StaffDiscordUnblockRules.Clean" />).</summary>
    public string CleanDiscordId => StaffDiscordUnblockRules.Clean(_discordId);

    /// <summary>What still stands between this word, this account and the bot's rules (the shared reason
    /// rules stay the base: the account is checked first).</summary>
    public override string? Problem => StaffDiscordUnblockRules.IdIssue(_discordId) ?? base.Problem;

    public override string Question => Messages.StaffDiscordUnblockQuestion(Name, CleanDiscordId);
}

/// <summary>A city a convoy leaves from, as the catalog offers it.</summary>
public sealed record ConvoyCityOption(string Label, ConvoyCity City)
{
    /// <summary>
    /// ToString returns the label so a combo box without a display template shows the city's name
    /// rather than the record dump.
    /// </summary>
    public override string ToString() => Label;
}

/// <summary>
/// One row of the staff's view of a convoy: the card drawn like the player's, with the moderator's own
/// actions under it.
/// </summary>
public sealed class StaffConvoyRow
{
    public StaffConvoyRow(StaffConvoyView view, bool isPast, IReadOnlyList<StaffActionRow> actions)
    {
        View = view;
        IsPast = isPast;
        Actions = actions;
    }

    public StaffConvoyView View { get; }

    public ConvoyView Convoy => View.Convoy;

    public string Title => ConvoyDisplay.Title(Convoy);

    public string Kicker => ConvoyDisplay.KindName(Convoy.Kind).ToUpperInvariant()
        + "  ·  " + ConvoyDisplay.StatusText(Convoy.Status);

    public string When => ConvoyDisplay.When(Convoy);

    public string CityLine => Convoy.Departure is { } city
        ? "Départ : " + ConvoyDisplay.CityLabel(city)
        : "Départ : à confirmer";

    /// <summary>
    /// Each absent or empty field becomes null and is filtered out; if none remain, the joined
    /// string is empty and the property returns null rather than "". Example: a route and a max of
    /// 8 give "Trajet : … · 8 joueurs max".
    /// </summary>
    public string? Details => string.Join("  ·  ", new[]
    {
        Convoy.Route is { Length: > 0 } route ? "Trajet : " + route : null,
        Convoy.Host is { Length: > 0 } host ? "Animé par " + host : null,
        Convoy.Mentor is { Length: > 0 } mentor ? "Parrain : " + mentor : null,
        Convoy.MaxPlayers is { } max ? $"{max} joueurs max" : null
    }.Where(part => part is not null)) is { Length: > 0 } details ? details : null;

    public string? Notes => Convoy.Notes;

    /// <summary>
    /// An empty attribution from Messages is turned into null so the view can hide the row on a
    /// null check alone.
    /// </summary>
    public string? ByLine => Messages.StaffConvoyBy(View) is { Length: > 0 } by ? by : null;

    /// <summary>
    /// Only a non-empty cancel reason produces a line; an empty one is treated as no reason.
    /// </summary>
    public string? CancelLine => View.CancelReason is { Length: > 0 } reason ? "Annulé : " + reason : null;

    public bool IsPlanned => Convoy.Status == "planned";

    public bool IsCancelled => Convoy.Status == "cancelled";

    public bool IsPast { get; }

    public IReadOnlyList<StaffActionRow> Actions { get; }

    public bool HasActions => Actions.Count > 0;
}
