namespace EvsaNex.Core.Community;

/// A player page's header + the timeline the site merges client-side: every non-voided duty
/// violation (offence + auto-ban), every note, every recorded staff action on the player. Bans
/// carry their reason through the audit entry, so no fourth section is needed.
public sealed record StaffPlayerRecord(
    StaffPlayerHead Player,
    IReadOnlyList<StaffDutyOffenceView> DutyOffences,
    IReadOnlyList<StaffNoteView> Notes,
    IReadOnlyList<StaffAuditEntry> Audit);

/// <summary>
/// Hidden and Banned are independent flags, so a player may be both.
/// </summary>
public sealed record StaffPlayerHead(string PublicId, string DisplayName, string Role, bool Hidden, bool Banned);

/// One recorded duty violation. <see cref="VoidedAt"/> marks a pardoned offence (kept for the
/// audit trail).
public sealed record StaffDutyOffenceView(long Id, DateTimeOffset At, string Type, string Reason, DateTimeOffset? VoidedAt)
{
    /// <summary>
    /// A pardoned offence stays in DutyOffences for the trail; consumers decide by this flag, not
    /// by absence.
    /// </summary>
    public bool IsVoided => VoidedAt is not null;
}

public sealed record StaffNoteView(long Id, DateTimeOffset At, string Author, string Text);

/// Shared body of the yes/no actions (hide, lock, unlock, cancel-activation): the site already
/// knows the path's target, so the body carries just the verdict.
public sealed record StaffValueRequest(string Reason, bool Value);

/// The one write a player page offers that toggles nothing: you only add a note.
public sealed record StaffNoteRequest(string Text);

/// What a note may say. Trimmed before counting, so a blank paste cannot ride the minimum.
public static class StaffNoteRules
{
    public const int MinLength = 10;
    public const int MaxLength = 500;

    /// The reason a note cannot be kept as written, or null when it may be kept.
    public static string? Problem(string text)
    {
        // Length is measured only after StaffStreamerRules.CleanReason, so characters it strips
        // never count toward MinLength; the caller should store that cleaned form so the kept note
        // matches the checked length.
        var clean = StaffStreamerRules.CleanReason(text);
        // Both bounds are inclusive: a 10-character or 500-character cleaned note returns null, 9
        // or 501 returns a message.
        return clean.Length < MinLength ? $"Écris une note d'au moins {MinLength} caractères."
            : clean.Length > MaxLength ? $"La note est trop longue : {MaxLength} caractères au plus."
            : null;
    }
}
