/*
 * Builds the French text the user sees for the driving permit and its points, for offence tickets,
 * for mod-order findings and for mod update progress. It also holds the number, money, distance,
 * duration and clock formatters those messages share. Every method reads the records it is given
 * and returns a string without changing them. PermitRule builds its paragraph from GameScaleLine,
 * RevocationLengths, FormatMonths and FormatDays. ModUpdateStep combines the byte offsets of a
 * whole set with the progress of a single file.
 */
using EvsaNex.Core.Journal;
using EvsaNex.Core.Mods;

namespace EvsaNex.Core.Localization;
public static partial class Messages
{
    /// <summary>
    /// A positive count shows with a leading minus sign, so 3 gives "−3"; zero or a negative count
    /// shows as "0".
    /// </summary>
    public static string OffencePointsTaken(int points) =>
        points > 0 ? string.Create(French, $"−{points}") : "0";
    /// <summary>
    /// The first matching branch wins, so the order of these checks decides which sentence a permit
    /// gets.
    /// </summary>
    public static string PermitNextBack(PermitStatus permit, int? changeDelayHours = null)
    {
        // An inactive permit never reaches the date branches below. When fines are anything other
        // than Off the state is reported as unknown; otherwise the fines-off notice is used, with
        // the delay in hours only when a value is passed.
        if (permit.IsInactive && permit.Fines != Game.FinesState.Off)
            return FinesUnknownNotice;
        if (permit.IsInactive)
            return changeDelayHours is int hours
                ? FinesOffNotice(hours)
                : FinesOffNoticeBuiltIn;
        // This has to come before the next test, because a suspended game-scale permit with a date
        // would match that test too. Here the date is the end of the suspension and is shown with
        // its local time.
        if (permit.IsSuspended && permit.IsGameScale
            && permit.NextPointsBackAt is { } suspensionEnd)
            return string.Create(French, $"Tes {permit.NextPointsBack} points reviennent à la fin de la suspension, " +
                $"le {suspensionEnd.ToLocalTime():d MMMM yyyy 'à' HH:mm}");
        // On the game scale points come back rather than expire. The verb agrees with the count: 1
        // gives "revient", 2 or more give "reviennent".
        if (permit.NextPointsBackAt is { } returning && permit.IsGameScale)
            return string.Create(French, $"{permit.NextPointsBack} point{Plural(permit.NextPointsBack)} " +
                $"revien{(permit.NextPointsBack > 1 ? "nent" : "t")} le " +
                $"{returning:dddd d MMMM yyyy}");
        // Without the game scale the date is when points expire, and "s'efface" becomes
        // "s'effacent" above one point.
        if (permit.NextPointsBackAt is { } expires)
            return string.Create(French, $"{permit.NextPointsBack} point{Plural(permit.NextPointsBack)} " +
                $"s'efface{(permit.NextPointsBack > 1 ? "nt" : "")} le " +
                $"{expires.ToLocalTime():d MMMM yyyy}");
        return "Aucun point au dossier";
    }
    /// <summary>
    /// Builds the paragraph in a fixed order: the scale sentence, then the suspension sentence,
    /// then the camera rule, then repeat offences, then the closing note.
    /// </summary>
    public static string PermitRule(JournalRules rules)
    {
        var saaq = rules.Saaq;
        // A game scale that is present but not Enabled is treated as null, so the
        // lifetime-in-months wording applies instead.
        var scale = saaq.GameScale is { Enabled: true } gameScale ? gameScale : null;
        var text = scale is null
            ? $"Le barème de la SAAQ : chaque infraction donne ses points, et chaque point s'efface " +
                $"{FormatMonths(saaq.PointsLifetimeMonths)} après l'infraction. "
            : GameScaleLine(scale, saaq.Threshold);
        // Three cases. With both a revocation and the game scale, points count down from
        // Threshold. With a revocation but no game scale, points build up to Threshold. With no
        // revocation, only the bare suspension sentence is added. The points regained are capped
        // at Threshold, so PointsRemoved 15 with Threshold 12 shows 12.
        text += saaq.Revocation is { } revocation && scale is not null
            ? $"Tu commences avec {saaq.Threshold} points et chaque infraction en retire, jamais sous 0. " +
                $"À 0 point restant, le permis est suspendu {RevocationLengths(revocation, scale.SuspensionInDays)} " +
                "(la 1re, la 2e, puis la 3e fois et plus : selon ta dernière suspension " +
                $"des {(scale.SuspensionInDays ? FormatDays(revocation.PreviousWindowMonths) : FormatMonths(revocation.PreviousWindowMonths))} d'avant). " +
                "Pendant la suspension, tes infractions vont au dossier sans rien enlever de plus, " +
                $"et à la fin tu retrouves {Math.Min(revocation.PointsRemoved, saaq.Threshold)} points. " +
                "Tu peux toujours jouer, mais tout le dorlavan le voit. "
            : saaq.Revocation is { } plain
                ? $"À {saaq.Threshold} points, le permis est suspendu {RevocationLengths(plain, scale?.SuspensionInDays ?? false)} " +
                    $"(selon tes points et ta dernière suspension des " +
                    $"{(scale?.SuspensionInDays == true ? FormatDays(plain.PreviousWindowMonths) : FormatMonths(plain.PreviousWindowMonths))} d'avant), " +
                    $"et {plain.PointsRemoved} points quittent ton dossier ; " +
                    "tu peux toujours jouer, mais tout le dorlavan le voit. "
                : $"À {saaq.Threshold} points, le permis est suspendu : tu peux toujours jouer, " +
                    "mais tout le dorlavan le voit. ";
        // A "speedGrid" camera only gets its sentence when the patrol offence uses "speedGrid"
        // too; otherwise it falls to the empty default. An unrecognised rule adds nothing.
        if (saaq.Offences.TryGetValue(CameraOffence, out var cameraOffence))
            text += cameraOffence.Rule switch
            {
                "speedGrid" when saaq.RuleFor(PatrolOffence).Rule == "speedGrid" =>
                    "Radar photo : comme la patrouille, l'amende et les points (ici, le propriétaire " +
                    "du camion, c'est toi). ",
                "speedGridFineOnly" => "Radar photo : l'amende de la grille, sans point. ",
                "always" => $"Radar photo : {cameraOffence.Points} point" +
                    $"{Plural(cameraOffence.Points)} chaque fois. ",
                _ => "",
            };
        // Collects the label of every offence whose rule is "repeat", in the order the dictionary
        // enumerates them.
        var repeats = saaq.Offences
            .Where(pair => pair.Value.Rule == "repeat")
            .Select(pair => rules.OffenceFor(pair.Key).Label)
            .ToList();
        // The first label is kept as written and later ones get a lowercase first letter, so the
        // list reads as one sentence. For example "Excès" and "Feu rouge" become "Excès, feu
        // rouge". Empty labels are passed through before label[0] is read.
        if (repeats.Count > 0)
            text += string.Join(", ", repeats.Select((label, index) =>
                    index == 0 || label.Length == 0
                        ? label
                        : char.ToLowerInvariant(label[0]) + label[1..]))
                + " : la 1re fois va au dossier sans point, les points viennent à la 2e fois en "
                + FormatMonths(saaq.RepeatWindowMonths) + ". ";
        // The closing note is appended whatever the rules contain.
        text += "Seules les amendes données par le jeu comptent, et seulement avec les amendes " +
            "activées dans le jeu. Les montants sont ceux du Québec, pour info.";
        return text;
    }
    /// <summary>
    /// Takes every row's month values, drops duplicates and sorts them ascending, so rows {3}, {6,
    /// 12} and {3} give "3, 6 ou 12 mois". A single value gives "3 mois". With inDays the same
    /// numbers are labelled "jours".
    /// </summary>
    public static string RevocationLengths(SaaqRevocation revocation, bool inDays = false)
    {
        var lengths = revocation.Rows.SelectMany(row => row.Months).Distinct().Order()
            .Select(months => months.ToString(French)).ToList();
        var unit = inDays ? "jours" : "mois";
        return lengths.Count == 1
            ? $"{lengths[0]} {unit}"
            : $"{string.Join(", ", lengths.Take(lengths.Count - 1))} ou {lengths[^1]} {unit}";
    }
    /// <summary>
    /// Only exactly 1 takes the singular.
    /// </summary>
    public static string FormatDays(int days) => days == 1 ? "1 jour" : $"{days} jours";
    /// <summary>
    /// {max} appears three times and each one receives maxPoints, which is the Threshold passed in
    /// by PermitRule. The distance is grouped with the French culture's N0 format.
    /// </summary>
    static string GameScaleLine(GameScaleRules scale, int maxPoints) => Fill(
        "Le barème de la SAAQ : chaque infraction t'enlève ses points, mais ici les points ne " +
        "s'effacent pas avec le temps : chaque lundi à minuit, heure normale de l'Est " +
        "(1 h du matin l'été), tu récupères {weekly} points, jamais plus de {max}. " +
        "Et toutes les {every} livraisons parfaites de plus de {km} km (livrées avec les " +
        "amendes activées, sans aucune infraction), pas forcément de suite, tu récupères " +
        "{back} points de plus. Le compte part de ta première infraction qui coûte des " +
        "points et recommence quand tu es revenu à {max} / {max}. Pendant une suspension, " +
        "les lundis et les livraisons parfaites ne donnent rien. ",
        ("weekly", scale.WeeklyRecoveryPoints),
        ("every", scale.Bonus.PerfectDeliveries),
        ("max", maxPoints),
        ("km", scale.Bonus.MinDistanceKm.ToString("N0", French)),
        ("back", scale.Bonus.PointsBack));
    /// <summary>
    /// Returns an empty string unless both the permit and the rules use the game scale and the
    /// permit holds points while active and not suspended. Callers can therefore check for empty to
    /// skip the line.
    /// </summary>
    public static string PermitBonusLine(PermitStatus permit, JournalRules rules) =>
        permit.IsGameScale && rules.Saaq.GameScale is { } scale &&
        permit.Held > 0 && !permit.IsInactive && !permit.IsSuspended
            ? Fill(
                "Livraisons parfaites de plus de {km} km : {count}. " +
                "Encore {left} pour récupérer {back} points.",
                ("km", scale.Bonus.MinDistanceKm.ToString("N0", French)),
                ("count", permit.PerfectDeliveries),
                ("left", permit.PerfectUntilBonus),
                ("back", scale.Bonus.PointsBack))
            : string.Empty;
    /// <summary>
    /// Whole years are used only from 24 months up: 36 gives "3 ans" and 12 gives "1 an". 18 gives
    /// "18 mois", and 0 also gives "0 mois" because it is below 24.
    /// </summary>
    public static string FormatMonths(int months) => months switch
    {
        { } value when value % 12 == 0 && value >= 24 => $"{value / 12} ans",
        12 => "1 an",
        var value => $"{value} mois",
    };
    /// <summary>
    /// With no fine on the ticket, a positive game amount is shown tagged "(jeu)"; otherwise a dash
    /// is shown. A range is printed only when FineMax differs from Fine.
    /// </summary>
    public static string TicketFine(Ticket ticket, long gameFine)
    {
        if (ticket.Fine is not { } fine)
            return gameFine > 0 ? $"{FormatMoney(gameFine)} (jeu)" : "—";
        return ticket.FineMax is { } max && max != fine
            ? string.Create(French, $"{fine:N0} à {max:N0} $")
            : FormatMoney(fine);
    }
    /// <summary>
    /// Empty parts are dropped before joining, so there is never a dangling separator.
    /// </summary>
    public static string OffenceWithTicket(
        string detail, PermitEntry entry, bool gameScale = false) =>
        string.Join("  ·  ", new[] { detail, TicketNoteText(entry, gameScale) }
            .Where(part => part.Length > 0));
    /// <summary>
    /// The note explains how the ticket was scored. Without a specific note, the fourth-or-more
    /// excess flag is tested first, so it wins when both flags are set.
    /// </summary>
    public static string TicketNoteText(PermitEntry entry, bool gameScale = false)
    {
        var ticket = entry.Ticket;
        var describes = ticket.Note switch
        {
            TicketNote.FirstOfKind => "1re fois : au dossier, sans point",
            TicketNote.NoMeasure => "excès non mesuré",
            TicketNote.UnderGrid => "sous la grille de la SAAQ",
            TicketNote.BeyondGrid => "au-delà de la grille de la SAAQ (dernière ligne)",
            TicketNote.NotMapped => "sans équivalent au Québec : aucun point",
            TicketNote.NotFromGame => "pas une amende du jeu : aucun point",
            _ => ticket.IsFourthGreatExcess ? "grand excès (4e ou plus)"
                : ticket.IsGreatExcess ? "grand excès" : "",
        };
        // Entries without points get no date line. Off the game scale the entry shows its local
        // expiry date. On the game scale it shows recovered, or "points au dossier" when ExpiresAt
        // holds the MaxValue sentinel, or otherwise the date by which the points return.
        var pointsLine = entry.Points <= 0 ? ""
            : !gameScale ? string.Create(French, $"s'efface le {entry.ExpiresAt.ToLocalTime():d MMM yyyy}")
            : entry.IsRecovered ? "points revenus"
            : entry.ExpiresAt == DateTimeOffset.MaxValue ? "points au dossier"
            : string.Create(French, $"points revenus d'ici le {entry.ExpiresAt:d MMM yyyy}");
        return string.Join("  ·  ", new[] { describes, pointsLine }.Where(part => part.Length > 0));
    }
    public static string ShareFailed(string reason) =>
        "Partage impossible pour l'instant (" + reason + "). Ton Logbook local continue.";
    /// <summary>
    /// The French culture's N0 grouping is used with a trailing dollar sign, and no decimals are
    /// shown.
    /// </summary>
    public static string FormatMoney(long amount) => amount.ToString("N0", French) + " $";
    /// <summary>
    /// Only positive amounts get "+". Negative amounts keep the sign the number formatting gives
    /// them, and zero has no sign.
    /// </summary>
    public static string FormatSignedMoney(long amount) =>
        (amount > 0 ? "+" : string.Empty) + FormatMoney(amount);
    public static string FormatKm(double km) => km.ToString("N0", French) + " km";
    public static string FormatTonnes(double tonnes) => tonnes.ToString("N1", French) + " t";
    /// <summary>
    /// Rounded to a whole percent, so 0.42 gives "42 %".
    /// </summary>
    public static string FormatPercent(double fraction) =>
        (fraction * 100).ToString("0", French) + " %";
    public static string FormatLitres(double litres) => litres.ToString("N0", French) + " L";
    /// <summary>
    /// Hours and zero-padded minutes, so 125 minutes gives "2 h 05".
    /// </summary>
    public static string FormatGameDuration(long minutes) =>
        $"{minutes / 60} h {minutes % 60:00}";
    /// <summary>
    /// Negative input is clamped to zero. Below an hour only minutes show, so 90 s gives "1 min".
    /// From an hour up, TotalHours is used so days are not lost: 93 600 s gives "26 h 00".
    /// </summary>
    public static string FormatRealDuration(double seconds)
    {
        var duration = TimeSpan.FromSeconds(Math.Max(0, seconds));
        return duration.TotalHours >= 1
            ? $"{(int)duration.TotalHours} h {duration.Minutes:00}"
            : $"{duration.Minutes} min";
    }
    public static string FormatDay(DateTimeOffset at) =>
        at.ToLocalTime().ToString("d MMM, HH:mm", French);
    public static string FormatGameClock(long gameMinutes)
    {
        // The day index is gameMinutes / MinutesPerDay % 7, so the first game day is "lundi" and
        // the names cycle every seven days.
        string[] days = ["lundi", "mardi", "mercredi", "jeudi", "vendredi", "samedi", "dimanche"];
        return $"{days[gameMinutes / Logbook.MinutesPerDay % 7]} {FormatClock(gameMinutes)}";
    }
    /// <summary>
    /// The time of day of a game minute, without its day: minute 1440 × 3 + 75 is "01:15".
    /// </summary>
    public static string FormatClock(long gameMinute)
    {
        var minuteOfDay = gameMinute % Logbook.MinutesPerDay;
        return $"{minuteOfDay / 60:00}:{minuteOfDay % 60:00}";
    }
    /// <summary>
    /// A fraction with one decimal: 0.0125 shows as "1,3 %"; for the small shares a whole percent
    /// would round to nothing.
    /// </summary>
    public static string FormatPercentPrecise(double fraction) =>
        (fraction * 100).ToString("0.0", French) + " %";
    /// <summary>A fraction as a whole percent, or a dash when there is none.</summary>
    public static string FormatShare(double? fraction) => fraction is { } value ? FormatPercent(value) : "—";
    /// <summary>
    /// This and the two formatters after it show a dash when the value is null instead of printing
    /// an empty number.
    /// </summary>
    public static string FormatSpeed(double? kmh) => kmh is { } value ? value.ToString("N0", French) + " km/h" : "—";
    public static string FormatLitresPer100(double? litres) =>
        litres is { } value ? value.ToString("N1", French) + " L/100 km" : "—";
    public static string FormatTemperature(double? celsius) =>
        celsius is { } value ? value.ToString("N0", French) + " °C" : "—";
    /// <summary>
    /// Only counts above 1 take "s", so 0 and 1 stay singular.
    /// </summary>
    static string Plural(long count) => count > 1 ? "s" : string.Empty;
    /// <summary>
    /// A null, empty or whitespace-only manifest value falls back to the default text.
    /// </summary>
    public static string DiscordLine(string? fromManifest) =>
        string.IsNullOrWhiteSpace(fromManifest) ? DiscordDefaultText : fromManifest;
    /// <summary>
    /// Unknown platform ids are returned unchanged.
    /// </summary>
    public static string PlatformName(string platform) => platform switch
    {
        "twitch" => "Twitch",
        "youtube" => "YouTube",
        "kick" => "Kick",
        "tiktok" => "TikTok",
        _ => platform,
    };
    /// <summary>
    /// Language codes are uppercased and joined with "et": ["fr", "en"] gives "Streamer · FR et
    /// EN".
    /// </summary>
    public static string StreamerRole(IReadOnlyList<string> languages) =>
        "Streamer · " + string.Join(" et ", languages.Select(language => language.ToUpperInvariant()));
    public static string LockedFpsLocked(string value) =>
        $"t_locked_fps vaut {value} : le jeu roule comme s'il tournait à {value} images par seconde, " +
        "et en dorlavan les autres camions et le trafic avancent par à-coups. SCS demande de le laisser à 0.";
    public static string ModOrderGood(ModOrderReading reading) =>
        "Bon ordre. Vu dans ta dernière partie (" + SeenIn(reading) + ").";
    /// <summary>
    /// Each finding becomes one line, followed by the line saying where the reading was seen.
    /// </summary>
    public static string ModOrderDetail(ModOrderReading reading, IReadOnlyList<ModOrderFinding> findings) =>
        string.Join("\n", findings.Select(finding => ModOrderSentence(finding, reading.Profile))) +
        "\nVu dans ta dernière partie (" + SeenIn(reading) + ").";
    /// <summary>
    /// Any rule without its own arm falls to the generic sentence about one mod overriding another.
    /// For Missing, the wording names the profile only when one is known.
    /// </summary>
    public static string ModOrderSentence(ModOrderFinding finding, string? profile)
    {
        var text = finding.Rule switch
        {
            ModOrderRule.Missing => profile is null
                ? finding.Mod + " n'était pas actif."
                : finding.Mod + " n'est pas actif dans le profil " + profile + ".",
            ModOrderRule.RiskyAbove =>
                $"{finding.Mod} est au-dessus {Of(finding.Above)} : {finding.Note ?? "il doit rester en dessous"}.",
            ModOrderRule.RetiredActive =>
                "L'ancien mod « " + finding.Mod + " » est encore actif" +
                (finding.Note is null ? "." : " : " + finding.Note + "."),
            ModOrderRule.TestActive =>
                "Le mod d'essai « " + finding.Mod + " » est encore actif : " +
                "désactive-le avant de jouer en dorlavan.",
            ModOrderRule.Outdated =>
                $"Le jeu a chargé {finding.Mod} {finding.Loaded}; la version du dorlavan est la {finding.Expected}.",
            ModOrderRule.Duplicate =>
                $"Deux copies {Of(finding.Mod)} sont actives (l'autre : « {finding.Note} ») : " +
                "garde seulement celle du lanceur.",
            ModOrderRule.Foreign =>
                "« " + finding.Mod + " » n'est pas permis sur le serveur : seuls les mods " +
                "du lanceur le sont. Retire-le de tes mods actifs avant de te connecter.",
            ModOrderRule.ObsoleteStub =>
                $"Le petit fichier « {finding.Mod} » ({finding.Note}) n'est plus utile : " +
                "désactive-le dans tes mods actifs, sinon le serveur te demandera de le faire.",
            ModOrderRule.PartnerInactive =>
                $"{finding.Mod} est actif sans {finding.Note} : le ciel peut virer au rose. " +
                $"Active {finding.Note} (tout en bas de la liste) ou désactive {finding.Mod}.",
            ModOrderRule.BelowModule =>
                $"{finding.Mod} est sous {finding.Above} : là, il ne change rien. " +
                $"Monte-le tout en haut, au-dessus {Of(finding.Above)}.",
            _ => $"{finding.Mod} est au-dessus {Of(finding.Above)} : il peut remplacer des fichiers {Of(finding.Above)}.",
        };
        return text;
    }
    public static string ModOrderNoticeLine(ModOrderFinding finding) =>
        finding.Mod + " est au-dessus " + Of(finding.Above) + " : le jeu peut planter. Clique ici";
    /// <summary>
    /// The steps are fixed, except the third, which depends on how many of our mods are named.
    /// </summary>
    public static IReadOnlyList<string> ModOrderHelpSteps(IReadOnlyList<string> ourMods) =>
    [
        "Ferme ta partie et reviens au menu principal du jeu, là où tu choisis ton profil.",
        "Ouvre le gestionnaire de mods du jeu (le bouton des mods, sur l'écran du profil).",
        RaiseOurMods(ourMods),
        "Un ancien mod, un mod d'essai ou un mod qui n'est pas permis sur le serveur : " +
            "sélectionne-le et retire-le de la liste des mods actifs.",
        "Un mod obligatoire absent : un module du dorlavan s'installe avec « Télécharger » " +
            "dans la ronde de sécurité du lanceur ; un mod du Workshop, abonne-toi à la collection " +
            "depuis le lanceur et attends que Steam le télécharge. Puis active-le de la même façon.",
        "Confirme tes changements, puis charge ton profil. Le lanceur revérifie quand tu fermes le jeu.",
    ];
    /// <summary>
    /// The profile is appended only when the reading has one.
    /// </summary>
    static string SeenIn(ModOrderReading reading) =>
        reading.Profile is null
            ? FormatDay(reading.LogWrittenAt)
            : FormatDay(reading.LogWrittenAt) + ", profil " + reading.Profile;
    /// <summary>
    /// No names gives a generic instruction and one name is named directly. Several names read "A,
    /// B et C" in the order given, and that order is also the order asked for.
    /// </summary>
    static string RaiseOurMods(IReadOnlyList<string> names) => names.Count switch
    {
        0 => "Dans la liste des mods actifs, monte le mod du dorlavan tout en haut avec la flèche vers le haut (ou glisse-le).",
        1 => "Dans la liste des mods actifs, sélectionne " + names[0] + " et monte-le tout en haut avec la flèche vers le haut (ou glisse-le).",
        _ => "Dans la liste des mods actifs, monte " + string.Join(", ", names.Take(names.Count - 1))
            + " et " + names[^1] + " tout en haut, dans cet ordre, avec la flèche vers le haut (ou glisse-les).",
    };
    public static string ModUpdateOffer(ModUpdateSet set) =>
        Arrived(set) + " Clique ici pour l'installer; ferme le jeu avant.";
    public static string ModUpdateOfferGameRunning(ModUpdateSet set) =>
        Arrived(set) + " Le jeu est ouvert : ferme-le, puis clique ici pour l'installer.";
    public static string ModUpdateNoticeWorking(double progress) =>
        FormatPercent(progress) + ", dans ton Logbook";
    /// <summary>
    /// A single file names the mod with its version; a set shows its subject and the number of
    /// files.
    /// </summary>
    public static string ModUpdateWorking(ModUpdateSet set) =>
        set.Count == 1
            ? "Installation de " + VersionOf(set.Fixes[0].Mod) + " : garde le jeu fermé jusqu'à la fin."
            : $"Installation {Of(SubjectOf(set))} ({set.Count} fichiers) : garde le jeu fermé jusqu'à la fin.";
    public static string ModUpdateDownloading(long received, long total) =>
        "Téléchargement : " + FormatSize(received) + " sur " + FormatSize(total);
    public static string ModUpdatePatchDownloading(long received, long total) =>
        "Mise à jour partielle (seulement ce qui a changé) : " + FormatSize(received) + " sur " + FormatSize(total);
    /// <summary>
    /// Progress for one file on its own. Any step without its own arm is reported as verifying.
    /// </summary>
    public static string ModInstallLine(ModInstallProgress step) => step.Step switch
    {
        ModInstallStep.Downloading => DownloadProgress(step.Done, step.Total),
        ModInstallStep.DownloadingPatch => ModUpdatePatchDownloading(step.Done, step.Total),
        ModInstallStep.Rebuilding => ModUpdateRebuilding,
        _ => ModUpdateVerifying,
    };
    /// <summary>
    /// A full download adds BytesBefore(index) to this file's progress and measures the total
    /// against the set's TotalBytes. For example, with 10 before and 5 done it shows 15 of
    /// TotalBytes. A patch download uses this file's own counts. A set of several files gets the
    /// prefix "Fichier 2 sur 3", which is index + 1.
    /// </summary>
    public static string ModUpdateStep(ModUpdateSet set, int index, ModInstallProgress step)
    {
        var message = step.Step switch
        {
            ModInstallStep.Downloading => ModUpdateDownloading(set.BytesBefore(index) + step.Done, set.TotalBytes),
            ModInstallStep.DownloadingPatch => ModUpdatePatchDownloading(step.Done, step.Total),
            ModInstallStep.Rebuilding => ModUpdateRebuilding,
            _ => ModUpdateVerifying,
        };
        return set.Count == 1 ? message : $"Fichier {index + 1} sur {set.Count} · {message}";
    }
    /// <summary>
    /// Picks the singular or the plural verified message from the size of the set.
    /// </summary>
    public static string ModUpdateVerifiedOf(ModUpdateSet set) =>
        set.Count == 1 ? ModUpdateVerified : ModUpdateVerifiedFiles;
    public static string ModUpdateDone(ModUpdateSet set) =>
        set.Count == 1
            ? ModTitle(set.Fixes[0].Mod) + " est installé et vérifié. Bonne route!"
            : $"{Capitalize(SubjectOf(set))} est installée : {set.Count} fichiers vérifiés. Bonne route!";
}
