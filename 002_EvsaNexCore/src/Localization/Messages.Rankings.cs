/*
 * Builds the player-facing text for mod update arrivals, release notes and posters, the in-game
 * overlay, the licence suspension note, profile attribution and the rankings screens, mostly in
 * French, with English variants for the rankings. A rankings notice is a headline plus reason
 * lines. RankingNoticeFr and RankingNoticeEn pick the headline from the countdown or the lead
 * reason's code. Lines then runs the lead reason and the other reasons through a per-language
 * clause builder, and reasons it does not know are dropped. Durations go through RankingDuration
 * or DurationEn, which switch from hours to days only above 72 hours on whole days, and Nb keeps
 * their words together. With the English flag off, the English overloads fall back to the French
 * ones.
 */
using EvsaNex.Core.Community;
using EvsaNex.Core.Community.Rankings;
using EvsaNex.Core.Game;
using EvsaNex.Core.Journal;
using EvsaNex.Core.Manifest;
using EvsaNex.Core.Mods;
using System.Globalization;

namespace EvsaNex.Core.Localization;

public static partial class Messages
{
    /// <summary>
    /// Picks the sentence shape from the number of updates. For example, three unnamed-family files
    /// read "Une mise à jour des mods du dorlavan est arrivée : 3 fichiers, …" followed by the
    /// formatted total size.
    /// </summary>
    private static string Arrived(ModUpdateSet set)
    {
        // With exactly one update the sentence names that mod's version, read from set.Fixes[0].
        if (set.Count == 1)
        {
            // Capitalize is needed because VersionOf always starts with a lowercase article ("une"
            // or "la").
            return Capitalize(VersionOf(set.Fixes[0].Mod)) + " est arrivée (" + FormatSize(set.TotalBytes) + ").";
        }

        return $"{Capitalize(SubjectOf(set))} est arrivée : {set.Count} fichiers, {FormatSize(set.TotalBytes)}.";
    }

    private static string VersionOf(ModEntry mod) => VersionOf(mod.Version, mod.Name);

    /// <summary>
    /// A null version gives "une nouvelle version " plus Of(name); otherwise the text is "la
    /// version 1.2 " plus Of(name).
    /// </summary>
    private static string VersionOf(string? version, string name)
        => version is null ? "une nouvelle version " + Of(name) : "la version " + version + " " + Of(name);

    /// <summary>
    /// Without a family name the subject is a generic phrase; with one, the family's shared version
    /// is named, and a null shared version falls back to "une nouvelle version".
    /// </summary>
    private static string SubjectOf(ModUpdateSet set)
        => set.FamilyName is null ? "une mise à jour des mods du dorlavan" : VersionOf(set.SharedVersion, set.FamilyName);

    /// <summary>
    /// Upper-cases only the first character, using French rules, and keeps the rest as is; text
    /// must hold at least one character, since text[0] is read.
    /// </summary>
    private static string Capitalize(string text)
    {
        var first = char.ToUpper(text[0], French);
        return first + text[1..];
    }

    public static string MusicMuteWithTitle(string title) => "Couper la musique (en ce moment : « " + title + " »)";

    public static string NotesMissingBesideManifest(string file) => "Les notes « " + file + " » sont introuvables à côté du manifeste.";

    /// <summary>
    /// The date is upper-cased with French rules and set after two spaces, a middle dot and two
    /// more spaces.
    /// </summary>
    public static string NotesKicker(string? date) => date is null ? "NOTES COMPLÈTES" : "NOTES COMPLÈTES  ·  " + date.ToUpper(French);

    public static string NotesMatch(int current, int total) => $"{current} sur {total}";

    /// <summary>
    /// The version is shown only when it is non-null and non-empty, as in "Version 1.2 · " plus the
    /// size; otherwise only the size is shown.
    /// </summary>
    public static string OptionalModDetail(ModEntry mod) => mod.Version is { Length: > 0 } version
        ? "Version " + version + " · " + FormatSize(mod.SizeBytes)
        : FormatSize(mod.SizeBytes);

