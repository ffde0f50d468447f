/*
 * Works out which ranking category a player's driving settings place them in, and builds the
 * questions and warnings shown around a launch. A category pairs an experience level, taken from
 * the driving files or a chosen preset, with a non-synchronized gearbox mark. That mark requires
 * an H-shifter or no reported shifter. The advice methods compare this category with the one
 * declared in the player's standing. They return null or an empty list when rankings are off or
 * nothing applies.
 */
using System.Linq;
using EvsaNex.Core.Game;
using EvsaNex.Core.Journal;

namespace EvsaNex.Core.Community.Rankings;
public static class RankingAdvice
{
    public static RankingCategory CategoryOf(DrivingFingerprint? files, string? shifter)
    {
        var experience = RankingCategory.ExperienceOf(DrivingLevel.ExperienceOf(files));
        // The `or` pattern applies only to shifter. The mark therefore needs the non-sync setting
        // plus a shifter that is either unreported or "hshifter"; any other shifter drops it.
        var nonSync = files!.IsNonSynchronized && shifter is null or "hshifter";
        return new RankingCategory(experience, nonSync);
    }

    public static RankingCategory AfterPreset(DrivingPreset preset, DrivingFingerprint? files, string? shifter)
    {
        // Experience comes from the preset about to be applied, while the gearbox mark still reads
        // the files. Missing files mean no non-sync mark.
        var experience = RankingCategory.ExperienceOf((DrivingPreset?)preset);
        var nonSync = files?.IsNonSynchronized == true && shifter is null or "hshifter";
        return new RankingCategory(experience, nonSync);
    }

    public static RankingCategory AfterGearbox(bool nonSync, DrivingFingerprint? files, string? shifter)
    {
        var experience = RankingCategory.ExperienceOf(DrivingLevel.ExperienceOf(files));
        // This applies the same shifter rule as CategoryOf, but the gearbox choice comes from the
        // caller instead of the files.
        return new RankingCategory(experience, nonSync && shifter is null or "hshifter");
    }

    public static string? DownQuestion(RankingView? standing, RankingCategory next)
    {
        // Asks only when rankings are on, the declared category parses, and the next category is
        // not at least the declared one.
        if (standing is not { Enabled: true } || RankingCategory.Parse(standing.Category) is not { } previous || next.IsAtLeast(previous))
        {
            return null;
        }

        return Localization.Messages.RankingDownQuestion(next.Min(previous));
    }

    public static IReadOnlyList<string> LaunchWarnings(RankingView? standing, DrivingFingerprint? files, string? shifter)
    {
        if (standing is not { Enabled: true } || files is null)
        {
            return Array.Empty<string>();
        }

        var warnings = new List<string>();
        var actual = CategoryOf(files, shifter);
        // A declared category that does not parse skips this warning instead of failing.
        if (RankingCategory.Parse(standing.Category) is { } declared && !actual.IsAtLeast(declared))
        {
            warnings.Add(Localization.Messages.RankingWarnLower(actual.Min(declared), declared));
        }

        // A null or empty shifter gives no warning here. Only a reported shifter other than an
        // H-shifter contradicts the non-sync setting.
        if (files.IsNonSynchronized && shifter is { Length: > 0 } && shifter != "hshifter")
        {
            warnings.Add("Attention : la boîte non synchronisée est cochée, mais le jeu ne voit pas de levier H. Sans levier H, tu restes classé en boîte synchronisée.");
        }

        var experience = DrivingLevel.ExperienceOf(files);
        // Applies only to files without a named preset, below Realistic, and holding at least one
        // value. The warning lists the settings still missing for the next level.
        if (files.Preset is null && experience != DrivingPreset.Realistic && files.Values.Count > 0)
        {
            // With no experience level yet, the next step is the enum's default value; otherwise
            // it is the level just above.
            var step = experience is { } present ? present + 1 : default(DrivingPreset);
            var missing = DrivingPresets.Missing(step, files.Values);
            if (missing.Count > 0)
            {
                warnings.Add(Localization.Messages.RankingWarnPartly(step, RankingCategory.ExperienceOf(experience), missing.Select(setting => setting.Cvar).ToList()));
            }
        }

        if (standing.Fines == "off")
        {
            // The delay shown falls back to the built-in rankings delay when the standing has
            // none.
            warnings.Add(Localization.Messages.FinesOffNotice(standing.ChangeDelayHours ?? JournalRules.BuiltIn.Rankings.ChangeDelayHours));
        }

        return warnings;
    }

    public static bool ShouldAskFreshStart(RankingView? standing, bool drivingConsentAccepted, bool isAutomatedRun)
    {
        // All four conditions must hold: rankings on with verification unanswered, a main profile
        // other than "none", consent given, and not an automated run.
        return standing is { Enabled: true, Verification: "unanswered" } && standing.MainProfile != "none" && drivingConsentAccepted && !isAutomatedRun;
    }

    public static string? MainProfileQuestion(RankingView? standing, bool hasMainProfile, int changeDelayHours, DateTimeOffset now)
    {
        if (standing is not { Enabled: true } || !hasMainProfile)
        {
            return null;
        }

        // The standing's own delay takes precedence over the delay passed in.
        return Localization.Messages.MainProfileChangeQuestion(standing.ChangeDelayHours ?? changeDelayHours, now);
    }
}
