/*
 * Sends a Steam account's queued consent changes: a pending driving withdrawal and an unsent
 * sharing consent version. Each success is recorded through the settings callbacks. A flag stops
 * overlapping sends while a call is awaited. After a failure, the next attempt waits for a pause
 * that depends on the outcome, and SendSoon clears that wait.
 */
using EvsaNex.Core.Settings;

namespace EvsaNex.Core.Community;

// Tries again after a pause, so a profile that keeps being refused is not asked again several times a second.
public sealed class PendingConsents(Func<AppSettings> getSettings, Action<AppSettings> saveSettings)
{
    /// <summary>
    /// MinValue means the next call is due at once.
    /// </summary>
    private DateTimeOffset _notBefore = DateTimeOffset.MinValue;
    private bool _isSending;

    public void SendSoon() => _notBefore = DateTimeOffset.MinValue;

    public async Task<CommunityOutcome?> SendDueAsync(
        DateTimeOffset now, ulong steamId, MeView? me,
        Func<Task<CommunityResponse<MeView>>> withdrawDriving,
        Func<int, Task<CommunityOutcome>>? tellSharing = null)
    {
        // Null means nothing was attempted: a send is already running, the retry pause has not
        // passed, or nothing is pending.
        if (_isSending
            || now < _notBefore
            || !AnyFor(getSettings().PreferencesOf(steamId)))
        {
            return null;
        }

        _isSending = true;
        try
        {
            CommunityOutcome? failure = null;
            var preferences = getSettings().PreferencesOf(steamId);
            if (preferences.DrivingWithdrawalPending)
            {
                var driving = await withdrawDriving();
                // A 404 counts as done only when the account view is known and has no driving
                // wordings.
                if (driving.IsOk
                    || (driving.Status == System.Net.HttpStatusCode.NotFound && me is not null && me.DrivingWordings is null))
                {
                    // Settings are read again after the await, so the save builds on current
                    // values rather than the copy taken before the call.
                    var settings = getSettings();
                    saveSettings(settings.WithPreferences(
                        steamId, DrivingConsent.WithdrawalConfirmed(settings.PreferencesOf(steamId))));
                }
                else
                {
                    failure = driving.Outcome;
                }
            }

            if (tellSharing is not null)
            {
                // Re-read because the driving step may have just saved new preferences.
                preferences = getSettings().PreferencesOf(steamId);
                if (preferences is not null && preferences.SharingConsentUnsent && preferences.ShareJournal)
                {
                    // The same version sent to the server is the one recorded as confirmed.
                    var version = SharingConsent.AgreedVersion(preferences);
                    var outcome = await tellSharing(version);
                    if (outcome is CommunityOutcome.Ok)
                    {
                        var settings = getSettings();
                        saveSettings(settings.WithPreferences(
                            steamId, SharingConsent.Confirmed(settings.PreferencesOf(steamId), version)));
                    }
                    else
                    {
                        // The first failure is kept, so a driving failure decides the retry pause.
                        failure ??= outcome;
                    }
                }
            }

            // An Offline failure at 12:00 blocks attempts until 12:01, TooFast until 12:02, and
            // any other failure until 12:05; success leaves no pause.
            _notBefore = failure is null ? DateTimeOffset.MinValue : now + RetryAfter(failure.Value);
            return failure ?? CommunityOutcome.Ok;
        }
        finally
        {
            _isSending = false;
        }
    }

    public static readonly TimeSpan RetryOffline = TimeSpan.FromMinutes(1);
    public static readonly TimeSpan RetryTooFast = TimeSpan.FromMinutes(2);
    public static readonly TimeSpan RetryRefused = TimeSpan.FromMinutes(5);

    /// <summary>
    /// ServerError shares the offline pause, and every unlisted outcome gets the longest pause.
    /// </summary>
    public static TimeSpan RetryAfter(CommunityOutcome outcome) => outcome switch
    {
        CommunityOutcome.Offline or CommunityOutcome.ServerError => RetryOffline,
        CommunityOutcome.TooFast => RetryTooFast,
        _ => RetryRefused,
    };

    /// <summary>
    /// Matches the checks that gate each step of SendDueAsync.
    /// </summary>
    public static bool AnyFor(AccountPreferences preferences) =>
        preferences.DrivingWithdrawalPending || (preferences.SharingConsentUnsent && preferences.ShareJournal);
}