    /// <summary>
    /// Every state other than UpToDate and Different, including values not listed here, reads "Pas
    /// installé". UpToDate reuses the wording of ModUpdateDoneTitle.
    /// </summary>
    public static string OptionalModStateText(OptionalModState state) => state switch
    {
        OptionalModState.UpToDate => ModUpdateDoneTitle,
        OptionalModState.Different => "Mise à jour disponible",
        _ => "Pas installé",
    };

    /// <summary>
    /// Floors the remaining time at 60 seconds, so a 20-second remainder is formatted as if 60
    /// seconds were left.
    /// </summary>
    public static string OverlayRewardsLeft(int seconds) => "Encore " + FormatPlay(Math.Max(60, seconds)) + " à rouler sur le serveur Overdrive.";

    /// <summary>
    /// Rounds to a whole number with no decimals, using French number formatting.
    /// </summary>
    public static string OverlaySpeed(double kmh) => kmh.ToString("0", French);

    public static string OverlayRange(double km) => "≈ " + FormatKm(km);

    public static string OverlayHotkeyTaken(string shortcut) => shortcut + " est déjà prise par un autre programme : choisis une autre touche.";

    public static string OverlayHotkeyNote(string shortcut) => "Tant que le lanceur est ouvert, " + shortcut + " sert à l'overlay et n'arrive plus au jeu.";

    public static string OverlayAutoClose(int seconds) => $"Se referme après {seconds} s sans toucher.";

    public static string OverlayTabTip(string shortcut) => "Overlay Overdrive (" + shortcut + ")";

    public static string OverlayServerLine(string name, string players, string max) => $"{ServerTitle(name)} : {players}/{max} en ligne";

    public static string OverlayServerOffline(string name) => ServerTitle(name) + " : hors ligne";

    /// <summary>
    /// Avoids "Serveur Serveur …": a name that already starts with "Serveur" in any letter case is
    /// kept as it is, and "Alpha" becomes "Serveur Alpha".
    /// </summary>
    private static string ServerTitle(string name)
        => name.StartsWith("Serveur", StringComparison.OrdinalIgnoreCase) ? name : "Serveur " + name;

    /// <summary>The licence note at zero points: the suspension lengths of the first revocation row, in order.</summary>
    public static string PermitSuspendedNote(SaaqRules saaq)
    {
        var threshold = saaq.Threshold;
        var lead = $"Il te reste 0 point sur {threshold} : ton permis du dorlavan est suspendu";
        // With no revocation table, or a table with no rows, the note ends with a generic "until
        // points come back" sentence.
        if (saaq.Revocation is not { Rows.Count: > 0 } revocation)
        {
            return lead + " tant que des points ne reviennent pas. Le jeu démarre quand même.";
        }

        // The unit is days only when the game scale is enabled and counts suspensions in days;
        // otherwise it is months.
        var unit = saaq.GameScale is { Enabled: true, SuspensionInDays: true } ? "jours" : "mois";
        // Distinct keeps the first occurrence of each length in row order, so repeated lengths
        // such as 3, 3, 6 collapse to 3, 6.
        var lengths = revocation.Rows[0].Months.Distinct().ToList();
        var ranks = new[] { "la 1re fois", "la 2e", "ensuite" };
        // Labels each length by position. For [3, 6, 12] the text is "3 mois la 1re fois, 6 mois
        // la 2e, 12 mois ensuite". For [3, 6] it is "… la 1re fois, 6 mois ensuite". A single
        // length gets "la 1re fois", and with four or more lengths every middle one reads "la 2e".
        var steps = lengths.Select((length, index) => $"{length} {unit} {(index == lengths.Count - 1 && index > 0 ? ranks[2] : ranks[Math.Min(index, 1)])}");
        // The "back to full points" sentence appears only when a revocation removes at least the
        // whole threshold.
        var restart = revocation.PointsRemoved >= threshold ? $" À la fin, tu repars à {threshold}/{threshold}." : string.Empty;
        return $"{lead} {string.Join(", ", steps)}. Pendant la suspension, aucune infraction n'enlève de points et rien n'en redonne.{restart} Le jeu démarre quand même.";
    }

