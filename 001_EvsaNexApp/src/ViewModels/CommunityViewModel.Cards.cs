/*
 * Loads a driver's public card, the ranking feature flags and card options, and sends company join
 * requests for the community page. Each action goes through the shared API client and writes
 * results into observable properties. The driver card is built twice from one response: once as a
 * driver view and once as a fiche, each with its own notice. A request counter drops card
 * responses that arrive after a newer request. The feature flags are re-read only after a minimum
 * age has passed.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using EvsaNex.App.Mvvm;
using EvsaNex.Core.Community;
using EvsaNex.Core.Community.Rankings;

namespace EvsaNex.App.ViewModels;

/// <summary>
/// The "Communauté" page : state, sessions, tabs and actions.
/// </summary>
public sealed partial class CommunityViewModel : ObservableObject
{
    /// <summary>Opens a driver's public card; waits for the session if none is open yet.</summary>
    public async Task OpenDriverAsync(string publicId)
    {
        // With no client yet, only the last requested id is kept in the pending field and nothing
        // is loaded.
        var client = _client;
        if (client is null)
        {
            _pendingDriver = publicId;
            return;
        }

        // Each call bumps the counter. Opening A then B gives B the value 2, so A's late reply
        // sees 2 ≠ 1 and is discarded.
        var ask = ++_driverAsk;
        // Clears the old card and staff state before the await, so a previous driver never shows
        // while the new one loads.
        DriverView = null;
        Fiche = null;
        ResetDriverStaff(null, null);
        var text = PageText;
        DriverNotice = "Un instant…";
        FicheNotice = text.CardLoading;
        IsDriverOpen = true;

        var card = await client.GetDriverAsync(publicId, CancellationToken.None);
        if (ask != _driverAsk)
        {
            return;
        }

        DriverView = card.IsOk
            ? ToView(card.Value) with
            {
                CanOpenCompanyCard = AreCardsOpen && card.Value.Company is not null,
                English = UiEnglish,
            }
            : null;
        // The filtered board is passed before the full board when building the ranking line.
        Fiche = card.IsOk
            ? FicheView.Of(card.Value, text, AreCardsOpen,
                RankingMarks.LineOf(publicId, new CommunityLeaderboard[] { _filteredBoard, _board }))
            : null;
        // A missing public card gets its own privacy message; any other failure goes through
        // Explain with the outcome and error code.
        DriverNotice = card.IsOk
            ? null
            : card.ErrorCode == "driver_not_found"
                ? "Ce camionneur n'a pas de fiche publique (il ne partage pas son Logbook, ou il n'a pas encore accepté la mise à jour du partage de conduite) : son profil reste privé."
                : Explain(card.Outcome, card.ErrorCode, null);
        FicheNotice = card.IsOk
            ? null
            : card.ErrorCode == "driver_not_found"
                ? text.CardPrivate
                : Explain(card.Outcome, card.ErrorCode, null);
        // Staff state gets the id and name only on success and stays cleared on failure.
        ResetDriverStaff(card.IsOk ? publicId : null, card.IsOk ? card.Value.DisplayName : null);
    }

    /// <summary>Reads which ranking features are open (cards, highlights, seasons) and the card options.</summary>
    private async Task RefreshCardsInfoAsync(CommunityApiClient client)
    {
        // Calls within the maximum age of the last attempt return without any request.
        if (DateTimeOffset.UtcNow - _cardsInfoAt < CardsInfoMaxAge)
        {
            return;
        }

        // The timestamp is set before the request, so a failed attempt also waits out the full
        // age.
        _cardsInfoAt = DateTimeOffset.UtcNow;
        var info = await client.GetRankingsInfoAsync(CancellationToken.None);
        // A 404 falls through with a null value, which turns every feature off. Other failures
        // keep the previous flags.
        if (!info.IsOk && info.Status != HttpStatusCode.NotFound)
        {
            return;
        }

        AreCardsOpen = info.Value?.Cards ?? false;
        AreHighlightsOpen = info.Value?.Highlights ?? false;
        await RefreshSeasonsAsync(client, info.Value?.Seasons ?? false);

        // Card options are fetched only when a feature is open and the user is connected.
        if ((AreHighlightsOpen || AreCardsOpen) && IsConnected)
        {
            var options = await client.GetCardOptionsAsync(CancellationToken.None);
            if (options.IsOk)
            {
                _hideFromWorst = options.Value.HideFromWorst;
                Raise("HideFromWorst");
            }
        }

        // Raised even when options were not fetched, so bindings re-read whether the option is
        // shown.
        Raise("ShowsHideFromWorst");
    }

    /// <summary>Sends a request to join a company, leaving the current one if already a driver.</summary>
    private async Task SendJoinRequestAsync(long companyId)
    {
        var message = JoinMessage.Trim();
        // A user who is already a driver asks to leave the current company as part of the join
        // request.
        var leaveCurrent = CompanyMoves.IsDriver(Me);
        await ActAsync(
            c => c.RequestJoinAsync(companyId, message, leaveCurrent, CancellationToken.None),
            "Demande envoyée. Le patron de la compagnie va te répondre ici.");

        // The typed message is cleared only once Me lists a request for this company, so it
        // survives when none is listed.
        if (Me?.JoinRequests?.Any(r => r.CompanyId == companyId) ?? false)
        {
            JoinMessage = string.Empty;
        }
    }

    /// <summary>SVG path data of the road statistics icons.</summary>
    private static class RoadIcons
    {
        public const string AverageKm = "M3,18 A9,9 0 0 1 21,18 M12,18 L16.5,11 M5.2,13.8 L6.9,14.8 M12,9 V11 M18.8,13.8 L17.1,14.8";
        public const string OnTime = "M12,3 A9,9 0 1 1 11.99,3 Z M12,7 V12 L15.5,14.5";
        public const string Damage = "M7,3 H17 L16,10 A4,4 0 0 1 8,10 Z M12,14 V20 M8.5,20.5 H15.5 M10.5,4.5 L12.5,7 L11,9";
        public const string Tonnes = "M8.5,8 A3.5,3.5 0 0 1 15.5,8 M4.5,8 H19.5 L21,20.5 H3 Z M9,15 H15";
        public const string LongestHaul = "M5,19 A1.6,1.6 0 1 1 4.99,19 Z M5,17.5 C5,12.5 18,15 18,9 M18,9 V2.5 L22,4 L18,5.5";
        public const string Cargo = "M3.5,8.5 H20.5 V20 H3.5 Z M3.5,8.5 L6,4.5 H18 L20.5,8.5 M9.5,12.5 H14.5";
        public const string Route = "M6,3 A2.4,2.4 0 1 1 5.99,3 Z M18,14.5 A2.4,2.4 0 1 1 17.99,14.5 Z M6,8 C6,13 18,8.5 18,14.5";
        public const string Truck = "M2.5,17 V11.5 L4.5,10.5 H9 V5.5 H13.5 L15,9 V17 M15,11 H21.5 V17 M2.5,17 H21.5 M10.5,7 H13 L13.8,9 H10.5 Z M17,11 V9.5 H20 V11 M6,17 A1.9,1.9 0 1 1 5.99,17 Z M18,17 A1.9,1.9 0 1 1 17.99,17 Z";
        public const string Destination = "M12,21.5 C12,21.5 5,14.5 5,9.5 A7,7 0 0 1 19,9.5 C19,14.5 12,21.5 12,21.5 Z M12,7 A2.5,2.5 0 1 1 11.99,7 Z";
    }
}

/// <summary>One column of a company's tables.</summary>
public sealed record CompanyPeriodColumn(
    string Title, string Deliveries, string Km, string Revenue, string PerKm, string Offences);

/// <summary>One member's row in the company card : name + line + tappable card.</summary>
public sealed record CompanyDriverRow(string Name, string Line, string PublicId);
