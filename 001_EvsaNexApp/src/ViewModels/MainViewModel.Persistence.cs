using System.Windows.Input;
using EvsaNex.App.Mvvm;
using EvsaNex.App.Views;
using EvsaNex.Core.Community;
using EvsaNex.Core.Community.Rankings;
using EvsaNex.Core.Journal;
using EvsaNex.Core.Manifest;
using EvsaNex.Core.Overlay;
using EvsaNex.Core.Settings;
using EvsaNex.Core.Tutorial;
using EvsaNex.Core.Workshop;
using EvsaNex.App.Services;
using EvsaNex.Core.Localization;
using EvsaNex.Core.Signing;

namespace EvsaNex.App.ViewModels;

public sealed partial class MainViewModel
{
    /// <summary>Answers the consent-upgrade banner: accept shares finished runs.</summary>
    private async Task AnswerConsentUpgradeAsync(bool accept)
    {
        // The card closes first, so a demo or signed-out session still dismisses the banner even
        // though nothing is saved.
        IsConsentUpgradeOpen = false;
        if (SignedInId is not { } steamId || IsDemoIdentity)
        {
            return;
        }

        // The answer is saved before the server call, so a refusal or a failed call still leaves
        // the question answered on this PC.
        SaveJournalSettings(ConsentUpgradePrompt.Answered(_settings, steamId, accept));
        _services.Log.Info(
            "Truck sharing question answered: " + (accept ? "accepted" : "refused") + ".");
        if (!accept)
        {
            StatusText = "Rien ne change : tu partages seulement ce que tu partageais déjà. "
                + "Ton camion reste sur ce PC.";
            return;
        }

        // Only an acceptance reaches the server; a failed call leaves the journal's own share
        // status on screen instead of the success text.
        CommunityOutcome truckAnswer = await Journal.TellTruckConsentAsync();
        StatusText = truckAnswer == CommunityOutcome.Ok
            ? "Ton camion et ton arrivée dans ta compagnie paraîtront sur ta fiche."
            : Journal.ShareStatus;
    }

    // The driving-data question: same yes/no card shape as the two above. Shown
    // once, after the others.

    /// <summary>Whether the driving-data question card is open.</summary>
    public bool IsDrivingConsentOpen
    {
        get => _isDrivingConsentOpen;
        private set => Set(ref _isDrivingConsentOpen, value);
    }

    public string DrivingConsentKicker => "TON LOGBOOK";
    public string DrivingConsentTitle => DrivingConsent.French.Title;
    public string DrivingConsentText => DrivingConsent.FrenchText;
    public string DrivingConsentAccept => "Accepter";
    public string DrivingConsentRefuse => "Refuser";
    public ICommand AcceptDrivingConsentCommand { get; }
    public ICommand RefuseDrivingConsentCommand { get; }

    /// <summary>Shows the driving-data question when (and only when) it applies.</summary>
    private void OfferDrivingConsent()
    {
        // The other two questions take the first open. This one waits its turn, then gets asked.
        if (_drivingConsentOffered || IsSharingPromptOpen || IsConsentUpgradeOpen ||
            IsDrivingConsentOpen || SignedInId is not { } steamId || IsDemoIdentity ||
            Community.Me is not { } me)
        {
            return;
        }

        // Whether to ask depends on the saved preferences for this account, the member record, the
        // connection state and whether the run is automated.
        if (DrivingConsent.ShouldAsk(_settings.PreferencesOf(steamId), me, Community.IsConnected,
            _services.Options.IsAutomatedRun))
        {
            _drivingConsentOffered = true;
            IsDrivingConsentOpen = true;
        }
    }