    public static string FinesOffOverGame(int delayHours)
        => $"Amendes coupées : tu sors du Logbook, du permis, du classement et des cadeaux. Remets-les pour revenir dans {delayHours} h.";

    public static string PosterMissingBesideManifest(string file) => "L'affiche « " + file + " » est introuvable à côté du manifeste.";

    public static string PosterKicker(string? date) => date is null ? "AFFICHE DU PATCH" : "AFFICHE DU PATCH  ·  " + date.ToUpper(French);

    /// <summary>
    /// Zero trips means that only offences or money lack a profile, so the wording names those
    /// instead of trips.
    /// </summary>
    public static string ProfileUnattributed(int trips, string profile) => trips switch
    {
        0 => "Des infractions ou de l'argent n'ont pas de profil (d'avant la version 0.6.4). Tu peux les ranger dans « " + profile + " ».",
        1 => "1 trajet n'a pas de profil (d'avant la version 0.6.4, ou joué pendant que le lanceur ne voyait pas le jeu). Tu peux le ranger dans « " + profile + " ».",
        _ => $"{trips} trajets n'ont pas de profil (d'avant la version 0.6.4, ou joués pendant que le lanceur ne voyait pas le jeu). Tu peux les ranger dans « {profile} ».",
    };

    /// <summary>
    /// With no profile the detail is returned unchanged. An empty detail gives just "profil X", and
    /// any other detail gets the profile after two spaces and a middle dot.
    /// </summary>
    public static string OffenceInProfile(string detail, string? profile)
    {
        if (profile is null)
        {
            return detail;
        }

        return detail.Length == 0 ? "profil " + profile : detail + "  ·  profil " + profile;
    }

    public static string ProfilePoints(string profile, int points) => points switch
    {
        0 => "Aucun point perdu dans le profil " + profile + ".",
        1 => "1 point perdu dans le profil " + profile + ".",
        _ => $"{points} points perdus dans le profil {profile}.",
    };

    /// <summary>
    /// Returns null on an unknown code, which Lines drops. needs is set only for a positive
    /// NeedHours. left, the "(encore …)" tail, is added only when withTimeLeft is set and a
    /// ClearsAt time exists.
    /// </summary>
    private static string? ClauseFr(RankingReason reason, DateTimeOffset now, bool withTimeLeft)
    {
        // A NeedHours that is null, zero or negative leaves needs null, and the fines_off,
        // fines_unknown and main_none clauses then read it as no waiting period.
        var needs = reason.NeedHours is > 0 ? Nb(RankingDuration(reason.NeedHours.Value)) : null;
        var left = withTimeLeft && reason.ClearsAt is { } at ? " (encore " + Nb(RankingDuration(HoursLeft(at, now))) + ")" : string.Empty;
        // The two waiting codes use GetValueOrDefault, so a missing NeedHours there reads as "0 h"
        // instead of failing.
        return reason.Code switch
        {
            "sharing_off" => "tu ne partages pas ton Logbook, et le classement montre seulement ceux qui le partagent. Coche « Partager avec la communauté » dans ton Logbook",
            "driving_consent" => "le partage de tes données de conduite (texte 4) n'est pas accepté, et sans lui le serveur ne compte pas tes livraisons. Coche « Mes réglages de conduite, mes km et mon temps de jeu » dans ton Logbook",
            "fines_off" => "les amendes du jeu sont coupées. Remets-les dans les options du jeu" + (needs is null ? " : tu es classé dès qu'elles sont remises" : " : tu es classé " + needs + " après"),
            "fines_unknown" => "le lanceur n'a pas encore lu les amendes du jeu. Lance le jeu avec le lanceur ouvert, il les lit au démarrage" + (needs is null ? string.Empty : " ; tu es classé " + needs + " après"),
            "main_none" => "tu n'as pas de profil principal, et seul lui compte au classement. Choisis-le dans le Logbook (« En faire mon profil principal »)" + (needs is null ? string.Empty : " ; il compte " + needs + " après"),
            "fines_waiting" => "tes amendes du jeu sont activées depuis " + ElapsedFr(reason, now) + ", il en faut " + Nb(RankingDuration(reason.NeedHours.GetValueOrDefault())) + left,
            "main_waiting" => "ton profil principal a changé il y a " + ElapsedFr(reason, now) + ", il en faut " + Nb(RankingDuration(reason.NeedHours.GetValueOrDefault())) + left,
            _ => null,
        };
    }

