/*
 * Holds a staff decision to rename a company, with or without its tag, as a reason draft. The base
 * class runs the reason step and the send flow. This class supplies the wording, choosing French
 * or English from a flag fixed at construction. The Name shown in the dialogs is fixed when the
 * draft is created.
 */
using EvsaNex.Core.Community;
using EvsaNex.Core.Localization;

namespace EvsaNex.App.ViewModels;

public sealed class StaffCompanyRenameDraft : StaffReasonDraft
{
    private bool _english;

    public StaffCompanyRenameDraft(CompanySummary company, bool withTag, bool english,
        Func<StaffCompanyRenameDraft, Task> send, Action close)
        : base(draft => send((StaffCompanyRenameDraft)draft), close)
    {
        Company = company;
        WithTag = withTag;
        _english = english;
        // The current name and tag are joined once at construction. For example, "Alpha" with tag
        // "ALP" gives "Alpha [ALP]".
        Name = $"{company.Name} [{company.Tag}]";
    }

    public CompanySummary Company { get; }
    public bool WithTag { get; }
    public override string Title => (WithTag ? Messages.StaffCompanyRenameWithTag(_english) : Messages.StaffCompanyRename(_english)).ToUpperInvariant();
    public override string Name { get; }
    public override string Effect => Messages.StaffCompanyRenameEffect(Name, WithTag, _english);
    public override string ReasonLabel => Messages.StaffCompanyRenameReasonLabel(_english);
    public override string Question => Messages.StaffCompanyRenameQuestion(Name, WithTag, _english);

    /// <summary>
    /// In English, any problem the base finds is replaced by one fixed English message. In French,
    /// the base text is kept as it is.
    /// </summary>
    public override string? Problem => base.Problem is not null && _english
        ? "Write a reason of 3 to 256 characters."
        : base.Problem;

    /// <summary>
    /// These labels keep the base wording unless the English flag is set.
    /// </summary>
    public override string PanelKicker => _english ? "STAFF DECISION" : base.PanelKicker;
    public override string CancelText => _english ? "Cancel" : base.CancelText;
    public override string ContinueText => _english ? "Continue" : base.ContinueText;
    public override string BackText => _english ? "Back" : base.BackText;
    public override string ConfirmText => _english ? "Confirm" : base.ConfirmText;
}
