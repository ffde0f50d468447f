namespace EvsaNex.Core.Community;

/// <summary>A staff decision on a driver's verification, with its written reason.</summary>
public sealed record StaffVerificationRequest(string Reason, bool Value);

/// <summary>
/// What a driver looks like to the staff and who may decide on them.
/// Pure rules: no storage, no UI.
/// </summary>
public static class StaffVerificationRules
{
    public const string OwnProfile =
        "C'est ta propre fiche : un autre membre du staff doit valider ta sauvegarde.";

    /// <summary>True when the decision validates the driver.</summary>
    public static bool Value(VerificationDecision decision) => decision is VerificationDecision.Validate;

    /// <summary>
    /// Null when the viewer can decide on this driver, else the reason on the disabled buttons.
    /// Own profile and not staff read differently on the same section.
    /// </summary>
    public static string? WhyNot(string driverPublicId, StaffViewer viewer)
    {
        // Same text as StaffStreamerRules.NotStaff. Non-staff is checked first, so it wins over
        // own profile.
        if (!viewer.IsStaff) return "Réservé au staff (modérateurs et admins).";
        return IsOwn(driverPublicId, viewer)
            ? OwnProfile
            : null;
    }

    /// <summary>
    /// The viewer is the subject: another member of the staff must decide on their own fiche.
    /// </summary>
    public static bool IsOwn(string driverPublicId, StaffViewer viewer)
    {
        // The same rule as the streamer check. A missing or empty PublicId never matches, and case
        // counts, so such a viewer can still decide.
        var publicId = viewer.PublicId;
        return publicId is { Length: > 0 }
            && string.Equals(driverPublicId, publicId, StringComparison.Ordinal);
    }
}