    /// <summary>
    /// Mirrors ClauseFr code for code. The tick-box labels stay in French because they quote the
    /// launcher's own French controls.
    /// </summary>
    private static string? ClauseEn(RankingReason reason, DateTimeOffset now, bool withTimeLeft)
    {
        var needs = reason.NeedHours is > 0 ? Nb(DurationEn(reason.NeedHours.Value)) : null;
        var left = withTimeLeft && reason.ClearsAt is { } at ? " (" + Nb(DurationEn(HoursLeft(at, now))) + " left)" : string.Empty;
        return reason.Code switch
        {
            "sharing_off" => "you are not sharing your Logbook, and the rankings list sharing players only. Tick “Partager avec la communauté” (share with the community) in your Logbook",
            "driving_consent" => "sharing your driving data (text 4) is not accepted, and without it the server counts none of your deliveries. Tick “Mes réglages de conduite, mes km et mon temps de jeu” in your Logbook",
            "fines_off" => "the game's fines are off. Turn them back on in the game options" + (needs is null ? ": you are ranked as soon as they are back on" : ": you are ranked " + needs + " after"),
            "fines_unknown" => "the launcher has not read the game's fines yet. Start the game with the launcher open, it reads them at start-up" + (needs is null ? string.Empty : "; you are ranked " + needs + " after"),
            "main_none" => "you have no main profile, and only it counts in the rankings. Choose it in the Logbook (“En faire mon profil principal”)" + (needs is null ? string.Empty : "; it counts " + needs + " after"),
            "fines_waiting" => "your game fines have been on for " + ElapsedEn(reason, now) + ", " + Nb(DurationEn(reason.NeedHours.GetValueOrDefault())) + " are needed" + left,
            "main_waiting" => "your main profile changed " + ElapsedEn(reason, now) + " ago, " + Nb(DurationEn(reason.NeedHours.GetValueOrDefault())) + " are needed" + left,
            _ => null,
        };
    }

    /// <summary>Joins the words of a duration with no-break spaces, so that it never wraps in the middle.</summary>
    private static string Nb(string duration) => duration.Replace(' ', '\u00A0');

    /// <summary>
    /// Rounds any partial hour up and never returns less than 1. A ClearsAt 90 minutes ahead gives
    /// 2, and one already past gives 1.
    /// </summary>
    private static int HoursLeft(DateTimeOffset at, DateTimeOffset now) => Math.Max(1, (int)Math.Ceiling((at - now).TotalHours));

    private static string ElapsedFr(RankingReason wait, DateTimeOffset now)
    {
        // Less than one elapsed hour reads as "moins d'une heure" instead of "0 h".
        var elapsed = RankingNotices.ElapsedHours(wait, now);
        return elapsed >= 1 ? Nb(RankingDuration(elapsed)) : "moins d'une heure";
    }

    private static string ElapsedEn(RankingReason wait, DateTimeOffset now)
    {
        // Same rule as ElapsedFr: under one hour reads "less than an hour".
        var elapsed = RankingNotices.ElapsedHours(wait, now);
        return elapsed >= 1 ? Nb(DurationEn(elapsed)) : "less than an hour";
    }

    /// <summary>« 7 days » rather than « 168 h »; hours when the wait is three days or less
    /// or not a whole number of days.</summary>
    public static string DurationEn(int hours) => hours > 72 && hours % 24 == 0
        ? (hours / 24).ToString(CultureInfo.InvariantCulture) + " days"
        : hours.ToString(CultureInfo.InvariantCulture) + " h";

