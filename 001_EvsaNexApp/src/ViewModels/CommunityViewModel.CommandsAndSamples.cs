/*
 * Holds time-span constants, badge path strings and sample data for the community screen, plus the
 * command handlers and their enable checks for company, leave, disband and sign-in erasure. The
 * sample fillers build records through local factory functions, load them into bound collections
 * with Replace, and then raise the derived flag properties so views re-read them. Disband and
 * erasure take two steps: one handler opens a confirmation by setting a flag, and a second runs
 * the async work through RunAsync. Status changes are posted to the UI thread before any property
 * is raised or refresh is started.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using EvsaNex.App.Mvvm;
using EvsaNex.App.Services;
using EvsaNex.App.Views;
using EvsaNex.Core.Community;
using EvsaNex.Core.Community.Cards;
using EvsaNex.Core.Community.Rankings;
using EvsaNex.Core.Localization;
using EvsaNex.Core.Steam;

namespace EvsaNex.App.ViewModels;

public sealed partial class CommunityViewModel : ObservableObject
{
    private static readonly TimeSpan CardsInfoMaxAge = TimeSpan.FromMinutes(5);
    private static readonly TimeSpan BoardMaxAge = TimeSpan.FromMinutes(2);

    /// <summary>
    /// The ordinal comparer makes lookups exact and case-sensitive, so "Top3" would not match the
    /// "top3" key.
    /// </summary>
    private static readonly Dictionary<string, string> BadgeIcons = new(StringComparer.Ordinal)
    {
        ["top3"] = "M7,3.5 H17 V8.5 A5,5 0 0 1 7,8.5 Z "
                 + "M7,5 H3.5 V6.5 A3.5,3.5 0 0 0 7,10 "
                 + "M17,5 H20.5 V6.5 A3.5,3.5 0 0 1 17,10 "
                 + "M12,13.5 V17 M8,20.5 H16 L15,17 H9 Z",
        ["manager"] = "M12,2.8 L14.7,8.4 L20.8,9.1 L16.3,13.3 L17.5,19.4 L12,16.4 L6.5,19.4 L7.7,13.3 L3.2,9.1 L9.3,8.4 Z",
        ["clean_streak"] = "M12,2.5 L19.5,5.5 V11 C19.5,15.8 16.3,19.6 12,21.5 C7.7,19.6 4.5,15.8 4.5,11 V5.5 Z "
                         + "M8.5,11.8 L11,14.3 L15.8,9.2",
        ["deliveries"] = "M3.5,7 L12,3 L20.5,7 V17 L12,21 L3.5,17 Z "
                       + "M3.5,7 L12,11 L20.5,7 M12,11 V21 "
                       + "M7.8,5 L16.2,9",
        ["distance"] = "M9,3 L5,21 M15,3 L19,21 M12,3.5 V6.5 M12,10 V13 M12,16.5 V19.5"
    };

    private static readonly TimeSpan EventAsksEvery = TimeSpan.FromSeconds(60);
    private static readonly TimeSpan MeMaxAge = TimeSpan.FromMinutes(3);

    private void FillStaffStreamersSample()
    {
        var now = DateTimeOffset.UtcNow;
        var viewer = Viewer;
        // Every timestamp is an offset from the same captured now, so the sample stays recent
        // whenever it is built. A "pending" status leaves the fourth timestamp null, while other
        // statuses set it to eight days ago.
        StaffStreamer Streamer(string id, string status, string name, string platform,
            StaffStreamerChannels channels, bool inGame, StaffStreamerContract? contract) =>
            new(id, status, "p-" + id, name, false, name, platform, channels, ["fr"],
                "exemple#0001", "exemple@example.com",
                new StaffStreamerApplication("Camions, convois", "Mardi et jeudi soir", "Environ 40 personnes", true),
                new StaffStreamerConsent(true, true, inGame, null, now.AddDays(-10)),
                now.AddDays(-9),
                status == "pending" ? null : now.AddDays(-8),
                null, inGame, null, null, contract);
        StaffStreamer[] items =
        {
            Streamer("s-1", "pending", "Exemple Diffusion", "twitch",
                new StaffStreamerChannels("https://www.twitch.tv/exemple_qa",
                    "https://www.youtube.com/@exemple-qa", null, null),
                inGame: false, contract: null),
            Streamer("s-2", "approved", "Exemple Route Bilingue", "youtube",
                new StaffStreamerChannels(null, "https://www.youtube.com/@exemple-route", null,
                    "https://www.tiktok.com/@exemple"),
                inGame: true,
                contract: new StaffStreamerContract("due_soon", now.AddDays(-25), now.AddDays(5), 5, null, null))
        };
        // Items go through StaffStreamerRules.Ordered before mapping, and every card is built
        // against the viewer captured at the start. Both flags are raised after the replace so
        // bindings read them against the new cards.
        Replace(StaffCards, StaffStreamerRules.Ordered(items).Select(s => CardOf(s, viewer)));
        Raise(nameof(HasStaffCards));
        Raise(nameof(IsStaffEmpty));
        OpenStaffCapture();
    }

    private void FillJournalSample()
    {
        var now = DateTimeOffset.UtcNow;
        StaffAuditEntry Entry(long id, double hours, string action, string reason, string? target) =>
            new(id, now.AddHours(-hours), action, reason, "Exemple Modérateur", target,
                target is null ? null : "p-9", null);
        var entries = new[]
        {
            Entry(5, 1, "convoy_created", "Dorlavan du samedi confirmé.", null),
            Entry(4, 5, "streamer_approved", "Chaîne vérifiée, accord signé.", "Exemple Diffusion"),
            Entry(3, 30, "convoy_cancelled", "Pas assez d'inscriptions pour tenir le dorlavan.", null)
        };
        // The row text is the formatted audit line, followed by the reason on a second line.
        Replace(StaffJournal, entries.Select(entry => new StaffLine(
            $"{Messages.StaffAuditLine(entry)}\n{entry.Reason}",
            entry.TargetPublicId,
            entry.TargetPublicId is null ? null : OpenStaffDriverCommand)));
        Raise(nameof(HasNoStaffJournal));
    }

    public sealed record SampleRanking(
        RankingView Ranking, string You, Func<BoardFilter, CommunityLeaderboard> Board);
    internal static readonly TimeSpan FilterKeptFor = TimeSpan.FromSeconds(60);
    private static readonly StaffViewer SampleViewer =
        new("admin", "exemple-staff", false, null);

    private static readonly ConvoyCity SampleCity =
        new("bakersfield", "Bakersfield", "california", null);

    private void CreateCompany()
    {
        RunAsync(CreateCompanyAsync);
    }

    private void InviteMember()
    {
        RunAsync(() => InviteAsync(InviteName, null));
    }

    /// <summary>
    /// Trim makes a name made only of spaces count as empty, so the invite stays disabled.
    /// </summary>
    private bool CanInviteMember()
    {
        return !IsBusy
        && CanManage
        && InviteName.Trim().Length > 0;
    }

    private void StartLeave()
    {
        IsConfirmingLeave = true;
    }

    /// <summary>
    /// A creator cannot leave. CanStartDisband is the path open to the creator.
    /// </summary>
    private bool CanStartLeave()
    {
        return !IsBusy
        && HasCompany
        && !IsCreator;
    }

    private void StartDisband()
    {
        IsConfirmingDisband = true;
    }

    private bool CanStartDisband()
    {
        return !IsBusy
        && IsCreator;
    }

    private void ConfirmDisband()
    {
        RunAsync(async () =>
        {
            // The flag is cleared before the await, so the confirmation closes while the disband
            // call is still running.
            IsConfirmingDisband = false;
            await ActAsync(client => client.DisbandCompanyAsync(CancellationToken.None), "Compagnie dissoute.");
        });
    }

    private bool CanConfirmDisband()
    {
        return !IsBusy
        && IsCreator;
    }

    private void CancelDisband()
    {
        IsConfirmingDisband = false;
    }

    private void ShowSignErasure()
    {
        IsEraseOpen = true;
    }

    private bool CanShowSignErasure()
    {
        return IsConnected;
    }

    private void CancelSignErasure()
    {
        IsEraseOpen = false;
    }

    private void EraseSignIn()
    {
        RunAsync(EraseServerDataAsync);
    }

    /// <summary>
    /// Opening the erasure prompt needs only a connection. The erase itself also waits until no
    /// other work is busy.
    /// </summary>
    private bool CanEraseSignIn()
    {
        return !IsBusy
        && IsConnected;
    }

    private void OnStatusChanged(CommunityStatus status, bool value)
    {
        // Everything in the lambda runs through the UI dispatcher held in _ui. The refresh methods
        // are started without being awaited, so they can overlap one another.
        UiThread.PostOr(_ui, () =>
            {
                Raise("ApiReachable");
                StatusUpdated?.Invoke();
                RefreshMeIfStaleAsync();
                RefreshConvoysAsync(false);
                RefreshEventAsync(false);
            });
    }
}
