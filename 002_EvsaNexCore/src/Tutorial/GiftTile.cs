using EvsaNex.Core.Community;
using EvsaNex.Core.Localization;

namespace EvsaNex.Core.Tutorial;

/// <summary>
/// The shortcut tile of the Connexion screen: the road that leads to the week's gifts while the
/// site has any, or to what today's candy is doing - and the wording that goes with it. The
/// window walks over whatever it says.
/// </summary>
public static class GiftTile
{
    /// <summary>What the tile looks like: only describes, decides nothing else.</summary>
    public static GiftTileState State(bool hasRewards, RewardsMe? me, bool somethingReady)
    {
        // A null me means no answer yet, so the tile still shows; only an explicit disabled state
        // hides it.
        if (!hasRewards || me is not null && !me.Enabled)
            return GiftTileState.Hidden;
        return somethingReady ? GiftTileState.Ready : GiftTileState.Waiting;
    }

    /// <summary>The words on the tile; same situations as <see cref="Messages.RewardsChip"/>.</summary>
    public static string Title(TutorialLanguage language) => language switch
    {
        TutorialLanguage.English => "OPEN YOUR GIFTS HERE",
        _ => "OUVREZ VOS CADEAUX ICI",
    };

    /// <summary>
    /// The English line caps today's time at the qualifying time, so 5400 of 3600 seconds shows as
    /// full, not over.
    /// </summary>
    public static string Line(RewardsMe? me, bool halloween, bool somethingReady, TutorialLanguage language) =>
        language switch
        {
            TutorialLanguage.English => somethingReady
                ? halloween ? "Your gift is waiting!" : "Your candy is waiting!"
                : me is null || !me.Enabled
                    ? halloween ? "Halloween gift: one a day" : "Daily candy"
                    : Messages.FormatPlay(Math.Min(me.TodaySeconds, me.QualifyingSeconds)) + " / " +
                      Messages.FormatPlay(me.QualifyingSeconds) + " on the road today",
            _ => somethingReady && me?.Candy?.State != "ready"
                ? halloween ? "Ton cadeau t'attend!" : "Ton bonbon t'attend!"
                : Messages.RewardsChip(me, halloween),
        };
}
