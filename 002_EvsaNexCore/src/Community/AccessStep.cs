namespace EvsaNex.Core.Community;

/// <summary>One step of the access checklist: which gate, its label, whether it is passed, and an
/// optional hint telling what to do next.</summary>
public sealed record AccessStep(
    AccessStepKind Kind,
    string Label,
    bool Done,
    string? Hint = null);