    /// <summary>One line per clause, in the notice's own order. Empty once every clause fails
    /// the test, so the shells show no notice.</summary>
    private static List<string> Lines(RankingNotice notice, DateTimeOffset now, string first, string next, Func<RankingReason, DateTimeOffset, bool, string?> clause, string unseen)
    {
        // A clause builder that returns null removes that reason's line; it does not leave a
        // blank.
        var lines = new List<string>();
        // The lead reason always comes first, followed by the others in their stored order.
        foreach (var reason in new[] { notice.Lead }.Concat(notice.Others))
        {
            // Only non-lead reasons that are waits get the time-left tail. The lead is matched by
            // reference, not by code.
            if (clause(reason, now, !ReferenceEquals(reason, notice.Lead) && reason.IsWait) is { } text)
            {
                // The first kept line gets the "first" prefix ("Pourquoi : " or "Why: "), every
                // later one the "next" prefix, and each line ends with a full stop.
                lines.Add((lines.Count == 0 ? first : next) + text + ".");
            }
        }
        // The last finished run did not count: it gets a line of its own.
        if (notice.LastRunUnseen)
        {
            // This line takes the "first" prefix when no reason produced a line, so the notice
            // still reads naturally.
            lines.Add((lines.Count == 0 ? first : next) + unseen + ".");
        }

        return lines;
    }

    /// <summary>
    /// With a countdown, a time already reached says the next deliveries count, and a future one
    /// shows the remaining time. Without a countdown, the lead code picks the headline, and unknown
    /// codes get a generic "not ranked yet".
    /// </summary>
    private static string HeadlineFr(RankingNotice notice, DateTimeOffset now) => notice.CountdownTo is { } at
        ? at <= now ? "Tes prochaines livraisons comptent au classement" : "Tes livraisons comptent au classement dans " + RankingNotices.Countdown(at - now)
        : notice.Lead.Code switch
        {
            "sharing_off" => "Tu n'es pas au classement : ton partage est coupé",
            "driving_consent" => "Tu n'es pas au classement : il manque ton accord pour les données de conduite",
            "fines_off" => "Tu n'es pas au classement : les amendes du jeu sont coupées",
            "fines_unknown" => "Pas encore au classement : le lanceur n'a pas vu tes amendes du jeu",
            "main_none" => "Pas encore au classement : choisis ton profil principal",
            _ => "Tu n'es pas encore au classement",
        };

    /// <summary>
    /// Same choice as HeadlineFr, with English wording.
    /// </summary>
    private static string HeadlineEn(RankingNotice notice, DateTimeOffset now) => notice.CountdownTo is { } at
        ? at <= now ? "Your next deliveries count in the rankings" : "Your deliveries count in the rankings in " + RankingNotices.Countdown(at - now)
        : notice.Lead.Code switch
        {
            "sharing_off" => "You are not in the rankings: your sharing is off",
            "driving_consent" => "You are not in the rankings: your driving-data agreement is missing",
            "fines_off" => "You are not in the rankings: the game's fines are off",
            "fines_unknown" => "Not in the rankings yet: the launcher has not seen your game fines",
            "main_none" => "Not in the rankings yet: choose your main profile",
            _ => "You are not in the rankings yet",
        };

    /// <summary>
    /// Pairs the French headline with the French reason lines and the French unseen-run wording.
    /// The English version below follows the same pattern.
    /// </summary>
    public static RankingNoticeText RankingNoticeFr(RankingNotice notice, DateTimeOffset now) => new(HeadlineFr(notice, now), Lines(notice, now, "Pourquoi : ", "Aussi : ", ClauseFr, UnseenFr));
    public static RankingNoticeText RankingNoticeEn(RankingNotice notice, DateTimeOffset now) => new(HeadlineEn(notice, now), Lines(notice, now, "Why: ", "Also: ", ClauseEn, UnseenEn));

    /// <summary>
    /// Every value other than Arcade, Normal and Semi, including values not listed here, reads
    /// "Réaliste".
    /// </summary>
    public static string ExperienceName(Experience experience) => experience switch
    {
        Experience.Arcade => "Arcade",
        Experience.Normal => "Normal",
        Experience.Semi => "Semi-réaliste",
        _ => "Réaliste",
    };

