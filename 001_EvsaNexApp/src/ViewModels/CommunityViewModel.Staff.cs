/*
 * Runs the staff part of a driver card: verifying or unverifying a save, unblocking the Discord
 * link, listing and voiding duty offences, and writing notes. Each ability checks a permission
 * string on Viewer, and every command also needs IsDriverStaff, no blocking reason from
 * StaffVerificationRules and no open draft. ResetDriverStaff sets the driver, clears lists and
 * drafts, then starts LoadDriverRecordAsync, whose counter keeps only the newest answer. Voiding
 * goes through a draft: BeginDutyVoid opens it, SendDutyVoidAsync sends it, and on success the
 * record is reloaded.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using EvsaNex.App.Mvvm;
using EvsaNex.Core.Community;
using EvsaNex.Core.Localization;
using EvsaNex.Core.Settings;

namespace EvsaNex.App.ViewModels;

/// <summary>
/// La part du staff sur la fiche d'un pilote : le classement vérifié, les infractions de service et les notes.
/// </summary>
public sealed partial class CommunityViewModel
{
    string? _driverName;

    string? _driverPublicId;

    /// <summary>Ce qu'on travaille aujourd'hui : le brouillon ouvert, s'il y en a un.</summary>
    StaffReasonDraft? _driverStaffDraft;

    /// <summary>Le message du geste le plus récent.</summary>
    string? _driverStaffMessage;

    string? _newNoteText;

    ICommand? _validateSave;

    ICommand? _removeValidation;

    ICommand? _unblockDiscord;

    ICommand? _addNote;

    /// <summary>
    /// Staff abilities need the viewer to be staff, a card on screen and a known driver id.
    /// </summary>
    public bool IsDriverStaff => IsStaff && DriverView is not null && _driverPublicId is not null;

    /// <summary>
    /// Null means nothing blocks a verification gesture; it is also null whenever the viewer is not
    /// acting as staff on a card.
    /// </summary>
    public string? DriverStaffWhy =>
        IsDriverStaff ? StaffVerificationRules.WhyNot(_driverPublicId, StaffViewer.Of(Me)) : null;

    public string DriverStaffKicker => "STAFF  ·  CLASSEMENT VÉRIFIÉ";

    public string DriverStaffLead =>
        "Pour un joueur qui avait déjà commencé une nouvelle sauvegarde avant la question du classement : tu le valides, il n'a pas à recommencer. Sa fiche vérifiée part du moment où tu valides. Jamais sur ta propre fiche : un autre membre du staff le fait.";

    public string ValidateSaveLabel => Messages.StaffVerificationLabel(VerificationDecision.Validate);

    public string RemoveValidationLabel => Messages.StaffVerificationLabel(VerificationDecision.Remove);

    /// <summary>
    /// Commands are created on first read and kept; each checks its own permission besides the
    /// shared conditions.
    /// </summary>
    public ICommand ValidateSaveCommand => _validateSave ??= new RelayCommand(
        () => BeginVerification(VerificationDecision.Validate),
        () => CanBeginVerification() && Viewer.Has("verification.validate"));

    public ICommand RemoveValidationCommand => _removeValidation ??= new RelayCommand(
        () => BeginVerification(VerificationDecision.Remove),
        () => CanBeginVerification() && Viewer.Has("verification.remove"));

    public bool CanValidateSave => IsDriverStaff && Viewer.Has("verification.validate");

    public bool CanRemoveValidation => IsDriverStaff && Viewer.Has("verification.remove");

    public string UnblockDiscordLabel => "Débloquer le lien Discord";

    public bool CanUnblockDiscord => IsDriverStaff && Viewer.Has("discord.unblock");

    public ICommand UnblockDiscordCommand => _unblockDiscord ??= new RelayCommand(BeginDiscordUnblock,
        () => CanBeginVerification() && Viewer.Has("discord.unblock"));

    public StaffReasonDraft? DriverStaffDraft
    {
        get => _driverStaffDraft;
        private set
        {
            // Opening or closing a draft re-checks all commands, since every gesture waits for no
            // draft to be open.
            if (Set(ref _driverStaffDraft, value))
            {
                Raise(nameof(HasDriverStaffDraft));
                CommandManager.InvalidateRequerySuggested();
            }
        }
    }

    public bool HasDriverStaffDraft => DriverStaffDraft is not null;

    public string? DriverStaffMessage
    {
        get => _driverStaffMessage;
        private set => Set(ref _driverStaffMessage, value);
    }

    /// <summary>
    /// Un geste du staff ne commence que si rien ne l'empêche sur ce pilote et qu'aucun brouillon n'est ouvert.
    /// </summary>
    bool CanBeginVerification() => IsDriverStaff && DriverStaffWhy is null && DriverStaffDraft is null;

    /// <summary>
    /// The id must be stored before the load starts, because LoadDriverRecordAsync reads it; a null
    /// id leaves both lists empty.
    /// </summary>
    void ResetDriverStaff(string? publicId, string? name)
    {
        _driverPublicId = publicId;
        _driverName = name;
        DriverStaffDraft = null;
        DriverStaffMessage = null;
        NewNoteText = string.Empty;
        Replace(DriverDutyOffences, []);
        Replace(DriverNotes, []);
        RaiseDriverStaff();
        _ = LoadDriverRecordAsync();
    }

    /// <summary>Les infractions de service du pilote ouvert, annulées marquées comme telles.</summary>
    public ObservableCollection<StaffDutyRow> DriverDutyOffences { get; } = [];

    /// <summary>Les notes du staff sur le pilote ouvert.</summary>
    public ObservableCollection<string> DriverNotes { get; } = [];

    public bool CanSeeDriverRecord => IsDriverStaff && Viewer.Has("players.view");

    /// <summary>
    /// Notes can be read with the notes permission, but never written on the viewer's own card.
    /// </summary>
    public bool CanWriteDriverNotes =>
        IsDriverStaff && Viewer.Has("notes.write") && !StaffVerificationRules.IsOwn(_driverPublicId, Viewer);

    public bool CanSeeDriverNotes => IsDriverStaff && Viewer.Has("notes.write");

    /// <summary>
    /// The empty texts show only to staff allowed to see that list, never as a false "none" to
    /// others.
    /// </summary>
    public bool HasNoDutyOffences => CanSeeDriverRecord && DriverDutyOffences.Count == 0;

    public bool HasNoDriverNotes => CanSeeDriverNotes && DriverNotes.Count == 0;

    public string DutyTitle => "Infractions de service (Logbook)";

    public string DutyNone => "Aucune infraction de service.";

    public string NotesTitle => "Notes du staff";

    public string NotesLead =>
        "Visibles par le staff seulement, jamais par le joueur. Gardées un temps limité, effacées si le joueur efface ses données.";

    public string NotesNone => "Aucune note.";

    public string AddNoteLabel => "Ajouter la note";

    public int NoteMaxLength => 500;

    public string? NewNoteText
    {
        get => _newNoteText;
        set
        {
            // Each edit re-checks AddNoteCommand, which stays disabled while StaffNoteRules finds
            // a problem with the text.
            if (Set(ref _newNoteText, value))
            {
                CommandManager.InvalidateRequerySuggested();
            }
        }
    }

    public ICommand AddNoteCommand => _addNote ??= new RelayCommand(AddNoteAsync,
        () => CanWriteDriverNotes && StaffNoteRules.Problem(NewNoteText) is null);

    /// <summary>
    /// Les infractions et les notes du pilote ouvert, vues par le staff. Un refus ne touche rien ;
    /// une réponse qui arrive après qu'on a ouvert un autre pilote se jette.
    /// </summary>
    async Task LoadDriverRecordAsync()
    {
        // The counter moves before any check, so even an early return makes an older request still
        // in flight be dropped when it answers.
        int ask = ++_recordAsk;
        var api = _client;
        if (api is null || _driverPublicId is not { } publicId || !CanSeeDriverRecord)
        {
            return;
        }

        var response = await api.GetStaffRecordAsync(publicId, CancellationToken.None);
        // A stale or refused answer leaves the lists as they were.
        if (ask != _recordAsk || !response.IsOk)
        {
            return;
        }

        bool own = StaffVerificationRules.IsOwn(publicId, Viewer);
        // Voiding needs its permission and is refused on the viewer's own record; without it the
        // rows get no command.
        bool canVoid = Viewer.Has("duty_offence.void") && !own;
        Replace(
            DriverDutyOffences,
            from offence in response.Value.DutyOffences ?? []
            select new StaffDutyRow(Messages.StaffDutyLine(offence), offence.IsVoided ? "Remettre" : "Annuler",
                canVoid ? new RelayCommand(() => BeginDutyVoid(offence), () => DriverStaffDraft is null) : null));
        Replace(DriverNotes, (response.Value.Notes ?? []).Select(Messages.StaffNoteLine));
        RaiseDriverRecord();
    }

    /// <summary>Annuler ou remettre une infraction, avec son motif.</summary>
    void BeginDutyVoid(StaffDutyOffenceView offence)
    {
        DriverStaffMessage = null;
        // The draft shows the stored driver name, else the card name, else an empty string;
        // cancelling it just clears the draft.
        DriverStaffDraft = new StaffDutyVoidDraft(offence, _driverName ?? DriverView?.Name ?? string.Empty,
            draft => SendDutyVoidAsync(draft), () => DriverStaffDraft = null);
    }

    async Task SendDutyVoidAsync(StaffDutyVoidDraft draft)
    {
        var api = _client;
        // A draft that still reports a problem is not sent.
        if (api is null || draft.Problem is not null)
        {
            return;
        }

        // IsSending and Error are reset here, and the finally block clears IsSending and re-checks
        // commands even if the call throws.
        draft.IsSending = true;
        draft.Error = null;
        try
        {
            var outcome = await api.VoidDutyOffenceAsync(draft.Offence.Id, draft.Voiding, draft.CleanReason, CancellationToken.None);
            if (outcome.IsOk)
            {
                _services.Log.Info($"Staff duty offence {draft.Offence.Id} {(draft.Voiding ? "voided" : "restored")}.");
                // On success the draft closes, a confirmation is shown and the record is reloaded
                // to show the new state.
                DriverStaffDraft = null;
                DriverStaffMessage = Messages.StaffDutyDone(draft.Voiding);
                await LoadDriverRecordAsync();
            }
            else
            {
                // On failure the draft stays open with the explained error so the staff member can
                // retry.
                draft.Error = ExplainStaff(outcome.Outcome, outcome.ErrorCode, outcome.Status, Messages.StaffCardRefusal);
            }
        }
        finally
        {
            draft.IsSending = false;
            CommandManager.InvalidateRequerySuggested();
        }
    }
}