    /// <summary>
    /// Opens the ranking page on a requested period and list, from a launch request
    /// (`period:list`, or `legend`). "auto" opens the page as usual.
    /// </summary>
    private void OpenRankingsFrom(string spec)
    {
        if (spec.Equals("auto", StringComparison.OrdinalIgnoreCase))
        {
            Rankings.Open();
            return;
        }

        // Splits on the first colon only, so "month:drives:x" gives the period "month" and the
        // list "drives:x", which then fails to parse and falls back to null.
        string[] parts = spec.Split(':', 2);
        // Any unknown period, "legend" included, falls back to the week's ranking; "legend" is
        // passed on separately as its own flag.
        RankingPeriod period = parts[0].ToLowerInvariant() switch
        {
            "month" => RankingPeriod.Month,
            "past" => RankingPeriod.Past,
            _ => RankingPeriod.Week,
        };
        // A missing or unknown list name yields null rather than failing, leaving the list choice
        // to the rankings page.
        RankingList? list = parts.Length > 1
            && Enum.TryParse(parts[1], ignoreCase: true, out RankingList chosen) ? chosen : null;
        Rankings.OpenOn(period, list, parts[0].Equals("legend", StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Asks about sharing the event's driving data when an event share is requested.
    /// </summary>
    private void OnEventShareRequested()
    {
        if (SignedInId is null || IsDemoIdentity)
        {
            return;
        }

        // Members who don't share yet get the sharing card first; the driving-data question is
        // only asked directly of members who already share.
        if (!Journal.ShareWithCommunity)
        {
            IsSharingPromptOpen = true;
            return;
        }

        // Already sharing: the driving-data question comes next.
        AskDrivingConsent();
    }

    /// <summary>Asks the driving-data question, when a member has not answered it yet.</summary>
    private void AskDrivingConsent()
    {
        if (SignedInId is not null && !IsDemoIdentity && DrivingConsent.IsOffered(Community.Me))
        {
            IsDrivingConsentOpen = true;
        }
    }

    /// <summary>
    /// Answers the driving-data question and records the choice.
    /// </summary>
    private async Task AnswerDrivingConsentAsync(bool accept)
    {
        IsDrivingConsentOpen = false;
        if (SignedInId is not { } steamId || IsDemoIdentity)
        {
            return;
        }

        _services.Log.Info(
            "Driving-data question answered: " + (accept ? "accepted" : "refused") + ".");

        if (!accept)
        {
            // A refusal keeps whatever the server is known to hold, so an earlier opt-in is not
            // lost from the local record.
            SaveJournalSettings(DrivingConsent.Answered(_settings, steamId, false,
                serverHolds: DrivingConsent.ServerHolds(Community.Me, _settings.PreferencesOf(steamId))));
            StatusText = "Rien ne change : tu partages seulement ce que tu partageais déjà.";
            Journal.OnDrivingConsentChanged();
            Community.RaiseEventDrivingData();
            // Pending consents are pushed at once on refusal; the acceptance path below sends its
            // own calls instead.
            Journal.SendPendingConsentsNow();
            return;
        }

        // A pending withdrawal is sent before any new opt-in.
        bool withdrawalDone = true;
        // The server must see the withdrawal before the new opt-in; if the withdrawal fails, no
        // opt-in is sent at all.
        if (_settings.PreferencesOf(steamId).DrivingWithdrawalPending)
        {
            CommunityResponse<MeView> withdrawal = await Community.SetDrivingConsentAsync(false);
            withdrawalDone = withdrawal.IsOk;
            if (withdrawalDone)
            {
                // Recorded at once, so the withdrawal is not sent again.
                SaveJournalSettings(_settings.WithPreferences(steamId,
                    DrivingConsent.WithdrawalConfirmed(_settings.PreferencesOf(steamId))));
            }
        }

        // Short-circuits: the opt-in call is made only after any pending withdrawal succeeded.
        bool accepted = withdrawalDone
            && (await Community.SetDrivingConsentAsync(true)).IsOk;
        if (!accepted)
        {
            AccountPreferences current = _settings.PreferencesOf(steamId);
            SaveJournalSettings(_settings.WithPreferences(steamId, current with
            {
                // The older wording stays only when the withdrawal went through and it
                // still holds; the asked wording is cleared.
                DrivingConsentWording = withdrawalDone && DrivingConsent.HoldsOlder(current)
                    ? current.DrivingConsentWording
                    : string.Empty,
                DrivingConsentAsked = string.Empty,
            }));
            // Clearing the offered flag lets the question be offered again later in the session
            // after the server refused or failed.
            _drivingConsentOffered = false;
            StatusText = "Le serveur n'a pas pris ton choix : rien n'est envoyé. "
                + "Réessaie plus tard.";
        }
        else
        {
            SaveJournalSettings(DrivingConsent.Answered(_settings, steamId, true, serverHolds: false));
            StatusText = "Tes réglages de conduite, tes km et ton temps de jeu "
                + "partent maintenant avec tes livraisons.";
        }

        // Both success and failure paths notify the journal and community views, since the local
        // record changed either way.
        Journal.OnDrivingConsentChanged();
        Community.RaiseEventDrivingData();
    }

    /// <summary>Whether the rankings recoverability question is on screen.</summary>
    public bool IsFreshStartOpen
    {
        get => _isFreshStartOpen;
        private set => Set(ref _isFreshStartOpen, value);
    }

    public string FreshStartKicker => "CLASSEMENTS";
    public string FreshStartTitle => "As-tu gardé ta sauvegarde ou recommences-tu à zéro ?";
    public string FreshStartText =>
        "Il y a deux classements séparés pour que chacun se compare à ses pareils.\n\n"
        + "• Tu recommences à zéro : tu entres au classement vérifié. Tant que tout ce qu'on "
        + "mesure reste cohérent (la paie de chaque livraison, les km roulés au compteur, "
        + "le temps du jeu), tu y restes. Une incohérence te place au classement non "
        + "vérifié, avec la raison.\n"
        + "• Tu as gardé ta sauvegarde : tu es au classement non vérifié, toujours le bienvenu.\n\n"
        + "On ne lit jamais ta sauvegarde : seulement ce que le lanceur mesure pendant que "
        + "tu joues. Seules tes propres livraisons comptent (jamais celles de tes employés).";
    public string FreshStartYes => "Je recommence à zéro";
    public string FreshStartNo => "J'ai gardé ma sauvegarde";
    public ICommand FreshStartYesCommand { get; }
    public ICommand FreshStartNoCommand { get; }

    /// <summary>Shows the question once, after the other questions, when it applies.</summary>
    private void OfferFreshStart()
    {
        if (_freshStartOffered || IsSharingPromptOpen || IsConsentUpgradeOpen
            || IsDrivingConsentOpen || IsFreshStartOpen
            || SignedInId is not { } steamId || IsDemoIdentity)
        {
            return;
        }

        // A consent counts only when the member record holds a 64-character value; null, empty or
        // any other length counts as no consent.
        bool hasConsented = Community.Me?.DrivingConsent is { Length: 64 };
        if (RankingAdvice.ShouldAskFreshStart(Community.Ranking, hasConsented, _services.Options.IsAutomatedRun))
        {
            _freshStartOffered = true;
            IsFreshStartOpen = true;
        }
    }

    /// <summary>Records the member's answer on the server, then says what changes.</summary>
    private async Task AnswerFreshStartAsync(bool freshStart)
    {
        // The card closes before the server answers; on failure the answer is not recorded, so the
        // status text tells the member the question will come back.
        IsFreshStartOpen = false;
        if (SignedInId is not { } steamId || IsDemoIdentity)
        {
            return;
        }

        CommunityResponse<RankingView> answer =
            await Community.SetFreshStartAsync(freshStart);
        _services.Log.Info(
            "Rankings first-connection question answered: " + (freshStart ? "fresh start" : "kept save")
            + $" ({answer.Outcome}).");
        StatusText = !answer.IsOk
            ? "Ta réponse n'a pas pu être envoyée : la question reviendra."
            : freshStart
                ? "C'est noté : tu es au classement vérifié à partir de maintenant."
                : "C'est noté : tu es au classement non vérifié. Si tu recommences ta carrière "
                  + "à zéro plus tard, demande au staff de te passer au vérifié.";
    }
}
