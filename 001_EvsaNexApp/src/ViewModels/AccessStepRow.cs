using EvsaNex.Core.Community;

namespace EvsaNex.App.ViewModels;

/// <summary>
/// One row of the access checklist: which step, an optional label, whether it is done,
/// and an optional hint.
/// </summary>
public sealed record AccessStepRow(
    AccessStepKind Kind,
    string? Label,
    bool Done,
    string? Hint)
{
    /// <summary>
    /// Only a null Hint counts as having no hint.
    /// </summary>
    public bool HasHint => Hint is not null;
}