    /// <summary>
    /// Joins the experience name and the gearbox kind, as in "Semi-réaliste · boîte synchronisée".
    /// </summary>
    public static string RankingCategoryName(RankingCategory category)
        => ExperienceName(category.Experience) + " · " + (category.NonSync ? "boîte non synchronisée" : "boîte synchronisée");

    /// <summary>
    /// Falls back to the « not ranked yet » wording on a word that names no category, so that
    /// an unknown word never shows raw.
    /// </summary>
    public static string RankingCategoryName(string? word) => RankingCategory.Parse(word) is { } category
        ? RankingCategoryName(category)
        : RankingNoCategory;

    /// <summary>
    /// With en false this defers to the French overload. A word that does not parse reads "not
    /// ranked yet" instead of showing raw.
    /// </summary>
    public static string RankingCategoryName(string? word, bool en)
    {
        if (!en) return RankingCategoryName(word);
        return RankingCategory.Parse(word) is { } category
            ? ExperienceNameEn(category.Experience) + " · " + (category.NonSync ? "non-synchronised gearbox" : "synchronised gearbox")
            : "not ranked yet";
    }

    public static string RankingDownQuestion(RankingCategory next)
        => "Tu vas descendre dans le classement " + RankingCategoryName(next) + ". Veux-tu continuer ?";

    /// <summary>
    /// files is the category the current driving settings give; current is the player's own
    /// category, which is harder.
    /// </summary>
    public static string RankingWarnLower(RankingCategory files, RankingCategory current)
        => $"Attention : tes réglages de conduite te placent en {RankingCategoryName(files)}, plus facile que ta catégorie ({RankingCategoryName(current)}). " +
           "Tes livraisons de cette partie compteront dans la catégorie plus facile.";

    /// <summary>The settings still missing for the next preset; four are named at most.</summary>
    public static string RankingWarnPartly(DrivingPreset next, Experience reached, IReadOnlyList<string> missingCvars)
    {
        // Names at most the first four settings and marks the rest with "…". With six missing,
        // four names are shown, then "…", and the count reads "6 réglages".
        var names = string.Join(", ", missingCvars.Take(4).Select(DrivingSettingName));
        var more = missingCvars.Count > 4 ? "…" : string.Empty;
        var count = missingCvars.Count == 1 ? "1 réglage" : $"{missingCvars.Count} réglages";
        return $"Il te manque {count} pour être classé {DrivingPresetName(next)} ({names}{more}) : tu restes classé {ExperienceName(reached)}.";
    }

    /// <summary>The main screen's line under the category about a pending move up, or null when none is pending.</summary>
    public static string? RankingPending(RankingView standing, bool en = false)
    {
        // Returns null when no move up is pending. With a known promotion date, the line gives
        // that day. Otherwise it states the hours still required, taken from the view or from the
        // built-in rules.
        if (standing.Pending is { } pending)
        {
            if (!en)
            {
                return standing.PromotesAt is { } at
                    ? $"Tu montes en {RankingCategoryName(pending)} le {FormatDay(at)} si tu gardes ces réglages."
                    : $"Pour monter en {RankingCategoryName(pending)} : garde ces réglages {RankingDuration(PromotionHoursOf(standing))} et fais au moins une livraison.";
            }

            return standing.PromotesAt is { } atEn
                ? $"You move up to {RankingCategoryName(pending, en)} on {FormatDay(atEn, en)} if you keep these settings."
                : $"To move up to {RankingCategoryName(pending, en)}: keep these settings for {RankingDuration(PromotionHoursOf(standing), en)} and make at least one delivery.";
        }
        return null;
    }

    public static string RankingDuration(int hours) => RankingDuration(hours, false);

    /// <summary>
    /// Days are used only above 72 hours and on whole days: 72 gives "72 h", 96 gives "4 jours" or
    /// "4 days", and 100 gives "100 h".
    /// </summary>
    public static string RankingDuration(int hours, bool en) => hours <= 72 || hours % 24 != 0
        ? $"{hours} h"
        : $"{hours / 24} {(en ? "days" : "jours")}";

