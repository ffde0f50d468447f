namespace EvsaNex.Core.Journal;

/// <summary>Routes the shell flow - one decision, so the privacy screen cannot be skipped by accident.</summary>
public static class LogbookDoors
{
    /// <summary>Returns the privacy screen exactly when identity exists, consent is missing, and no update is waiting.</summary>
    /// <param name="hasIdentity">True when an anonymous device profile exists.</param>
    /// <param name="hasConsent">True when privacy consent is on record.</param>
    /// <param name="isModUpdateWaiting">True when startup is already interrupted by an update notice.</param>
    /// <returns><see cref="LogbookDoor.PrivacyScreen"/> for [identity, no consent, no update]; otherwise <see cref="LogbookDoor.Pages"/>.</returns>
    public static LogbookDoor For(bool hasIdentity, bool hasConsent, bool isModUpdateWaiting) =>
        hasIdentity && !hasConsent && !isModUpdateWaiting ? LogbookDoor.PrivacyScreen : LogbookDoor.Pages;
}
