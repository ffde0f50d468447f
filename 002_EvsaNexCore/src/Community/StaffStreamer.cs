using System.Collections.Generic;
using System.Linq;

namespace EvsaNex.Core.Community;

/// <summary>
/// The single record a staff moderation screen renders. It
/// joins the application to the submitting player WITH the StaffAccess
/// per-record classification and the player-ban — the two things only the
/// SERVER decides, and, deliberately, the two things the player-facing view
/// omits.
///
/// SECURITY: <see cref="PlayerBanned"/> is the ban fact. It lets staff WRITE
/// (a banned operator must be held back from `acknowledged`, where the vetting
/// record is the denylist's source of truth) and prevents staff APPROVING a
/// banned account back in. It is true ONLY when an operator-set ban is live.
/// READ it on the success path only, exactly like `reviewNote` and the contact
/// email — a 403/404 must not be a ban oracle.
///
/// Every snake_case key in the body
/// (<c>player_public_id</c>, <c>player_name</c>, <c>player_banned</c>,
/// <c>display_name</c>, <c>main_platform</c>, <c>live_url</c>, <c>platforms</c>,
/// <c>typical_session</c>, …) maps to the matching PascalCase property — a
/// status/owner UUID on the wire is the public id minted for an account, never
/// its bare database id (AdminStaffService), and `contact_email` is
/// <see cref="ContactEmail"/>.
///
/// The Channels/Application/Consent/Contract records already exist and decode the
/// moderator brief directly; this record adds the classification and identity
/// around them.
/// </summary>
/// <param name="Id">The streamer id — this record is never degraded, so non-null in practice; typed nullable only because the decodable carrier is.</param>
/// <param name="Status">pending | accepted | rejected | acknowledged.</param>
/// <param name="PlayerPublicId">The account's public id, non-null on a success.</param>
/// <param name="PlayerName">The linked account's exact case, "" when unlinked.</param>
/// <param name="PlayerBanned">True when an operator-set ban is live — the anti-spam signal.</param>
/// <param name="DisplayName">The audience-visible name, null pre-v5 (the row's public name is used there).</param>
/// <param name="MainPlatform">twitch | youtube | tiktok | kick | other.</param>
public sealed record StaffStreamer(
    string? Id,
    string Status,
    string PlayerPublicId,
    string PlayerName,
    bool PlayerBanned,
    string? DisplayName,
    string MainPlatform,
    StaffStreamerChannels Channels,
    IReadOnlyList<string> Languages,
    string Discord,
    string ContactEmail,
    StaffStreamerApplication Application,
    StaffStreamerConsent Consent,
    System.DateTimeOffset SubmittedAt,
    System.DateTimeOffset? ReviewedAt,
    string? ReviewNote,
    bool InGameApproved,
    System.DateTimeOffset? WithdrawnAt = null,
    System.DateTimeOffset? UpdatedAt = null,
    StaffStreamerContract? Contract = null
);

/// <summary>
/// The session's staff role, decoded off <c>MeView.role</c>.
///
/// <c>role</c> is the encrypted cookie's own claim (AuthService.MeView) — staff
/// READ it locally and gate on it; it is a UI affordance, never authority. The
/// MUTATION is re-authorized server-side (AdminStaffService): a triage never
/// trusts this, a stale propagation window, or a button a stale UI disables. A
/// UI may hide an action from people who cannot use it; it must never be the
/// mechanism that keeps someone out.
///
/// PARITY with AdminStaffService: staff is admin OR moderator, admin is owner, a
/// banned account is neither; and a banned account bails BEFORE the role.
/// </summary>
/// <param name="Role">user | moderator | admin, null when absent. Anything but moderator or admin never reads as staff.</param>
/// <param name="PublicId">The account's public id.</param>
/// <param name="Banned">A live ban — cuts all authority, staff included.</param>
/// <param name="Permissions">Per-staff permission GRANT for a moderator — the wire keys of
/// StaffPermissionRegistry.GrantableKeys. Null means absent OR a non-moderator: either way full staff authority,
/// so fail OPEN to keeping a set action visible — the server re-derives both and decides, and a triage never trusts a UI hide.</param>
public sealed record StaffViewer(string? Role, string? PublicId, bool Banned = false, IReadOnlyList<string>? Permissions = null)
{
    /// <summary>Staff is an admin or a moderator and not banned — AdminStaffService.IsStaff.</summary>
    public bool IsStaff => !Banned && (Role == "moderator" || Role == "admin");
    /// <summary>An admin (owner). A moderator is staff, not owner —
    /// AdminStaffService.IsAuthorizedForModeration/ForOwner, parity-tested.</summary>
    public bool IsOwner => !Banned && Role == "admin";
    /// <summary>True when this staff may act in <paramref name="permission"/> — the row action's `av.role === "admin" || grants.includes(k)`, moved behind the auth view. An owner bypasses (no row keys); staff with a null grant keep everything.</summary>
    public bool Has(string permission) => IsStaff && (IsOwner || Permissions == null || Permissions.Contains(permission));
    /// <summary>True when <paramref name="permission"/> is one of THIS record's Permissions — the privilege-list gate. Unlike <see cref="Has"/>, an owner or a null grant does not pass: only an explicit grant lists.</summary>
    public bool Lists(string permission) => IsStaff && Permissions != null && Permissions.Contains(permission);
    /// <summary>From the /me envelope; signed out (no me) reads as a viewer with no role, no id, no ban and no grant.</summary>
    public static StaffViewer Of(MeView? me) => me is null ? new StaffViewer(null, null) : new StaffViewer(me.Role, me.PublicId, me.Banned, me.StaffPermissions);
}

/// <summary>
/// One row-action's own verdict — the row action's `itemEnabled` lifted out behind the auth view,
/// the SAME shape as <see cref="WebSignupVerdict"/>. DetailSheetRenderers emits a DISABLED button with the reason
/// instead of omitting it, so "why" rides the verdict and this record stays UI-shaped, while ManagePageCommands
/// STAYS UI-agnostic: it takes the bool (<see cref="Enabled"/>) and forwards the control's disabled attribute, never
/// the reason.
/// </summary>
/// <param name="Decision">The verdict this option stands for — the moderation-intelligence recorder must never have to parse a button's
/// display label; a renamed atom is a compile error here instead of drift through a string compare. The verdict WIRE VALUE for the decision checkpoint's `decision` field lives with the whole checkpoint on <see cref="StreamerDecision"/>, not here, so a label change cannot reach it.</param>
/// <param name="Enabled">True when the transition is legal AND the loaded account can take it — false routes the control's disabled attribute, the only wiring.</param>
/// <param name="Why">The reason a control is disabled: the transition is from a different status, or the account already holds the verdict the action sets. Comes LAST, NO DEFAULT, on purpose: making (Decision, Enabled, Why) THE constructor means every caller proves its verdict by construction.</param>
public sealed record StreamerActionOption(StreamerDecision Decision, bool Enabled, string Why);