    /// <summary>
    /// Uses the value carried by the view when it has one, and the built-in ranking rules
    /// otherwise; the next line does the same for the change delay.
    /// </summary>
    private static int PromotionHoursOf(RankingView standing) => standing.PromotionHours ?? JournalRules.BuiltIn.Rankings.PromotionHours;
    private static int ChangeDelayHoursOf(RankingView standing) => standing.ChangeDelayHours ?? JournalRules.BuiltIn.Rankings.ChangeDelayHours;

    /// <summary>
    /// The day the new main profile starts counting is computed from now plus the delay, so it
    /// matches the delay stated in the same sentence.
    /// </summary>
    public static string MainProfileChangeQuestion(int changeDelayHours, DateTimeOffset now)
        => $"Tu sors des classements pendant {RankingDuration(changeDelayHours)}. Ton nouveau profil principal comptera à partir du {FormatDay(now.AddHours(changeDelayHours))}. Ce que tu conduis sur un autre profil ne compte jamais au classement. Veux-tu continuer ?";

    public static string MainProfileChanged(int changeDelayHours, DateTimeOffset now)
        => "C'est noté : ce profil est ton profil principal. Il compte au classement à partir du " + FormatDay(now.AddHours(changeDelayHours)) + ".";

    /// <summary>What the main screen says about the player's main profile, or null on an unknown state.</summary>
    public static string? RankingMainProfile(RankingView standing, bool en)
    {
        // With en false this defers to the French overload. "waiting" shows a return date only
        // when MainProfileFrom is known, and any unknown state gives null.
        if (!en) return RankingMainProfile(standing);
        return standing.MainProfile switch
        {
            "counts" => "Only your main profile counts in the rankings (what you drive on another profile does not count).",
            "waiting" when standing.MainProfileFrom is { } start => $"New main profile: you are back in the rankings on {FormatDay(start, en)} ({RankingDuration(ChangeDelayHoursOf(standing), en)} after your change).",
            "waiting" => "New main profile: you are back in the rankings soon.",
            "none" => "Main profile: none for now. Choose it in the Logbook (« En faire mon profil principal »): only that one counts in the rankings.",
            _ => null,
        };
    }

    /// <summary>
    /// French counterpart: the same states, the same date rule, and null on an unknown state.
    /// </summary>
    public static string? RankingMainProfile(RankingView standing) => standing.MainProfile switch
    {
        "counts" => "Seul ton profil principal compte au classement (ce que tu conduis sur un autre profil ne compte pas).",
        "waiting" when standing.MainProfileFrom is { } start => $"Nouveau profil principal : tu reviens au classement le {FormatDay(start)} ({RankingDuration(ChangeDelayHoursOf(standing))} après ton changement).",
        "waiting" => "Nouveau profil principal : tu reviens bientôt au classement.",
        "none" => "Profil principal : aucun pour l'instant. Choisis-le dans le Logbook (« En faire mon profil principal ») : seul lui compte au classement.",
        _ => null,
    };

    /// <summary>
    /// Without a category the line says the player is not ranked yet and that the first measured
    /// game ranks them.
    /// </summary>
    public static string? RankingStanding(RankingView standing, bool en = false)
    {
        if (!en)
        {
            return standing.Category is { } category
            ? "Ta catégorie : " + RankingCategoryName(category)
            : "Ta catégorie : pas encore classé (ta première partie mesurée te classe).";
        }
        return standing.Category is { } category2
            ? "Your category: " + RankingCategoryName(category2, en)
            : "Your category: not ranked yet (your first measured game ranks you).";
    }

    /// <summary>
    /// In English the time is converted to local time and formatted as month, day and 24-hour time
    /// with English month names; otherwise the French overload formats it.
    /// </summary>
    public static string FormatDay(DateTimeOffset at, bool en)
        => en ? at.ToLocalTime().ToString("MMM d, HH:mm", English) : FormatDay(at);
}
