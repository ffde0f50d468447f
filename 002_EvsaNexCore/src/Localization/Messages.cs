/*
 * Holds the launcher's French wording as compile-time string constants, with a few small
 * formatters that turn values (a season, an age, a player list, a server mod, a count, a pair of
 * versions) into ready-made phrases. Everything is static and holds no state, so callers read the
 * same text in any order and with no set-up. Long texts are joined from adjacent literals with +,
 * which the compiler folds into one value, so they stay const. Public const values are copied into
 * each assembly that uses them, so a change here reaches an assembly only once that assembly is
 * rebuilt.
 */
namespace EvsaNex.Core.Localization;

/// <summary>Wording shown by the launcher.</summary>
public static partial class Messages
{
    /// <summary>
    /// The Access constants word the member-access panel. AccessTitle and AccessHeadline are the
    /// pair for access not yet granted, and AccessOkTitle with AccessOkLine are the pair for access
    /// that is active. The headline names Steam, Discord and the terms, while the step labels
    /// further down add a role check, so the headline and the step list are worded apart: changing
    /// a requirement means rereading both.
    /// </summary>
    public const string AccessTitle = "Accès membre";
    public const string AccessHeadline =
        "Lie ton Steam et ton Discord et accepte les conditions pour recevoir les mises à jour.";
    public const string AccessOkTitle = "Accès membre actif";
    public const string AccessOkLine = "Tes mises à jour Overdrive arrivent toutes seules (jeu fermé).";
    /// <summary>
    /// States what is lost without access: updates and support for an out-of-date copy.
    /// AccessOffline, just below, is the softer case: access is not refused but could not be
    /// checked because the community server did not answer, so it promises a later check instead of
    /// a loss.
    /// </summary>
    public const string AccessNoSupport =
        "Sans accès membre, pas de mise à jour d'Overdrive, et pas de soutien pour une version qui n'est pas à jour.";
    public const string AccessOffline =
        "Le serveur de la communauté ne répond pas : on vérifiera ton accès dès qu'il revient.";
    /// <summary>
    /// Ends with the single ellipsis character (…) rather than three dots. ServerChecking,
    /// Checking, UpdateChecking and ManifestLoading end the same way, so new in-progress lines
    /// should use the same character to look alike.
    /// </summary>
    public const string AccessChecking = "Vérification de ton accès…";
    /// <summary>
    /// The step labels read as finished states (« Connecté », « lié », « acceptées »), so each one
    /// also says what has to be true for that step to pass. The role step names a server and a
    /// role; AccessHintRole, DiscordNeeded, DiscordRoleNeeded, DiscordOk and RewardsConsentText
    /// name the same role, so renaming it means editing each of these texts.
    /// </summary>
    public const string AccessStepSteam = "Connecté avec Steam";
    public const string AccessStepDiscord = "Discord lié au lanceur";
    public const string AccessStepRole = "Membre de la Halte Nord avec le rôle American Truck";
    public const string AccessStepTerms = "Conditions d'utilisation acceptées";
    /// <summary>
    /// AccessHintSteam, AccessHintDiscord and AccessHintRole share the suffix of the step they
    /// explain (Steam, Discord, Role), so the hint for a step can be found by name. The terms step
    /// has no AccessHint text of its own.
    /// </summary>
    public const string AccessHintSteam =
        "Connecte-toi avec Steam pour recevoir les mises à jour d'Overdrive.";
    /// <summary>
    /// Quotes two button labels word for word: the first quoted label is the value of
    /// AccessLinkDiscord and the second is the value of DiscordLinkButton. These quotes are plain
    /// text, not references, so renaming either button leaves this hint naming a label that no
    /// longer exists; DiscordCodeSteps and DiscordCodeCopied quote the second label as well.
    /// </summary>
    public const string AccessHintDiscord =
        "Clique sur « Lier mon Discord », copie le code, puis colle-le dans la Halte Nord (bouton « Lier mon compte Overdrive », ou /lier).";
    public const string AccessHintRole =
        "Rejoins le Discord de la Halte Nord et prends le rôle American Truck dans #rôles.";
    /// <summary>
    /// A second hint for the role step, for a role that could not be checked lately rather than one
    /// that is missing. Unlike AccessHintRole it asks the player to wait and retry instead of
    /// joining a server and taking a role.
    /// </summary>
    public const string AccessHintRoleUnverified =
        "On n'a pas pu vérifier ton rôle Discord récemment. Réessaie dans un moment.";
    /// <summary>
    /// Covers new terms that the running launcher cannot show, so accepting them has to wait for a
    /// launcher update. RewardsNeedsLauncherUpdate words the same situation for the rewards text.
    /// </summary>
    public const string AccessUpdateLauncher =
        "De nouvelles conditions demandent la dernière version du lanceur : mets-le à jour, puis accepte-les.";
    /// <summary>
    /// Points the player to the staff on Discord and names no step the player can take alone,
    /// unlike the hints above, which each name an action.
    /// </summary>
    public const string AccessBanned =
        "Ton accès aux mises à jour d'Overdrive est suspendu. Écris au staff sur Discord.";
    /// <summary>
    /// AccessSignIn has the same value as SignInButton, and AccessJoinDiscord the same as
    /// DiscordJoin. They are separate constants, so each can be reworded alone; rewording only one
    /// of a pair makes the two places read differently.
    /// </summary>
    public const string AccessSignIn = "Se connecter avec Steam";
    public const string AccessLinkDiscord = "Lier mon Discord";
    public const string AccessJoinDiscord = "Rejoindre le Discord";
    public const string AccessReadTerms = "Lire et accepter";
    /// <summary>
    /// « Accepter » alone is also the value of ConsentUpgradeAccept and DrivingConsentAccept.
    /// AccessReadTerms puts reading and accepting into one label, AccessAcceptTerms is acceptance
    /// only, and AccessFullTerms offers the complete text.
    /// </summary>
    public const string AccessAcceptTerms = "Accepter";
    public const string AccessFullTerms = "Lire les conditions complètes";
    public const string AccessCheckAgain = "Vérifier de nouveau";
    /// <summary>
    /// The two undo actions of the access panel. Their outcome texts are AccessUnlinkConfirm for
    /// unlinking Discord and AccessTermsWithdrawn for withdrawing consent to the terms.
    /// </summary>
    public const string AccessUnlinkDiscord = "Délier mon Discord";
    public const string AccessWithdrawTerms = "Retirer mon accord";
    /// <summary>
    /// Two literals joined by +; both are constants, so the compiler folds them into one and the
    /// field stays const. The first fragment ends with a space: without it the last word of one
    /// fragment and the first of the next would run together. The other multi-part texts in this
    /// class follow the same rule, each fragment ending in a space or a line break before the next.
    /// </summary>
    public const string AccessUnlinkConfirm =
        "Ton Discord est délié. Tes mods installés marchent encore, mais tu ne " +
        "recevras plus les nouvelles versions tant que tu ne le lies pas de nouveau.";
    /// <summary>
    /// Shares the sentence « Tes mods installés marchent encore » with AccessUnlinkConfirm, so both
    /// outcomes tell the player that installed mods keep working. Only the unlink text adds that
    /// linking again brings new versions back.
    /// </summary>
    public const string AccessTermsWithdrawn =
        "Ton accord est retiré. Tes mods installés marchent encore, mais tu ne " +
        "recevras plus les nouvelles versions.";
    /// <summary>
    /// Two titles for an update held back for members: ModUpdateLockedTitle is the shorter one,
    /// ModUpdateNoticeLockedTitle names the mod set. ModUpdateNoticeLocked lists Steam, Discord and
    /// the terms in the same order as the access step labels, leaving out the role step.
    /// </summary>
    public const string ModUpdateLockedTitle = "Mise à jour réservée aux membres";
    public const string ModUpdateNoticeLockedTitle = "Mise à jour Overdrive réservée aux membres";
    public const string ModUpdateNoticeLocked = "Dans ton Logbook : Steam, Discord et conditions";
    /// <summary>
    /// The fix label says « Mettre de côté », setting aside, not deleting. StrayModsLocked is the
    /// wording for a file in use by another program; it asks the player to close the game and
    /// whatever holds the file, then retry.
    /// </summary>
    public const string StrayModsTitle = "Vieilles copies d'Overdrive dans le dossier mod";
    public const string StrayModsFix = "Mettre de côté";
    public const string StrayModsLocked =
        "Un fichier est utilisé par un autre programme : ferme le jeu (et ce qui l'ouvre), puis réessaie.";
    /// <summary>
    /// A title and a fix label for old Workshop mods; the fix label names the player's own
    /// subscriptions, where unsubscribing happens in Steam.
    /// </summary>
    public const string RetiredWorkshopTitle = "Vieux mods du Workshop";
    public const string RetiredWorkshopFix = "Ouvrir mes abonnements";
    /// <summary>
    /// BillboardsInGame gives the in-game path twice, in French and in the game's English menu
    /// names, so a player running either menu language can find the setting. It also states that
    /// the launcher neither reads nor changes that setting; this wording has to change if that ever
    /// stops being true.
    /// </summary>
    public const string BillboardsTitle = "Affiches de la communauté";
    public const string BillboardsInGame =
        "Pour voir les affiches de la communauté sur les panneaux du jeu, " +
        "décoche « Panneaux dynamiques » dans le jeu : Paramètres › En ligne " +
        "(en anglais : Options › Online › Dynamic billboards). Ce réglage est " +
        "gardé dans ton profil de jeu : le lanceur ne le lit pas et " +
        "ne le change pas.";
    /// <summary>
    /// Period headings are all upper case, like the other kicker and section labels in this class
    /// (DiagnosisLabel, MineWorkTitle and others), so new headings of this kind should be written
    /// in capitals to match.
    /// </summary>
    public const string CompanyCardOpen = "Fiche de la compagnie";
    public const string CompanyCardWeek = "CETTE SEMAINE";
    public const string CompanyCardMonth = "CE MOIS-CI";
    public const string CompanyCardAllTime = "AU TOTAL";
    /// <summary>
    /// Label and text come as French and English pairs, the English ones ending in En.
    /// HideFromWorstLabel and HideFromWorstLabelEn say the same thing; HideFromWorstTextEn is much
    /// shorter than HideFromWorstText and keeps only the rule that cards are public and the two
    /// effects of ticking the box.
    /// </summary>
    public const string HideFromWorstLabel = "Garder ma fiche discrète";
    public const string HideFromWorstLabelEn = "Keep my card discreet";
    /// <summary>
    /// Lists what a ticked card still shows (name, company, week, permit, places, badges) and what
    /// it drops (totals since arrival, habits, best deliveries, truck, recent weeks).
    /// DriverPrivate, CompanyWeekNote and ShareTruckLabel describe the same public card, so a
    /// change in what a card shows should be carried into all of them.
    /// </summary>
    public const string HideFromWorstText =
        "Les fiches sont publiques : une fois la mise à jour du partage de conduite " +
        "acceptée (le lanceur te la demande une fois) et tant que tu partages, n'importe " +
        "qui, avec ou sans lanceur, peut voir ta fiche. Coche ici et ta fiche ne montre " +
        "que ce que ta ligne au classement montre déjà (ton nom, ta compagnie, ta " +
        "semaine, ton permis, tes places et tes pastilles) : pas tes totaux depuis ton " +
        "arrivée, tes habitudes, tes meilleures livraisons, ton camion ni tes " +
        "dernières semaines. Tu n'es jamais nommé « pire chauffeur de la semaine » " +
        "(c'est pour rire), ni dans le lanceur, ni sur le site, ni sur Discord. Ta " +
        "ligne au classement et les podiums de la semaine et du mois, si tu y es, " +
        "restent pareils (le bot Discord t'y nomme quand même). Sur le site, le " +
        "changement paraît à la prochaine reconstruction (au plus tard le lendemain).";
    public const string HideFromWorstTextEn =
        "Cards are public: once you accepted the driving-data update and while you " +
        "share, anyone can see yours. Tick this and your card shows only your leaderboard " +
        "line; you are never named the week's « worst driver ».";
    /// <summary>
    /// For a server the launcher cannot check from here. The note asks the player to copy the
    /// search ID; SearchIdUnknownNotWatched is the wording for when that ID is not yet published,
    /// and SearchIdFromManifestRestarts labels an ID published by the community.
    /// </summary>
    public const string ServerNotWatched = "Non vérifié";
    public const string ServerNotWatchedNote =
        "Le lanceur ne peut pas vérifier ce serveur d'ici, mais tu peux le " +
        "rejoindre : copie son identifiant de recherche ci-dessous et colle-le " +
        "dans le jeu.";
    public const string SearchIdUnknownNotWatched =
        "pas encore publié : demande-le à un administrateur";
    /// <summary>
    /// Search-ID headings use an upper-case label, two spaces, a middle dot and two spaces.
    /// PlayerLines and ServerModLine join their parts with the same « two spaces · two spaces »
    /// separator, so these lines read alike; a new source label should keep the same spacing.
    /// </summary>
    public const string SearchIdFromManifestRestarts = "IDENTIFIANT DE RECHERCHE  ·  publié par la communauté";
    /// <summary>
    /// The password block has a label, a signed-out line, a short sign-in label and a copy
    /// confirmation. PasswordSignIn is shorter than AccessSignIn and SignInButton, which spell out
    /// « avec Steam ».
    /// </summary>
    public const string PasswordLabel = "MOT DE PASSE";
    public const string PasswordSignedOut = "Connecte-toi avec Steam pour voir le mot de passe.";
    public const string PasswordSignIn = "Se connecter";
    public const string PasswordCopied = "Mot de passe copié.";
    /// <summary>
    /// EventKicker and SpecialEventKicker have the same value; they are separate fields, so one can
    /// change without the other. EventUnderWayKicker is the upper-case kicker for an event that is
    /// running now.
    /// </summary>
    public const string EventKicker = "ÉVÉNEMENT";
    public const string EventUnderWayKicker = "EN CE MOMENT";
    /// <summary>
    /// The ConvoySync group words lining the player's settings up with the server's. Four outcomes
    /// are worded: ConvoySyncFixed when settings changed and a copy of the old ones was kept,
    /// ConvoySyncAlreadySet when nothing had to change, ConvoySyncPendingSaved when the game is
    /// open and the change waits for the next Play launch, and ConvoySyncDepartureFailed when that
    /// waiting change could not be applied before leaving.
    /// </summary>
    public const string ConvoySyncTitle = "Réglages du dorlavan";
    public const string ConvoySyncNoProfile = "Aucun profil trouvé : la vérification se fera quand tu auras joué une fois.";
    public const string ConvoySyncFix = "Aligner sur le serveur";
    public const string ConvoySyncRestore = "Remettre mes réglages";
    public const string ConvoySyncFixed = "Tes réglages du dorlavan sont maintenant pareils comme ceux du serveur. Une copie de tes anciens réglages est gardée.";
    public const string ConvoySyncAlreadySet = "Tes réglages du dorlavan étaient déjà pareils comme ceux du serveur.";
    public const string ConvoySyncPendingSaved = "Le jeu est ouvert : tes réglages du dorlavan seront alignés au prochain lancement par le bouton Jouer.";
    public const string ConvoySyncDepartureFailed = "Tes réglages du dorlavan n'ont pas pu être alignés avant le départ : le jeu part avec tes réglages actuels.";
    /// <summary>
    /// A checkbox label that spells out its condition, a click on Play, so the setting reads as a
    /// rule on its own without a separate note.
    /// </summary>
    public const string ConvoySyncAutoLabel = "Toujours aligner mes réglages du dorlavan sur le serveur quand je clique sur Jouer";
    /// <summary>
    /// Generic fix-button labels. FixInstall has the same value as ModUpdateInstall and
    /// PluginInstall, and FixDownload the same as OptionalModDownload; each is its own constant and
    /// can be reworded alone.
    /// </summary>
    public const string FixCorrect = "Corriger";
    public const string FixDownload = "Télécharger";
    public const string FixInstall = "Installer";
    public const string FixOpenSteam = "Ouvrir Steam";
    public const string FixGetSteam = "Obtenir Steam";
    public const string Cancel = "Annuler";
    /// <summary>
    /// VersionNeedsGame is the version check's wording when no game is installed, while
    /// VersionUnknown covers a game that is present but whose version cannot be read.
    /// SteamNotFound, GameNotFound and GameUpdating each name a different reason the game cannot be
    /// used.
    /// </summary>
    public const string CheckInstallTitle = "American Truck Simulator installé";
    public const string SteamNotFound = "Steam est introuvable sur ce PC. Le jeu doit provenir de Steam.";
    public const string GameNotFound = "Le jeu est introuvable dans tes bibliothèques Steam.";
    public const string GameUpdating = "Steam n'a pas fini d'installer ou de mettre à jour le jeu.";
    public const string VersionNeedsGame = "Installe d'abord le jeu.";
    public const string VersionUnknown = "Impossible de lire la version du jeu installé.";
    /// <summary>
    /// ConfigMissing asks the player to launch the game once and quit, since the file does not
    /// exist yet. DrivingConfigMissing, GraphicsConfigMissing and DiagnosisNoConfig give the same
    /// advice in their own sections, so the launch-then-quit instruction should stay the same
    /// across them.
    /// </summary>
    public const string DocumentsNotFound = "Le dossier Documents de Windows est introuvable.";
    public const string ConfigMissing = "config.cfg n'existe pas encore. Lance le jeu une fois, quitte-le, puis revérifie.";
    /// <summary>
    /// ConvoyNotSet writes the config key out by name inside the text; it is not built from a
    /// shared value, so a change of key name means editing this wording too.
    /// </summary>
    public const string ConvoyOk = "config.cfg est prêt pour les gros convois.";
    public const string ConvoyNotSet = "Le réglage g_max_convoy_size est absent de config.cfg.";
    public const string ConvoyAlreadySet = "config.cfg était déjà correct.";
    /// <summary>
    /// One of three game-running messages, beside DrivingGameRunning and
    /// GraphicsRendererGameRunning. The other two add that the game rewrites its settings when it
    /// quits, which is why those changes ask for the game to be closed.
    /// </summary>
    public const string GameRunning = "American Truck Simulator est ouvert. Ferme le jeu, puis réessaie.";
    public const string ModDownloadCancelled = "Téléchargement annulé.";
    public const string WorkshopAtJoin = "À la connexion";
    /// <summary>
    /// WorkshopCollectionOpened and WorkshopItemOpened differ in scope: a collection asks for «
    /// S'abonner à tout » and says the tiles turn green, a single item asks for « S'abonner » and
    /// says its tile turns green. The quoted buttons are on the Steam page, not in the launcher.
    /// </summary>
    public const string WorkshopNoSteam =
        "Steam ou le jeu est introuvable : impossible de suivre les mods Workshop.";
    public const string WorkshopCollectionOpened =
        "Steam ouvre la collection : clique sur « S'abonner à tout ». Les tuiles passent au vert toutes seules.";
    public const string WorkshopItemOpened =
        "Steam ouvre la page du mod : clique sur « S'abonner ». La tuile passe au vert toute seule.";
    /// <summary>
    /// Keeps downloaded apart from activated: the player has to enable the same mods in the same
    /// order as the server. The ModOrder texts further down deal with that same order once a game
    /// has been played.
    /// </summary>
    public const string ModsActivationNote =
        "« Téléchargé » ne veut pas dire « activé » : dans le jeu, active les " +
        "mêmes mods dans le même ordre que le serveur. À la connexion, " +
        "« activer les mods de la session » le fait pour toi, modules du " +
        "dorlavan compris.";
    /// <summary>
    /// ServerOnline, ServerOffline and ServerChecking are status words. ServerNoAnswer,
    /// ServerHostNotFound and ServerInvalidReply split a failed read by cause: no reply, an address
    /// that could not be resolved, or a reply that could not be read.
    /// </summary>
    public const string ServerOnline = "En ligne";
    public const string ServerOffline = "Hors ligne";
    public const string ServerChecking = "Vérification…";
    public const string ServerNoAnswer = "Le serveur ne répond pas.";
    public const string ServerHostNotFound = "Adresse du serveur introuvable.";
    public const string ServerInvalidReply = "Réponse du serveur illisible.";
    public const string SearchIdCopied = "Identifiant de recherche copié.";
    /// <summary>
    /// SearchIdUnknown is written in lower case and has no final period, so it reads as a value
    /// after a heading; SearchIdUnknownNotWatched has the same form.
    /// </summary>
    public const string SearchIdUnknown = "inconnu tant que le serveur est hors ligne";
    /// <summary>
    /// Names no item, unlike the copy confirmations (SearchIdCopied, PasswordCopied,
    /// SignInLinkCopied, DiscordCodeCopied, PrizeCopied), so the same retry line fits any copy that
    /// fails.
    /// </summary>
    public const string ClipboardBusy = "Le presse-papiers est occupé. Réessaie.";
    public const string PlayerNamesUnavailable = "Le serveur donne le nombre de camionneurs, mais pas leurs noms.";
    public const string NobodyYet = "Personne sur la route pour l'instant. Ouvre le bal!";
    /// <summary>
    /// PlayerLines puts this text in place of a player name that is null, empty or only white
    /// space, so no player line is ever blank.
    /// </summary>
    public const string UnnamedPlayer = "Camionneur sans nom";
    /// <summary>
    /// ServerStale marks a server reading that is not recent; ServerAge words how old a reading is,
    /// down to « à l'instant » under five seconds.
    /// </summary>
    public const string ServerStale = "Non vérifié récemment";
    /// <summary>
    /// The three headings tell the player where the ID came from: SearchIdLive was read from the
    /// server, SearchIdFromManifest is a manifest copy that may be out of date, and SearchIdNone is
    /// the bare heading with no source named.
    /// </summary>
    public const string SearchIdLive = "IDENTIFIANT DE RECHERCHE  ·  lu sur le serveur";
    public const string SearchIdFromManifest = "IDENTIFIANT DE RECHERCHE  ·  copie du manifeste, peut-être périmée";
    public const string SearchIdNone = "IDENTIFIANT DE RECHERCHE";
    /// <summary>
    /// ServerSelected is an upper-case heading for the chosen server; ServerSelect is the action
    /// label on a server not yet chosen.
    /// </summary>
    public const string ServerSelected = "SERVEUR CHOISI";
    public const string ServerSelect = "Choisir ce serveur";
    /// <summary>The season a server's mod set belongs to, so two servers read apart without colour.</summary>
    public static string SeasonBadge(Manifest.Season season) => season switch
    {
        Manifest.Season.Winter => "Hiver",
        Manifest.Season.Summer => "Été",
        _ => "Toute l'année",
    };
    /// <summary>How long ago the server was last read: « à l'instant », « il y a 40 s », « il y a 3 min », « il y a 2 h ».</summary>
    public static string ServerAge(TimeSpan age) => age switch
    {
        _ when age < TimeSpan.FromSeconds(5) => "à l'instant",
        _ when age < TimeSpan.FromMinutes(1) => $"il y a {(int)age.TotalSeconds} s",
        _ when age < TimeSpan.FromHours(1) => $"il y a {(int)age.TotalMinutes} min",
        _ => $"il y a {(int)age.TotalHours} h",
    };
    /// <summary>One line a player: the name, or <see cref="UnnamedPlayer"/>, and the time on the server when known.</summary>
    public static IReadOnlyList<string> PlayerLines(IReadOnlyList<A2S.A2sPlayer> players) =>
        players.Select(player =>
        {
            // A name that is null, empty or only white space becomes UnnamedPlayer; any other name
            // loses its leading and trailing spaces, so a name of "  Routier " prints as
            // "Routier".
            var name = string.IsNullOrWhiteSpace(player.Name) ? UnnamedPlayer : player.Name.Trim();
            // Under one minute on the server, the line is the name alone. From one minute to under
            // an hour it adds whole minutes: 12 min 30 s gives "Routier  ·  12 min". From one hour
            // it adds whole hours and the minute part in two digits: 2 h 7 min gives "Routier  ·
            // 2 h 07", and 25 h 0 min gives "Routier  ·  25 h 00". A negative duration is below
            // one minute, so it prints the name alone.
            return player.Duration >= TimeSpan.FromMinutes(1)
                ? name + "  ·  " + (player.Duration.TotalHours >= 1
                    ? $"{(int)player.Duration.TotalHours} h {player.Duration.Minutes:00}"
                    : $"{player.Duration.Minutes} min")
                : name;
        }).ToList();
    /// <summary>A mod the server carries, under its full name when one is known, marked when optional or from the Workshop.</summary>
    public static string ServerModLine(A2S.AtsServerMod mod, string? fullName) =>
        (fullName ?? mod.DisplayName)
        + (mod.IsOptional ? "  ·  Facultatif" : string.Empty)
        + (mod.IsWorkshop ? "  ·  Workshop" : string.Empty);
    /// <summary>
    /// French needs a separate word for zero, so 0 gives « Aucun mod », 1 gives « 1 mod », and
    /// every other value, 2 or 40 alike, gives the plural form « N mods ». A negative count falls
    /// into the last case as well, so -1 gives « -1 mods ».
    /// </summary>
    public static string ServerMods(int count) => count switch
    {
        0 => "Aucun mod",
        1 => "1 mod",
        _ => $"{count} mods",
    };
    /// <summary>
    /// The signed-out and signed-in hints both say the Steam password never goes through the
    /// launcher, one before sign-in and one after. AccountCommunityOk, AccountSteamOnly and
    /// AccountCommunityMissing split a signed-in state by whether the community link holds too.
    /// </summary>
    public const string AccountSignedOutHint =
        "Connecte-toi pour tenir ton Logbook et apparaître au classement. " +
        "La connexion se fait sur la page de Steam : ton mot de passe ne " +
        "passe jamais par le lanceur.";
    public const string AccountSignedInHint =
        "Connecté avec Steam. Ton mot de passe n'est jamais passé par le " +
        "lanceur.";
    public const string AccountCommunityOk = "✔ Connecté à la communauté";
    public const string AccountSteamOnly = "✔ Connecté avec Steam";
    /// <summary>
    /// Uses one space on each side of the middle dot, unlike the two-space « · » separator of the
    /// search-ID headings and PlayerLines.
    /// </summary>
    public const string AccountCommunityMissing = "Steam confirmé · communauté à reconnecter";
    public const string SignInButton = "Se connecter avec Steam";
    /// <summary>
    /// SignInWaiting, SignInDone and SignOutDone cover one sign-in round: waiting while the browser
    /// page is open, success, and sign-out. SignInDone has the value of AccessStepSteam with a
    /// final period.
    /// </summary>
    public const string SignInWaiting = "Termine la connexion dans ton navigateur…";
    public const string SignInDone = "Connecté avec Steam.";
    public const string SignOutDone = "Déconnecté. Le lanceur ne montre plus aucun compte.";
    /// <summary>
    /// Warns that Steam is open on a different account on this PC, so the game would start under
    /// that account, not the launcher's.
    /// </summary>
    public const string GameAccountDiffers =
        "Steam est ouvert sur un autre compte sur ce PC : le jeu démarrera " +
        "sous ce compte-là, pas sous celui du lanceur.";
    /// <summary>
    /// Three link fallbacks: SignInLinkHint when the browser may not have reached the Steam page,
    /// SignInLinkBrowserFailed when it did not open at all, and SignInLinkCopied after the link was
    /// copied. All three end by asking the player to paste the link into a browser by hand.
    /// </summary>
    public const string SignInLinkHint =
        "Le navigateur ne s'est pas ouvert sur la page de Steam? Copie " +
        "le lien et colle-le dans ton navigateur.";
    public const string SignInLinkBrowserFailed =
        "Ton navigateur ne s'est pas ouvert : copie le lien et colle-le dans " +
        "ton navigateur.";
    public const string SignInLinkCopied =
        "Lien de connexion copié : colle-le dans ton navigateur.";
    public const string SignInDiagnosticCopied =
        "Diagnostic copié : colle-le dans ton message à l'équipe pour qu'on t'aide.";
    /// <summary>
    /// NotFound and NoProfile begin in lower case, unlike the Label names that follow, which begin
    /// with a capital; they read as values set beside a label rather than as headings.
    /// </summary>
    public const string NotFound = "introuvable";
    public const string LabelSteam = "Steam";
    public const string LabelGame = "Jeu";
    public const string LabelGameVersion = "Version du jeu";
    public const string LabelDocuments = "Dossier du jeu (Documents)";
    public const string LabelModFolder = "Dossier mod";
    public const string LabelProfiles = "Profils";
    public const string LabelLogs = "Journaux du lanceur";
    public const string LabelManifest = "Manifeste utilisé";
    public const string NoProfile = "aucun profil trouvé";
    /// <summary>
    /// Play outcomes: PlayReady when every check passes, PlayOverride when some are red and the
    /// player leaves anyway, PlayStarted once Steam is asked to start the game, PlayFailed when
    /// Steam could not be called, and PlaySimulated for a trial run, whose text names the
    /// --no-launch switch literally.
    /// </summary>
    public const string PlayReady = "Tout est prêt. Bonne route!";
    public const string PlayOverride = "Des vérifications sont en rouge : tu pars à tes risques.";
    public const string PlayStarted = "Steam démarre American Truck Simulator…";
    public const string PlayFailed = "Impossible d'appeler Steam. Steam est-il installé?";
    public const string PlaySimulated = "Essai : le jeu n'a pas été lancé (--no-launch).";
    public const string Checking = "Vérification en cours…";
    /// <summary>
    /// DepartureFallbackWelcome has the same closing words as PlayReady without the first sentence;
    /// DepartureIdCopied says the search ID is already on the clipboard at departure.
    /// </summary>
    public const string DepartureFallbackWelcome = "Bonne route!";
    public const string DepartureIdCopied = "L'identifiant de recherche est déjà copié.";
    public const string IntroWelcome = "Bienvenue sur";
    public const string IntroSkipHint = "Clique ou appuie sur une touche pour passer";
    /// <summary>
    /// UpdateTitle and UpdateRequiredTitle separate an optional launcher update from a mandatory
    /// one, and UpdateRequiredHint repeats the mandatory case as a line. ModUpdateTitle has the
    /// same value as UpdateTitle.
    /// </summary>
    public const string UpdateTitle = "Mise à jour disponible";
    public const string UpdateRequiredTitle = "Mise à jour obligatoire";
    public const string UpdateInstall = "Mettre à jour";
    public const string UpdateLater = "Plus tard";
    public const string UpdateChecking = "Vérification des mises à jour…";
    public const string UpdateNone = "Le lanceur est à jour.";
    public const string UpdateNotConfigured = "Aucune adresse de mise à jour n'est configurée dans cette version.";
    public const string UpdateDownloading = "Téléchargement de la nouvelle version…";
    public const string UpdateRestarting = "Installation… le lanceur redémarre.";
    /// <summary>
    /// Reports a download whose fingerprint does not match the announced one and says nothing was
    /// installed. UpdateRolledBack and UpdateBlockedByWindows likewise end with nothing replaced,
    /// so these failures all tell the player the running copy was left as it was.
    /// </summary>
    public const string UpdateBadDownload = "La nouvelle version reçue ne correspond pas à l'empreinte annoncée. Rien n'a été installé.";
    /// <summary>
    /// UpdateNotInPlace and UpdateFolderReadOnly both ask the player to act by hand: download the
    /// new version, or move the launcher out of a folder it cannot write to.
    /// </summary>
    public const string UpdateNotInPlace = "Cette copie du lanceur ne peut pas se remplacer elle-même. Télécharge la nouvelle version à la main.";
    public const string UpdateFolderReadOnly = "Le lanceur est dans un dossier protégé en écriture. Déplace-le (par exemple dans Documents) pour recevoir les mises à jour.";
    public const string UpdateRolledBack = "La nouvelle version n'a pas démarré : rien n'a été remplacé.";
    public const string UpdateRequiredHint = "Mise à jour obligatoire avant de rouler.";
    /// <summary>
    /// UpdateBlockedByWindows and UpdateNoFolderPackage end with the same download address written
    /// out in full. It is not shared through a constant, so a new address means editing both texts.
    /// </summary>
    public const string UpdateBlockedByWindows =
        "Windows (Smart App Control) a bloqué la nouvelle version : rien n'a " +
        "été remplacé. Télécharge-la sur convoy-community.example/telecharger";
    public const string UpdateNoFolderPackage =
        "Cette version n'est pas publiée en dossier. Télécharge-la sur " +
        "convoy-community.example/telecharger";
    /// <summary>The release on offer beside the running one, each as three parts unless a fourth says something.</summary>
    public static string UpdateVersionLine(Version offered, Version current) =>
        "Version " + ShortVersion(offered) + " (tu as la " + ShortVersion(current) + ")";
    /// <summary>
    /// Prefixes ModUpdateFailedTitle, so a failed launcher update reads like a failed mod update: a
    /// detail of "délai dépassé" gives « La mise à jour n'a pas marché : délai dépassé ». The space
    /// before the colon follows French punctuation; the detail is added as given, with no final
    /// period.
    /// </summary>
    public static string UpdateFailed(string detail) => ModUpdateFailedTitle + " : " + detail;
    /// <summary>The installer's refusal reason, which starts in lower case and carries no final period.</summary>
    public static string UpdateFolderRefused(string reason) => "Mise à jour impossible : " + reason + ".";
    private static string ShortVersion(Version version) =>
        version.Revision > 0 ? version.ToString() : version.ToString(version.Build < 0 ? 2 : 3);
    /// <summary>
    /// The only manifest text that asks the player to act: open Settings and enter the address the
    /// community gave.
    /// </summary>
    public const string ManifestNotConfigured = "Aucun manifeste n'est configuré. Ouvre les Paramètres et indique l'adresse fournie par ta communauté.";
    public const string ManifestLoading = "Chargement du manifeste…";
    /// <summary>
    /// Three reasons to keep the last known content: no connection, published content refused by
    /// its signature or format, and content older than what is already held. Each says what the
    /// launcher keeps, so none asks the player to do anything.
    /// </summary>
    public const string ManifestKeptOffline = "Hors ligne : le lanceur affiche le dernier contenu connu de la communauté.";
    public const string ManifestKeptOverInvalid = "Le contenu publié par la communauté a été refusé (signature ou format) : le lanceur garde le dernier contenu valide.";
    public const string ManifestKeptOverOlder = "Le contenu reçu est plus ancien que celui déjà connu : le lanceur garde le plus récent.";
    /// <summary>
    /// A file-dialog filter: pairs of « description|pattern » all joined by |. Here two pairs give
    /// four parts, JSON files then all files; a new entry has to add both a description and a
    /// pattern, or the dialog cannot read the filter.
    /// </summary>
    public const string ManifestFileFilter = "Manifeste (*.json)|*.json|Tous les fichiers (*.*)|*.*";
    public const string SettingsSaved = "Paramètres enregistrés.";
    public const string OpenFailed = "Impossible d'ouvrir ce lien.";
    /// <summary>
    /// An em dash for a figure that is missing. DayOldFiguresNote explains « — » to the player, and
    /// DutyNoDay, DispatchNoPermit and OverlayServerUnknown use the same character, so changing it
    /// in one place without the others would leave the note describing the wrong mark.
    /// </summary>
    public const string NoFigure = "—";
    /// <summary>
    /// DayEmpty, DayNoRemarks and DayNoTrips cover a day with nothing at all, one without remarks,
    /// and one without trips. DayNoRemarks lists what counts as a remark: a load, a fine, a fill-up
    /// or sleep.
    /// </summary>
    public const string DayEmpty =
        "Rien d'inscrit pour cette journée. Les journées où tu roules avec " +
        "le plugin s'écrivent toutes seules : la grille, les remarques et " +
        "les voyages.";
    public const string DayNoRemarks = "Aucune remarque ce jour-là : pas de chargement, d'amende, de plein ni de sommeil.";
    public const string DayNoTrips = "Aucun voyage ce jour-là.";
    public const string DayOldFiguresNote =
        "« — » : ce chiffre n'existait pas encore dans ton Logbook, ou ton " +
        "plugin est d'une version plus ancienne.";
    public const string TripUnderWay = "En route";
    /// <summary>
    /// DiagnosisLead states that the diagnosis reads config.cfg and two other files and changes
    /// none of them. DiagnosisScaleNote states the one exception, two scale keys in config.cfg, so
    /// these two texts have to be kept in step.
    /// </summary>
    public const string GraphicsTabDiagnosis = "Diagnostic";
    public const string DiagnosisLabel = "DIAGNOSTIC DE TA MISE À L'ÉCHELLE";
    public const string DiagnosisLead =
        "Le lanceur lit config.cfg, et le réglage et le journal d'OptiScaler " +
        "s'il est installé. Il ne change rien dans ces fichiers : il te dit " +
        "quoi régler.";
    public const string DiagnosisModeLabel = "TON MODE DANS SNOWY MOON";
    /// <summary>
    /// DiagnosisModeFromLog is the wording when the mode was read from a log; DiagnosisPickMode
    /// asks the player to pick the mode by hand when the other log cannot be read.
    /// </summary>
    public const string DiagnosisModeFromLog = "Mode lu dans le journal d'OptiScaler, à ta dernière partie.";
    public const string DiagnosisRefresh = "Relire";
    public const string DiagnosisRestoreScale = "Remettre mon échelle d'avant";
    public const string DiagnosisNumbersLabel = "LES CHIFFRES";
    public const string DiagnosisRenderLabel = "Le jeu dessine";
    public const string DiagnosisOutputLabel = "L'upscaler fabrique";
    public const string DiagnosisScreenLabel = "Ton écran";
    /// <summary>
    /// DiagnosisNoConfig, DiagnosisNoUpscaler, DiagnosisNoOptiScalerLog and DiagnosisPickMode each
    /// cover a different missing input: the screen resolution, any upscaler at all, one tool's log,
    /// and the other tool's log.
    /// </summary>
    public const string DiagnosisNoConfig =
        "Le lanceur ne trouve pas la résolution de ton écran dans config.cfg. " +
        "Lance le jeu une fois, quitte-le, puis reviens ici.";
    public const string DiagnosisNoUpscaler =
        "Ni Snowy Moon ni OptiScaler dans ton jeu : c'est le TAA d'ATS qui " +
        "fait l'image. L'onglet « Mise à l'échelle » explique comment ajouter " +
        "DLSS, FSR ou XeSS.";
    /// <summary>
    /// Quotes the value of DiagnosisRefresh (« Relire ») as plain text, and names the log setting
    /// in the form it takes in the tool's own file, so renaming that button means editing this text
    /// too.
    /// </summary>
    public const string DiagnosisNoOptiScalerLog =
        "OptiScaler est installé, mais son journal est introuvable : lance le " +
        "jeu une fois (avec LogToFile = true, comme dans nos préréglages), puis " +
        "clique « Relire ».";
    public const string DiagnosisPickMode =
        "Le journal de Snowy Moon n'est pas lisible : choisis ci-dessous le " +
        "mode DLSS que tu as mis dans son menu.";
    /// <summary>
    /// Quotes the error text as it appears in the log, inside « », so the player can search for it;
    /// it also gives the usual cause and the advice to lower the Échelle setting.
    /// </summary>
    public const string DiagnosisFellBack =
        "OptiScaler est retombé sur FSR 2.2.1 : FSR n'a pas pu démarrer " +
        "(« _createContext error » dans son journal). C'est presque toujours " +
        "une image fabriquée trop grande : baisse l'Échelle.";
    public const string DiagnosisFsr4Active =
        "FSR 4 est actif : OptiScaler en fsr31_12 sur ta Radeon RX 9000, avec " +
        "la mise à niveau FSR 4 du pilote AMD.";
    /// <summary>
    /// Quotes the value of DiagnosisRestoreScale word for word as the way to undo, so the two must
    /// change together.
    /// </summary>
    public const string DiagnosisScaleSet =
        "C'est fait : l'Échelle exacte est dans config.cfg. Lance le jeu pour " +
        "en profiter ; « Remettre mon échelle d'avant » la défait.";
    /// <summary>
    /// Three restore outcomes: DiagnosisScaleRestored when the earlier scale came back,
    /// DiagnosisNothingToRestore when the launcher had not changed it, and
    /// DiagnosisScaleAlreadyAsBefore when the scale already matched. DrivingRestored,
    /// DrivingNothingToRestore and DrivingAlreadyAsBefore are the same three for driving settings.
    /// </summary>
    public const string DiagnosisScaleRestored = "Ton échelle d'avant est revenue.";
    public const string DiagnosisNothingToRestore =
        "Rien à remettre : le lanceur n'a pas changé ton échelle.";
    /// <summary>
    /// Names the two config keys and the backup folder « sauvegardes-reglages » literally.
    /// GraphicsRendererClosedNote names the same folder, so a change of folder name means editing
    /// both texts. It also states that the player's own later scale change wins over a restore.
    /// </summary>
    public const string DiagnosisScaleNote =
        "Le seul fichier que le diagnostic peut changer est config.cfg, et " +
        "seulement quand tu cliques « Régler l'échelle exacte », jeu fermé : " +
        "r_scale_x et r_scale_y, après une copie gardée dans le dossier du " +
        "lanceur (sauvegardes-reglages). « Remettre mon échelle d'avant » " +
        "remet ton échelle d'avant, sauf si tu as changé l'échelle toi-même " +
        "depuis : ton choix gagne. Il ne touche jamais aux fichiers " +
        "d'OptiScaler ni de Snowy Moon.";
    public const string DiagnosisScaleAlreadyAsBefore = "Ton échelle était déjà celle d'avant : rien à changer.";
    /// <summary>
    /// DriverPrivate gives two reasons a card is not public, in a parenthesis identical to the one
    /// in CompanyWeekNote; editing the reasons in one should be copied into the other.
    /// </summary>
    public const string DriverLoading = "Un instant…";
    public const string DriverPrivate =
        "Ce camionneur n'a pas de fiche publique (il ne partage pas son " +
        "Logbook, ou il n'a pas encore accepté la mise à jour du partage de " +
        "conduite) : son profil reste privé.";
    /// <summary>
    /// Three permit states. DriverPermitSuspended and SuspendedBanner have the same value but are
    /// separate constants.
    /// </summary>
    public const string DriverPermitSuspended = "PERMIS SUSPENDU";
    public const string DriverPermitValid = "PERMIS EN RÈGLE";
    public const string DriverPermitInactive = "PERMIS INACTIF";
    /// <summary>
    /// These three start in lower case because they follow a figure and end its sentence (a
    /// distance, a share, a damage rate).
    /// </summary>
    public const string DriverAverageKm = "en moyenne par livraison";
    public const string DriverOnTime = "livrées à l'heure";
    public const string DriverDamage = "de dommages au chargement, en moyenne";
    /// <summary>
    /// DrivingNote states that a driving experience never changes keys, camera, display or options,
    /// and that with the game open the choice waits for the next Play departure; DrivingOptionsLead
    /// says the options do not follow the chosen experience.
    /// </summary>
    public const string DrivingTitle = "Expérience de conduite";
    public const string DrivingLead =
        "Choisis comment ton camion se conduit : les aides à la conduite et " +
        "la physique du jeu, pour un de tes profils.";
    public const string DrivingNote =
        "Une expérience ne change jamais tes touches, ta caméra, ton " +
        "affichage ni tes options. Si le jeu est ouvert, ton choix attend " +
        "le prochain départ par le bouton Jouer. Steam Cloud enverra le " +
        "profil à la prochaine ouverture du jeu.";
    public const string DrivingProfileLabel = "PROFIL";
    public const string DrivingNoProfile =
        "Aucun profil d'American Truck Simulator sur ce PC. Lance le jeu une " +
        "fois, crée ton profil, quitte le jeu, puis reviens ici.";
    /// <summary>
    /// DrivingCustom names a setup that matches no listed experience; DrivingCurrentBadge is the
    /// upper-case badge for the experience now in use.
    /// </summary>
    public const string DrivingCustom = "Personnalisé";
    public const string DrivingCurrentBadge = "ACTUEL";
    /// <summary>
    /// DrivingApplied and DrivingAlreadyApplied separate a change that was written from one that
    /// was already in place; DrivingRestored and DrivingNothingToRestore are the same pair for
    /// undoing.
    /// </summary>
    public const string DrivingApplied =
        "C'est fait. Ouvre le jeu : ton profil roule avec ces réglages.";
    public const string DrivingAlreadyApplied = "Ce profil roule déjà avec ces réglages.";
    public const string DrivingRestored = "Tes réglages d'avant sont revenus.";
    public const string DrivingNothingToRestore =
        "Rien à restaurer : le lanceur n'a pas changé les réglages de ce " +
        "profil.";
    /// <summary>
    /// Adds the reason the game must be closed: the game rewrites its settings when it quits.
    /// </summary>
    public const string DrivingGameRunning =
        "American Truck Simulator est ouvert. Ferme le jeu, puis réessaie : " +
        "il réécrit ses réglages en quittant.";
    public const string DrivingConfigMissing =
        "Un fichier config.cfg manque. Lance le jeu une fois avec ce profil, " +
        "quitte-le, puis réessaie.";
    /// <summary>
    /// Promises the change waits for the next Play launch unless the player changes the same
    /// settings in the game first. DepartureChangesOverridden is the text for that case and
    /// DepartureChangesFailed for a change that could not be applied, so these three follow one
    /// waiting change from saving to departure.
    /// </summary>
    public const string DrivingPendingSaved =
        "Ce sera appliqué au prochain lancement par le bouton Jouer, sauf " +
        "si tu changes ces réglages dans le jeu d'ici là.";
    public const string DepartureChangesFailed =
        "Un réglage en attente n'a pas pu être appliqué : le jeu part avec " +
        "tes réglages actuels.";
    public const string DepartureChangesOverridden =
        "Un réglage choisi pendant que le jeu était ouvert n'a pas été " +
        "appliqué : tu as changé ces réglages dans le jeu depuis, ton " +
        "choix le plus récent est gardé. Choisis-le de nouveau si tu le " +
        "veux toujours.";
    /// <summary>
    /// DrivingOptionsLabel heads the options, DrivingOptionsLead says a tick or untick applies at
    /// once, and DrivingOptionPending marks an option waiting for the next departure; it has no
    /// final period, like the other short badge lines.
    /// </summary>
    public const string DrivingOptionsLabel = "TES OPTIONS";
    public const string DrivingOptionsLead =
        "Elles ne changent pas avec l'expérience choisie. Coche ou décoche : " +
        "c'est appliqué tout de suite.";
    public const string DrivingOptionPending =
        "En attente : appliqué au prochain départ";
    /// <summary>
    /// Names config_local.cfg, a different file from the config.cfg of DrivingConfigMissing, so the
    /// two missing-file texts must not be merged.
    /// </summary>
    public const string DrivingLocalConfigMissing =
        "Le fichier config_local.cfg de ce profil manque. Lance le jeu une " +
        "fois avec ce profil, quitte-le, puis réessaie.";
    /// <summary>
    /// DrivingOptionsDepartureApplied reports options applied before leaving;
    /// DrivingAlreadyAsBefore is the restore case where settings already matched.
    /// </summary>
    public const string DrivingOptionsDepartureApplied =
        "Options de conduite appliquées avant le départ.";
    public const string DrivingAlreadyAsBefore =
        "Tes réglages étaient déjà ceux d'avant : rien à changer.";
    public const string DutyModeLabel = "Mode Logbook : ma journée par boutons";
    public const string DutyModeTitle = "JOURNÉE DU CHAUFFEUR";
    public const string DutyModeOffText =
        "Le mode Logbook est désactivé. Active-le pour suivre ta journée de " +
        "camionneur : arrivée, inspection, heures de conduite, pauses. Le " +
        "désactiver en pleine journée la termine («\u00A0mode Logbook désactivé\u00A0»), " +
        "sans infraction, mais ton livre compte cette journée en rouge.";
    public const string DutyModeOnHint =
        "Le Logbook suit ta journée tant que le jeu roule avec le plugin.";
    /// <summary>
    /// DutyNotSeenInGame marks something not yet seen in the game; DutyModeOffWhy, DutyNoGameWhy
    /// and DutyInProgress are short reasons that each end with a period.
    /// </summary>
    public const string DutyNotSeenInGame =
        "Pas encore vu dans le jeu : à confirmer avec tes captures.";
    public const string DutyModeOffWhy = "Le mode Logbook est désactivé.";
    public const string DutyNoGameWhy = "Le jeu doit tourner avec le plugin.";
    public const string DutyInProgress = "En cours.";
    /// <summary>
    /// Quotes the value of DutyStartLabel inside non-breaking guillemets; DutyGuideNextDay and
    /// DutyGuideNoGameStart quote it too, so renaming the button means editing all three.
    /// </summary>
    public const string DutyGuideOffDuty =
        "Appuie sur «\u00A0Commencer ma journée\u00A0» pour commencer ta journée (ton " +
        "arrivée à l'entreprise).";
    public const string DutyGuideNextDay =
        "Journée terminée. Pour la suivante, un seul clic : " +
        "«\u00A0Commencer ma journée\u00A0».";
    /// <summary>
    /// DutyStartLabel begins a day and DutyStartResumeLabel picks one up again; DutyStartNoGame and
    /// DutyStartReady are the text under the button when it is unavailable and when it is ready.
    /// </summary>
    public const string DutyStartLabel = "Commencer ma journée";
    public const string DutyStartResumeLabel = "Reprendre ma journée";
    public const string DutyStartNoGame =
        "Lance le jeu (garde le lanceur ouvert) et arrête ton camion : le " +
        "bouton s'allume.";
    public const string DutyStartReady =
        "Ton arrivée à l'entreprise : ta journée et tes heures commencent. " +
        "Ensuite, fais ton inspection, avec ou sans voyage.";
    /// <summary>
    /// Inspection needs no trip: the truck alone counts, and the trailer is checked when it is
    /// coupled. DutyGuideInspect is the shorter form of the same instruction.
    /// </summary>
    public const string DutyGuideInspectAlone =
        "Pas besoin de voyage pour ton inspection : ton camion seul, ça " +
        "compte. Appuie sur «\u00A0Inspection mécanique\u00A0» ; la remorque sera " +
        "vérifiée quand tu vas l'atteler.";
    public const string DutyGuideInspect = "Fais ton inspection : appuie sur «\u00A0Inspection mécanique\u00A0».";
    /// <summary>
    /// States the rule that driving before the day has started counts as an offence, which is why
    /// the text asks the player to stop the truck before pressing the start button.
    /// </summary>
    public const string DutyGuideNoGameStart =
        "Pour commencer ta journée : lance le jeu avec le lanceur ouvert, " +
        "arrête ton camion, puis appuie sur «\u00A0Commencer ma journée\u00A0» " +
        "(ton arrivée à l'entreprise). Ne roule pas avant : rouler sans " +
        "journée commencée compte une infraction.";
    public const string DutyGuideNoGame =
        "Le jeu n'est pas lancé : les boutons s'allument quand le jeu roule " +
        "avec le lanceur ouvert.";
    /// <summary>
    /// DutyMenuCountsRule and PauseMenuRule both say the game menu or pause counts as rest only
    /// while the truck is parked with the engine off; a change to that rule has to be written into
    /// both.
    /// </summary>
    public const string DutyMenuCountsRule =
        "Le menu du jeu ou le jeu réduit compte aussi, tant que le camion " +
        "reste stationné moteur coupé.";
    public const string DutyJournalTitle = "Journal de la journée";
    /// <summary>
    /// Labels for the day journal: two step lines and four gauges. DutyStepTrailer says the trailer
    /// is checked at coupling, matching DutyGuideInspectAlone.
    /// </summary>
    public const string DutyStepAir = "Moteur en marche, pression d'air bonne";
    public const string DutyStepTrailer = "Remorque : vérifiée à l'attelage";
    public const string DutyGaugeDriving = "Conduite restante";
    public const string DutyGaugeSpeed = "Vitesse";
    public const string DutyGaugeFuel = "Carburant";
    public const string DutyGaugeAir = "Pression d'air";
    public const string DutyNoDay = "—";
    /// <summary>
    /// Lower case and in brackets, so it reads as a value after DutyGaugeAir; it names an
    /// out-of-date plugin as the reason the pressure is missing.
    /// </summary>
    public const string DutyAirNotRead = "pas lue (plugin à mettre à jour)";
    /// <summary>
    /// The remaining-driving panel: DutyPanelDescription says it turns amber below the warning bar,
    /// DutyPanelNoDay covers no started day, and DutyPanelOver, in lower case, follows a figure
    /// that has gone past the limit.
    /// </summary>
    public const string DutyPanelTitle = "Temps de conduite restant";
    public const string DutyPanelDescription =
        "Ce qu'il te reste à rouler dans ta journée (mode Logbook), ambre " +
        "sous la barre d'avertissement";
    public const string DutyPanelNoDay = "Pas de journée commencée";
    public const string DutyPanelOver = "dépassé";
    /// <summary>
    /// A reminder beep that sounds while the logbook pages are open and the truck moves;
    /// OverlayBeepVolume is its level.
    /// </summary>
    public const string OverlayBeepLabel = "Bip de rappel en roulant";
    public const string OverlayBeepHint =
        "Un petit bip régulier tant que les pages du Logbook sont ouvertes et " +
        "que tu roules : ferme-les.";
    public const string OverlayBeepVolume = "Volume du bip";
    /// <summary>
    /// OverlayCtrlHoldHint states the trigger: Ctrl held alone for half a second while stopped. It
    /// suggests unticking when Ctrl is used in the game.
    /// </summary>
    public const string OverlayCtrlHoldLabel = "Ctrl maintenu ouvre le mode tablette";
    public const string OverlayCtrlHoldHint =
        "Arrêté, garde Ctrl enfoncé seul une demi-seconde : le Logbook prend " +
        "la souris. Décoche si Ctrl te sert dans le jeu.";
    public const string OverlayTabletTitle = "Mode tablette";
    public const string OverlayTabletReturn = "Rendre le jeu";
    /// <summary>
    /// Quotes the value of OverlayTabletReturn inside non-breaking guillemets and lists Échap and
    /// the same key as the other two ways back.
    /// </summary>
    public const string OverlayTabletOn =
        "Mode tablette : la flèche est sur le Logbook, tout à la souris. " +
        "«\u00A0Rendre le jeu\u00A0», Échap ou la même touche te rend le jeu.";
    /// <summary>
    /// Says the rule about breaks is a game rule, not the real one, so players do not read it as
    /// legal advice.
    /// </summary>
    public const string DutyPauseIsGameRule =
        "Au Canada, une pause ne donne pas d'heures en plus ; ici c'est une " +
        "règle de jeu.";
    /// <summary>
    /// DutyFinesOffWhy is for fines known to be off, DutyFinesUnknownWhy for fines not yet read;
    /// FinesUnknownNotice and RankingFinesUnknown word the same unknown state elsewhere.
    /// </summary>
    public const string DutyFinesOffWhy =
        "Le Logbook compte seulement avec les amendes du jeu activées : active " +
        "les amendes dans les options du jeu.";
    public const string DutyFinesUnknownWhy =
        "Le Logbook compte seulement avec les amendes du jeu activées : le " +
        "lanceur ne les a pas encore lues. Lance le jeu avec le lanceur " +
        "ouvert, il les lit au démarrage.";
    public const string SpecialEventKicker = "ÉVÉNEMENT";
    public const string EventOpen = "Voir l'événement";
    public const string EventClose = "Fermer";
    /// <summary>
    /// Event board texts; EventBoardEmpty speaks of the first place being free, not of an error.
    /// </summary>
    public const string EventBoardTitle = "Le classement de l'événement";
    public const string EventBoardSubtitle = "Les règles sont plus bas.";
    public const string EventBoardEmpty =
        "Personne n'a encore de livraison comptée. La première place est libre.";
    public const string EventPrizesTitle = "Les prix";
    public const string EventRulesTitle = "Comment ça marche";
    public const string EventVerifiedMark = "vérifié";
    /// <summary>
    /// EventPlayVideo and EventReplayVideo are the first and later labels for the same video;
    /// EventVideoFailed pairs with EventVideoOpenInBrowser as the way out.
    /// </summary>
    public const string EventPlayVideo = "Voir la vidéo d'introduction";
    public const string EventReplayVideo = "Revoir la vidéo d'introduction";
    public const string EventSkipVideo = "Passer la vidéo";
    public const string EventVideoFailed =
        "La vidéo ne démarre pas pour le moment. Tu peux l'ouvrir dans ton navigateur.";
    public const string EventVideoOpenInBrowser = "Ouvrir dans le navigateur";
    /// <summary>
    /// EventSignInToSee, EventNoDeliveryYet and EventSettlesLater cover a player not signed in,
    /// signed in with nothing counted, and a delivery that counts only once the game closes.
    /// </summary>
    public const string EventSignInToSee = "Connecte-toi avec Steam pour voir ta place.";
    public const string EventNoDeliveryYet =
        "Tu n'as pas encore de livraison comptée pour l'événement.";
    public const string EventSettlesLater =
        "Une livraison compte quand tu fermes le jeu : elle apparaît ici peu " +
        "après.";
    /// <summary>
    /// Has no final period, unlike most lines here, and pairs with EventShareDrivingButton as the
    /// way to meet the condition.
    /// </summary>
    public const string EventNeedsDrivingData =
        "Pour participer, accepte le partage des données de conduite";
    public const string EventShareDrivingButton = "Ouvrir le réglage de partage";
    /// <summary>
    /// The video is watched with the game closed, as EventVideoGameRunning says.
    /// </summary>
    public const string EventVideoGameRunning = "Le jeu est ouvert : la vidéo se regarde jeu fermé.";
    public const string NotAvailable = "non disponible";
    /// <summary>
    /// OtherIncomeNote begins in lower case and has no final period: it reads as a gloss after
    /// OtherIncomeName and defines that line as the rise in balance nothing else explains.
    /// </summary>
    public const string OtherIncomeName = "Autres revenus";
    public const string OtherIncomeNote =
        "chauffeurs engagés, ventes, prêt reçu : la hausse du solde que rien " +
        "d'autre n'explique";
    /// <summary>
    /// Names of the income statement lines, from deliveries to net result.
    /// </summary>
    public const string DeliveriesName = "Livraisons";
    public const string IncomeTotalName = "Total des produits";
    public const string ExpensesTotalName = "Total des charges";
    public const string NetName = "Résultat net";
    /// <summary>
    /// Catch-all buckets: CargoOthers, MarketOthers, FineOthers and TrailerOthers each gather what
    /// does not fit a named line.
    /// </summary>
    public const string CargoOthers = "Autres cargaisons";
    public const string MarketOthers = "Autres types";
    public const string FineOthers = "Type inconnu (d'avant la 0.6.5)";
    /// <summary>
    /// The limit of 500 trips is written into the text; the note keeps trips and accounts apart,
    /// the accounts keeping everything.
    /// </summary>
    public const string TripsKeptNote =
        "Le registre garde tes 500 derniers voyages; les comptes, eux, " +
        "gardent tout.";
    /// <summary>
    /// BooksEmpty and NoMoves both say entries are written as the game announces them; BooksEmpty
    /// also names ferries.
    /// </summary>
    public const string BooksEmpty =
        "Rien d'inscrit pour cette période. Chaque livraison, amende, péage " +
        "ou traversier que le jeu annonce s'inscrit tout seul.";
    /// <summary>
    /// Splits the figures by source: some come live from the game, and the « autres » lines are
    /// balance gaps read from the save, only when readable saves are on.
    /// </summary>
    public const string StatementNote =
        "Ce que le lanceur voit : les livraisons, amendes, péages, traversiers " +
        "et pénalités viennent du jeu en direct. Les « autres » revenus et " +
        "charges sont les écarts du solde lu dans ta sauvegarde (seulement " +
        "si les sauvegardes lisibles sont activées).";
    /// <summary>
    /// Quotes « Compte en banque réel », the opening words of SaveFormatTitle; NoCompanyRead quotes
    /// it too, so renaming that option means editing both texts.
    /// </summary>
    public const string NoBankReading =
        "Sans sauvegarde lisible, le carburant est estimé et les réparations, " +
        "les achats, les salaires et les prêts manquent aux charges. Active " +
        "« Compte en banque réel » dans la ronde de sécurité pour les voir en " +
        "un seul montant, avec ton bilan, tes prêts et tes chauffeurs.";
    /// <summary>
    /// Marked as estimated in its own name, matching NoBankReading, which says fuel is estimated
    /// when no save can be read.
    /// </summary>
    public const string FuelEstimateName = "Carburant (estimé)";
    public const string TrailerOthers = "Autres remorques";
    /// <summary>
    /// Defines per-hour figures: real hours at the wheel during the contract, with breaks and
    /// closed-game time left out.
    /// </summary>
    public const string PerHourNote =
        "Par heure : heures réelles au volant pendant le contrat (pauses et " +
        "jeu fermé exclus).";
    /// <summary>
    /// States that the game writes no value for trucks, trailers or garages, so the balance sheet
    /// does not guess them; EquityNote repeats this exclusion for EquityName.
    /// </summary>
    public const string BalanceSheetNote =
        "Lu dans ta sauvegarde, seulement si « Compte en banque réel » est " +
        "activé : le solde, les prêts et les chauffeurs engagés. Le jeu n'écrit " +
        "nulle part la valeur de tes camions, de tes remorques ni de tes " +
        "garages (ni dans ta sauvegarde, ni dans ce qu'il envoie au Logbook) : " +
        "le bilan ne la devine pas.";
    public const string NoCompanyRead =
        "Ton bilan, tes prêts et tes chauffeurs se lisent dans ta propre " +
        "sauvegarde. Active « Compte en banque réel » dans la ronde de " +
        "sécurité, puis sauvegarde dans le jeu : le lanceur lit alors, sans rien " +
        "écrire, ton solde, tes prêts, tes camions, tes remorques, tes garages " +
        "et tes chauffeurs.";
    /// <summary>
    /// EquityName spells out its make-up, cash minus loans, and EquityNote adds that trucks,
    /// trailers and garages are not in it.
    /// </summary>
    public const string CashName = "Encaisse (solde du compte)";
    public const string LoansName = "Prêts à rembourser";
    public const string EquityName = "Encaisse moins prêts";
    public const string EquityNote =
        "l'avoir de ta compagnie, sans tes camions, remorques et garages " +
        "(le jeu ne donne pas leur valeur)";
    /// <summary>
    /// Names the cash-flow lines from the opening balance to the closing one, with the unexplained
    /// gap read from the save between them; UnreconciledNote lists what that gap covers.
    /// </summary>
    public const string OpeningName = "Solde au début";
    public const string InflowName = "Encaissements (livraisons)";
    public const string OutflowName = "Décaissements annoncés par le jeu";
    public const string UnreconciledName = "Écart lu dans la sauvegarde";
    public const string UnreconciledNote =
        "carburant, réparations, achats, chauffeurs, prêts";
    public const string ClosingName = "Solde à la fin";
    /// <summary>
    /// Says the daily payment is computed and that the game repays every day at noon with interest
    /// included; the curve shows what is left if nothing extra is paid.
    /// </summary>
    public const string LoansNote =
        "Lu dans ta sauvegarde : ce qui reste, le montant emprunté, le taux et " +
        "la durée. Le versement par jour est calculé (le jeu rembourse chaque " +
        "jour à midi, intérêts compris) ; la courbe montre ce qui restera à " +
        "payer jour après jour si tu ne rembourses pas plus tôt.";
    public const string NoLoans =
        "Aucun prêt en cours : ta compagnie ne doit rien à la banque.";
    /// <summary>
    /// Defines the figure shown for each hired driver: what their deliveries bring in, minus wage,
    /// upkeep and fuel, over the last days the game keeps.
    /// </summary>
    public const string DriversNote =
        "Lu dans ta sauvegarde, dans le registre que le jeu tient pour chaque " +
        "chauffeur (ses derniers jours seulement) : ce que ses livraisons " +
        "rapportent, moins son salaire, l'entretien et le carburant de son " +
        "camion. Le montant affiché est ce qu'il laisse à ta compagnie.";
    public const string NoDrivers = "Aucun chauffeur engagé dans ta compagnie.";
    /// <summary>
    /// States that the game has no subcontractors and points to the COMPAGNIE tab by its label,
    /// written in capitals.
    /// </summary>
    public const string SubcontractorsNote =
        "Sous-traitants : le jeu n'en a pas. Les camionneurs de ta compagnie " +
        "du dorlavan, eux, ont leur semaine à l'onglet COMPAGNIE.";
    /// <summary>
    /// Says the week figures show nothing beyond the leaderboard; CompanyWeekPrivate, in lower
    /// case, stands in for the figures of a driver with no public card.
    /// </summary>
    public const string CompanyWeekNote =
        "Ce que chaque camionneur de ta compagnie a livré cette semaine, tel " +
        "que le classement le montre déjà : rien de plus. Un camionneur qui " +
        "n'a pas de fiche publique (il ne partage pas son Logbook, ou il n'a " +
        "pas encore accepté la mise à jour du partage de conduite) n'a pas de " +
        "chiffres.";
    public const string CompanyWeekPrivate = "ne partage pas";
    /// <summary>
    /// States that community fines and bonus count for the ranking only and never touch the game's
    /// money.
    /// </summary>
    public const string CommunityMoneyNote =
        "Les amendes et la prime « communauté » sont des règles du dorlavan : " +
        "elles comptent au classement, elles ne touchent jamais l'argent de " +
        "ton jeu.";
    public const string NoMoves =
        "Rien sur cette période. Chaque livraison, amende ou péage que le jeu " +
        "annonce s'inscrira ici.";
    /// <summary>
    /// Starts with an emoji, unlike the other titles.
    /// </summary>
    public const string FinesRuleTitle = "🚨 Amendes du jeu obligatoires";
    /// <summary>
    /// GameBeforeLauncher comes as a title, a long French line with its English twin, and a short
    /// French line with its English twin; the short pair is also combined below.
    /// </summary>
    public const string GameBeforeLauncherTitle = "Le jeu a démarré avant le lanceur";
    public const string GameBeforeLauncherLine =
        "Ton jeu roulait déjà quand le lanceur s'est ouvert : cette partie n'a " +
        "pas été vue du début, alors ses livraisons ne compteront pas au " +
        "classement. Ferme le jeu, puis lance-le avec le bouton JOUER du " +
        "lanceur.";
    public const string GameBeforeLauncherLineEn =
        "Your game was already running when the launcher opened: this run was " +
        "not seen from the start, so its deliveries will not count for the " +
        "rankings. Close the game, then start it with the launcher's PLAY button.";
    public const string GameBeforeLauncherShortFr =
        "Cette partie du jeu a démarré avant le lanceur : ses livraisons ne " +
        "comptent pas au classement. Ferme le jeu et relance-le avec le " +
        "bouton JOUER du lanceur.";
    public const string GameBeforeLauncherShortEn =
        "This game run started before the launcher: its deliveries do not " +
        "count for the rankings. Close the game and start it with the " +
        "launcher's PLAY button.";
    /// <summary>
    /// Joined at compile time as French, a space and an opening bracket, English, then a closing
    /// bracket, so it stays const and changes whenever either part changes.
    /// </summary>
    public const string GameBeforeLauncherShort =
        GameBeforeLauncherShortFr + " (" + GameBeforeLauncherShortEn + ")";
    /// <summary>
    /// GraphicsLead lists the four tabs in order and states that nothing is injected into the game;
    /// GraphicsRailTip is the shorter tooltip form of the same list.
    /// </summary>
    public const string GraphicsTitle = "Options graphiques";
    public const string GraphicsLead =
        "Ta carte graphique, ce que son pilote offre gratuitement, DirectX 12 " +
        "à l'essai, une mesure de tes images par seconde et un guide de mise à " +
        "l'échelle. Rien n'est injecté dans le jeu.";
    public const string GraphicsRailTip =
        "Options graphiques : ta carte, DirectX 12, tes images par seconde, la mise à l'échelle";
    public const string GraphicsTabCard = "Ma carte";
    public const string GraphicsTabRenderer = "DirectX 12";
    public const string GraphicsTabMeasure = "Mesurer";
    public const string GraphicsTabUpscaling = "Mise à l'échelle";
    /// <summary>
    /// GraphicsNoCard keeps the cards below useful when the graphics card cannot be read, since the
    /// player can still choose by brand.
    /// </summary>
    public const string GraphicsCardLabel = "TA CARTE GRAPHIQUE";
    public const string GraphicsNoCard =
        "Le lanceur n'a pas pu lire ta carte graphique. Les fiches ci-dessous " +
        "restent valables si tu connais ta marque.";
    public const string GraphicsGuideLabel = "GRATUIT, DANS TON PILOTE";
    /// <summary>
    /// States that the launcher never touches the driver's settings; the player follows the steps
    /// in the card's own application.
    /// </summary>
    public const string GraphicsGuideLead =
        "Ces options sont dans le pilote de ta carte : rien n'est ajouté au " +
        "jeu, et elles marchent en dorlavan. Le lanceur ne touche jamais aux " +
        "réglages de ton pilote : suis les étapes dans l'application de ta carte.";
    public const string GraphicsCardUnsure =
        "Le lanceur ne reconnaît pas le modèle exact de ta carte : vérifie " +
        "sur la page du fabricant.";
    /// <summary>
    /// Three support badges: yes, no and to be checked. GraphicsCardUnsure is the longer line for
    /// the third case.
    /// </summary>
    public const string GraphicsSupportYes = "TA CARTE PEUT";
    public const string GraphicsSupportNo = "PAS POUR TA CARTE";
    public const string GraphicsSupportUnknown = "À VÉRIFIER";
    public const string GraphicsLinkAmd = "Page d'AMD";
    public const string GraphicsLinkNvidia = "Page de NVIDIA";
    public const string GraphicsLinkIntel = "Page d'Intel";
    /// <summary>
    /// Each driver feature has a Title, a Summary and a Requirement text, plus TooOld or
    /// UpdateDriver variants where a card or a driver falls short; new features should follow the
    /// same set of fields.
    /// </summary>
    public const string GraphicsAfmfTitle = "AMD Fluid Motion Frames 2 (AFMF)";
    public const string GraphicsAfmfSummary =
        "Le pilote crée une image entre deux images du jeu : la route défile " +
        "plus doucement. Ça lisse l'affichage, sans réduire le délai de tes " +
        "commandes.";
    public const string GraphicsAfmfRequirement =
        "Radeon RX 6000 ou plus récente, pilote 25.3.1 ou plus récent. Au " +
        "moins 60 images par seconde au départ pour que ce soit agréable.";
    public const string GraphicsAfmfTooOld = "AFMF demande une Radeon RX 6000 ou plus récente.";
    public const string GraphicsAfmfUpdateDriver =
        "Ton pilote AMD est plus vieux que 25.3.1 : mets-le à jour pour avoir AFMF 2.1.";
    public const string GraphicsRsrTitle = "Radeon Super Resolution (RSR)";
    public const string GraphicsRsrSummary =
        "Le jeu dessine moins de pixels et le pilote agrandit l'image à la " +
        "taille de ton écran avec FSR : plus d'images par seconde, presque la " +
        "même netteté.";
    public const string GraphicsRsrRequirement =
        "Radeon RX 5000 ou plus récente, jeu en plein écran.";
    public const string GraphicsRsrTooOld = "RSR demande une Radeon RX 5000 ou plus récente.";
    /// <summary>
    /// A single piece of advice for one brand, with the quality setting quoted in « ».
    /// </summary>
    public const string GraphicsAmdAdvice =
        "Notre conseil : dans le pilote AMD, règle FSR (la mise à l'échelle) " +
        "sur « Qualité ». C'est le meilleur équilibre entre netteté et " +
        "images par seconde dans ATS.";
    public const string GraphicsSmoothMotionTitle = "NVIDIA Smooth Motion";
    public const string GraphicsSmoothMotionSummary =
        "Le pilote crée une image entre deux images du jeu, même si le jeu " +
        "ne connaît pas DLSS : la route défile plus doucement.";
    public const string GraphicsSmoothMotionRequirement =
        "GeForce RTX 40 ou RTX 50, avec un pilote récent (août 2025 ou plus).";
    public const string GraphicsSmoothMotionTooOld =
        "Smooth Motion demande une GeForce RTX 40 ou RTX 50. Ta carte a " +
        "quand même NIS, juste en dessous.";
    public const string GraphicsNisTitle = "NVIDIA Image Scaling (NIS)";
    public const string GraphicsNisSummary =
        "Le jeu dessine moins de pixels et le pilote agrandit l'image avec un " +
        "filtre de netteté : plus d'images par seconde sur toutes les " +
        "GeForce récentes.";
    public const string GraphicsNisRequirement =
        "Toutes les GeForce GTX 900 et plus récentes, jeu en plein écran.";
    /// <summary>
    /// The Intel and Unknown cards keep a Requirement text too (« Rien à activer… », « Rien à
    /// faire… »), so every card has the same three parts.
    /// </summary>
    public const string GraphicsIntelTitle = "Intel : pas d'équivalent";
    public const string GraphicsIntelSummary =
        "Intel n'offre pas de génération d'images ni de mise à l'échelle " +
        "dans son pilote pour un jeu comme ATS : la génération d'images " +
        "XeSS ne marche que dans les jeux qui l'intègrent.";
    public const string GraphicsIntelRequirement = "Rien à activer dans le pilote.";
    public const string GraphicsUnknownTitle = "Carte non reconnue";
    public const string GraphicsUnknownSummary =
        "Le lanceur ne sait pas de quelle marque est ta carte. AMD a AFMF et " +
        "RSR, NVIDIA a Smooth Motion et NIS, Intel n'a pas d'équivalent.";
    public const string GraphicsUnknownRequirement = "Rien à faire pour l'instant.";
    /// <summary>
    /// Renderer choice labels: GraphicsExperimental is the badge, and GraphicsDx12Choice repeats «
    /// expérimental » inside its own label.
    /// </summary>
    public const string GraphicsRendererLabel = "DIRECTX 11 / DIRECTX 12";
    public const string GraphicsExperimental = "EXPÉRIMENTAL";
    public const string GraphicsDx11Choice = "DirectX 11";
    public const string GraphicsDx12Choice = "DirectX 12 (expérimental)";
    public const string GraphicsDx11Description =
        "Le rendu de SCS, supporté et sûr. Compatible avec Snowy Moon et ReShade.";
    public const string GraphicsDx12Description =
        "Caché dans le jeu, pas encore officiel. Le lanceur surveille le " +
        "démarrage et te propose de revenir à DirectX 11 si ça plante.";
    /// <summary>
    /// Says the game must be closed because it rewrites config.cfg on exit, and names the backup
    /// folder « sauvegardes-reglages », also named in DiagnosisScaleNote.
    /// </summary>
    public const string GraphicsRendererClosedNote =
        "Le jeu doit être fermé : il réécrit config.cfg en quittant. Une copie " +
        "de sécurité est faite avant chaque changement, dans le dossier du " +
        "lanceur (sauvegardes-reglages), jamais dans les dossiers du jeu.";
    /// <summary>
    /// GraphicsDx12Warning, GraphicsRendererLead and GraphicsRendererGuard together say the
    /// renderer is unsupported, may help a processor-bound PC and may be slower, and that going
    /// back needs the player's click.
    /// </summary>
    public const string GraphicsDx12Warning =
        "SCS ne supporte pas encore officiellement DirectX 12 : il peut briser " +
        "les ajouts faits pour DirectX 11, comme Snowy Moon ou un préréglage " +
        "ReShade. Si quelque chose cloche, reviens à DirectX 11.";
    public const string GraphicsRendererLead =
        "Le jeu contient un rendu DirectX 12 caché. Il peut aider un PC " +
        "limité par son processeur (villes, trafic, gros convois). Mesure " +
        "avant et après : il est parfois plus lent.";
    public const string GraphicsRendererGuard =
        "Si le jeu plante ou refuse DirectX 12 après un départ par Jouer, le " +
        "lanceur te le dit et te propose de revenir à DirectX 11 : rien ne " +
        "change sans ton clic.";
    /// <summary>
    /// Quotes a Steam launch-menu entry in English and a launch option literally; both take
    /// precedence over this setting.
    /// </summary>
    public const string GraphicsSteamLaunchNote =
        "Si tu choisis « Launch with DirectX11 » dans le menu de lancement de " +
        "Steam, ou si tu as mis -rdevice dans les options de lancement du " +
        "jeu, ce choix passe avant ce réglage.";
    /// <summary>
    /// Outcomes of a renderer change: switched on, switched back, and already set that way.
    /// </summary>
    public const string GraphicsDx12On =
        "DirectX 12 est activé. Lance le jeu par Jouer : le lanceur surveille " +
        "le démarrage.";
    public const string GraphicsDx11Back = "C'est fait : le jeu repart en DirectX 11.";
    public const string GraphicsAlreadyThat = "Le jeu est déjà réglé ainsi.";
    public const string GraphicsRendererGameRunning =
        "American Truck Simulator est ouvert. Ferme le jeu, puis réessaie : " +
        "il réécrit config.cfg en quittant.";
    public const string GraphicsConfigMissing =
        "Le fichier config.cfg n'existe pas encore. Lance le jeu une fois, " +
        "quitte-le, puis reviens ici.";
    /// <summary>
    /// GraphicsOpenGlNote covers a game set to neither choice offered here.
    /// </summary>
    public const string GraphicsOpenGlNote =
        "Ton jeu est réglé sur OpenGL. Choisis DirectX 11 ou DirectX 12 pour " +
        "revenir à DirectX.";
    /// <summary>
    /// GraphicsSnowyMoonDx12 and UpscalingCheckDx12 both say the same tool runs only on the older
    /// renderer, and UpscalingCheckFix offers the switch back.
    /// </summary>
    public const string GraphicsSnowyMoonDx12 =
        "Snowy Moon est installé dans ton jeu : il ne marche qu'en DirectX 11. " +
        "En DirectX 12, il sera ignoré ou fera planter le jeu.";
    public const string RendererCheckTitle = "DirectX 12 expérimental";
    public const string RendererCheckDx12 =
        "Le jeu est réglé en DirectX 12, que SCS ne supporte pas encore. Si " +
        "quelque chose cloche, reviens à DirectX 11.";
    /// <summary>
    /// The rollback title with a pair of choices: go back or keep.
    /// </summary>
    public const string GraphicsRollbackTitle = "DirectX 12 n'a pas marché";
    public const string GraphicsRollbackRestore = "Revenir à DirectX 11";
    public const string GraphicsRollbackKeep = "Garder DirectX 12";
    public const string GraphicsMeasureLabel = "MESURER MES IMAGES PAR SECONDE";
    public const string GraphicsMeasureLead =
        "Un test avant / après : mesure une minute de route en DirectX 11, " +
        "puis la même route en DirectX 12 (ou avec AFMF, Smooth Motion…), et " +
        "compare.";
    /// <summary>
    /// The button states 60 seconds and GraphicsMeasureLead speaks of one minute; the two figures
    /// are written out separately.
    /// </summary>
    public const string GraphicsMeasureButton = "Mesurer 60 secondes";
    public const string GraphicsMeasureCancel = "Arrêter";
    /// <summary>
    /// States that results stay on this PC and that the measuring tool runs as a separate program
    /// that does not touch the game.
    /// </summary>
    public const string GraphicsMeasurePrivacy =
        "Les résultats restent sur ce PC, dans le dossier du lanceur. Rien " +
        "n'est envoyé nulle part. La mesure se fait avec PresentMon (Intel, " +
        "licence MIT), un programme séparé qui lit les temps d'image que " +
        "Windows voit passer : il ne touche pas au jeu.";
    /// <summary>
    /// Names the game's process file literally; the measure follows that process.
    /// </summary>
    public const string GraphicsMeasureNeedsGame =
        "Lance d'abord le jeu et prends la route : la mesure suit amtrucks.exe.";
    /// <summary>
    /// GraphicsMeasureNoFrames, GraphicsMeasureCancelled, GraphicsMeasureToolBroken and
    /// GraphicsMeasureElevationRefused are the four ways a measure ends without results.
    /// </summary>
    public const string GraphicsMeasureNoFrames =
        "Aucune image du jeu n'a été vue pendant la mesure. Le jeu était-il " +
        "au premier plan, en train de rouler ? Réessaie.";
    public const string GraphicsMeasureCancelled = "Mesure arrêtée.";
    public const string GraphicsMeasureToolBroken =
        "Le programme de mesure du lanceur est abîmé ou a été modifié : la " +
        "mesure n'a pas été lancée. Réinstalle le lanceur.";
    public const string GraphicsMeasureElevationRefused =
        "Windows n'a pas donné les droits d'administrateur : la mesure n'a " +
        "pas été lancée.";
    /// <summary>
    /// Windows event tracing is limited to administrators and one group. The two ways out each have
    /// a label and a note, and GraphicsRightsGroupDone with GraphicsRightsGroupFailed are the
    /// outcomes of the group route.
    /// </summary>
    public const string GraphicsRightsTitle = "Il faut un droit de Windows pour mesurer";
    public const string GraphicsRightsText =
        "Pour voir passer les images du jeu, PresentMon utilise le suivi " +
        "d'événements de Windows. Windows le réserve aux administrateurs et " +
        "aux membres du groupe « Utilisateurs du journal de performances ». " +
        "Ton compte n'a ni l'un ni l'autre pour l'instant. Deux façons de " +
        "faire :";
    public const string GraphicsRightsElevate = "Mesurer en administrateur";
    public const string GraphicsRightsElevateNote =
        "Windows te demande la permission à chaque mesure ; seul le programme " +
        "de mesure reçoit les droits, pas le lanceur.";
    public const string GraphicsRightsGroup = "M'ajouter au groupe, une fois pour toutes";
    public const string GraphicsRightsGroupNote =
        "Windows te demande la permission une seule fois ; ferme ensuite ta " +
        "session Windows et rouvre-la. Après, plus besoin des droits " +
        "d'administrateur pour mesurer.";
    /// <summary>
    /// The group only applies after the Windows session is closed and opened again, which is why
    /// both the note and the done text ask for that.
    /// </summary>
    public const string GraphicsRightsGroupDone =
        "C'est fait. Ferme ta session Windows et rouvre-la, puis mesure : " +
        "Windows applique le groupe à la prochaine ouverture de session.";
    public const string GraphicsRightsGroupFailed =
        "L'ajout au groupe n'a pas marché (permission refusée ou compte géré " +
        "par ton employeur). Tu peux toujours mesurer en administrateur.";
    public const string GraphicsResultsLabel = "TES RÉSULTATS";
    public const string GraphicsNoResults =
        "Pas encore de mesure. Fais-en une en DirectX 11 et une en DirectX 12 " +
        "pour les comparer.";
    /// <summary>
    /// GraphicsOnePercentLowHint defines its figure as the average of the slowest frames, and
    /// GraphicsP99Hint says 99 % of frames arrive faster than the p99 value, where lower is better.
    /// </summary>
    public const string GraphicsAverageFps = "Images par seconde (moyenne)";
    public const string GraphicsOnePercentLow = "1 % bas";
    public const string GraphicsP99 = "Temps d'image p99";
    public const string GraphicsOnePercentLowHint =
        "La moyenne des images les plus lentes : ce sont les saccades que " +
        "tu sens.";
    public const string GraphicsP99Hint =
        "99 % des images arrivent plus vite que ça. Plus c'est bas, mieux " +
        "c'est.";
    /// <summary>
    /// GraphicsDifference heads the gap between two runs; GraphicsMissingRun stands where one of
    /// the two runs is absent.
    /// </summary>
    public const string GraphicsDifference = "ÉCART";
    public const string GraphicsMissingRun = "Pas encore mesuré";
    public const string PluginTitle = "Logbook (plugin de télémétrie)";
    public const string PluginInstall = "Installer";
    public const string PluginRemove = "Retirer";
    public const string PluginUpdate = "Mettre à jour";
    public const string PluginNeedsGame = "Installe d'abord le jeu : le plugin se place dans son dossier.";
    /// <summary>
    /// States that the plugin is optional and that the Workshop mods read nothing; PluginOutdated
    /// is for a newer plugin shipped with the launcher.
    /// </summary>
    public const string PluginAbsent =
        "Facultatif. Un petit fichier du SDK officiel de SCS que le jeu " +
        "charge lui-même : c'est lui qui lit tes trajets. Les mods du " +
        "Workshop, eux, ne lisent rien.";
    public const string PluginOutdated = "Une version plus récente du plugin vient avec ce lanceur.";
    /// <summary>
    /// Warns that the game shows a « SDK » notice at the next start and that clicking OK is
    /// expected.
    /// </summary>
    public const string PluginInstalledNote =
        "Plugin installé. Au prochain démarrage, le jeu affiche un " +
        "avertissement « SDK » : c'est normal, clique OK.";
    public const string PluginRemovedNote = "Plugin retiré du dossier du jeu. Ton Logbook reste sur ce PC.";
    public const string PluginLocked = "Le fichier est utilisé. Ferme le jeu, puis réessaie.";
    /// <summary>
    /// SaveFormatReads, SaveFormatOk and SaveFormatOff repeat the same sentence about what the
    /// logbook reads from a save, word for word; a change to that list has to be made in all three.
    /// </summary>
    public const string SaveFormatTitle = "Compte en banque réel (sauvegardes lisibles)";
    public const string SaveFormatEnable = "Activer";
    public const string SaveFormatReads =
        "Le Logbook lit alors dans ta sauvegarde, sans jamais rien y écrire : " +
        "ton solde, tes prêts (ce qui reste, le montant emprunté, le taux, la " +
        "durée), le nombre de tes camions et de tes remorques, tes garages et " +
        "tes chauffeurs engagés (leur ville, ce qu'ils rapportent, leur " +
        "salaire, l'entretien et le carburant). Tout reste sur ce PC.";
    public const string SaveFormatOk =
        "Le jeu écrit ses sauvegardes en texte. Le Logbook lit alors dans ta " +
        "sauvegarde, sans jamais rien y écrire : ton solde, tes prêts (ce qui " +
        "reste, le montant emprunté, le taux, la durée), le nombre de tes " +
        "camions et de tes remorques, tes garages et tes chauffeurs engagés " +
        "(leur ville, ce qu'ils rapportent, leur salaire, l'entretien et le " +
        "carburant). Tout reste sur ce PC.";
    /// <summary>
    /// Names the config key and value that switch saves to text, and the cost: automatic saves
    /// become a little slower.
    /// </summary>
    public const string SaveFormatOff =
        "Facultatif. Pour ton vrai solde, ton bilan, tes prêts et tes " +
        "chauffeurs, le jeu doit écrire ses sauvegardes en texte " +
        "(g_save_format 2) : les sauvegardes automatiques deviennent un peu " +
        "plus lentes. Le Logbook lit alors dans ta sauvegarde, sans jamais " +
        "rien y écrire : ton solde, tes prêts (ce qui reste, le montant " +
        "emprunté, le taux, la durée), le nombre de tes camions et de tes " +
        "remorques, tes garages et tes chauffeurs engagés (leur ville, ce " +
        "qu'ils rapportent, leur salaire, l'entretien et le carburant). Tout " +
        "reste sur ce PC.";
    /// <summary>
    /// Says the figures appear only after the next in-game save, since they are read from the save.
    /// </summary>
    public const string SaveFormatFixed =
        "config.cfg corrigé : ton solde, ton bilan, tes prêts et tes " +
        "chauffeurs apparaîtront après ta prochaine sauvegarde dans le jeu.";
    public const string MoveTollgate = "Péage";
    public const string MoveCancelled = "Contrat annulé (pénalité)";
    /// <summary>
    /// Same rule as DutyMenuCountsRule: menu and pause count as rest only while parked with the
    /// engine off.
    /// </summary>
    public const string PauseMenuRule =
        "Le menu et la pause du jeu ne comptent jamais comme de la conduite : " +
        "stationné moteur coupé, ils comptent dans ta pause.";
    /// <summary>
    /// Journal states in order of what blocks data: game not running, plugin missing, no contract,
    /// no data for this account, and game paused.
    /// </summary>
    public const string JournalNoGame = "Le jeu n'est pas lancé.";
    public const string JournalNoPlugin = "Le plugin n'est pas installé : le Logbook attend ses premières données.";
    public const string JournalIdle = "En attente d'un contrat.";
    public const string JournalNoDataYet = "Pas encore de données : le plugin n'a rien rapporté pour ce compte.";
    public const string JournalPaused = "Jeu en pause.";
    /// <summary>
    /// JournalSample, LeaderboardSample and OverlaySample start in capitals and say the data is not
    /// the player's, so sample data is never read as real.
    /// </summary>
    public const string JournalSample = "DONNÉES D'EXEMPLE — rien ici ne vient de ton jeu";
    public const string JournalErased = "Logbook effacé de ce PC.";
    public const string TripUnknownRoute = "Trajet (départ inconnu)";
    private const string PatrolOffence = "speeding";
    private const string CameraOffence = "speeding_camera";
    public const string SuspendedBanner = "PERMIS SUSPENDU";
    public const string SuspendedLine = "Vous roulez illégalement";
    /// <summary>
    /// Sharing states: off, needs Steam sign-in, no server for this community, and on.
    /// </summary>
    public const string ShareOff = "Partage désactivé : tout reste sur ce PC.";
    public const string ShareNeedsSignIn =
        "Connecte-toi d'abord avec Steam : le partage a besoin de savoir que " +
        "c'est bien toi.";
    public const string ShareNoServer = "Ta communauté n'a pas encore de serveur pour le Logbook.";
    public const string ShareOn = "Partage activé : tes livraisons vont au serveur de la communauté.";
    public const string LeaderboardEmpty =
        "Personne au classement pour l'instant. La première livraison " +
        "partagée ouvre le bal.";
    public const string LeaderboardSample = "CLASSEMENT D'EXEMPLE — noms et chiffres inventés";
    /// <summary>
    /// Explains why there is no fuel gauge: the game gives litres left but not tank size.
    /// </summary>
    public const string FuelNoGauge =
        "Pas de jauge : le jeu ne donne pas la vraie taille de ton réservoir, " +
        "seulement les litres qui restent.";
    public const string DiscordTitle = "Rejoins la Halte Nord sur Discord";
    public const string DiscordDefaultText =
        "Convois, entraide, annonces et la communauté gaming québécoise " +
        "(16 ans et plus).";
    public const string DiscordJoin = "Rejoindre le Discord";
    /// <summary>
    /// Contact and link labels; StreamersUnsigned says the list comes from the community site.
    /// </summary>
    public const string OfficialSite = "Site officiel";
    public const string ContactOnDiscord = "Écris-nous sur Discord";
    public const string ContactAdmins = "Écris à un administrateur";
    public const string StreamersSignUp = "Inscris-toi sur le site";
    public const string StreamersUnsigned = "Liste fournie par le site de la communauté.";
    /// <summary>
    /// LockedFpsFixed names the config key and the value 0 literally and says it takes effect at
    /// the next game start.
    /// </summary>
    public const string LockedFpsTitle = "Images par seconde verrouillées";
    public const string LockedFpsOk =
        "Le jeu n'est pas verrouillé à un nombre d'images par seconde : les " +
        "autres camions du dorlavan roulent en douceur.";
    public const string LockedFpsFixed =
        "Images par seconde déverrouillées (t_locked_fps à 0) : ça prend effet " +
        "au prochain lancement du jeu.";
    /// <summary>
    /// ModOrderNotRead and ModOrderHelpIntro both state that the launcher never touches the
    /// player's profile; the order is read from the game log once the game closes.
    /// </summary>
    public const string ModOrderTitle = "Ordre des mods";
    public const string ModOrderFix = "Comment corriger";
    public const string ModOrderNotRead =
        "Vérifié après ta prochaine partie : le lanceur lit l'ordre des mods " +
        "dans le journal du jeu, une fois le jeu fermé. Il ne touche jamais à " +
        "ton profil.";
    public const string ModOrderNoticeTitle = "Ordre des mods à corriger";
    public const string ModOrderHelpTitle = "Corriger l'ordre des mods";
    public const string ModOrderHelpIntro =
        "Le lanceur ne touche jamais à ton profil : c'est toi qui corriges, " +
        "dans le jeu. Ça prend une minute, et chaque profil a sa propre " +
        "liste de mods.";
    public const string ModOrderHelpFound = "Ce que le lanceur a vu dans ta dernière partie";
    public const string ModOrderHelpStepsTitle = "Dans le jeu";
    /// <summary>
    /// Defines the order as top to bottom of the active mods list, so the help lists mods in that
    /// direction.
    /// </summary>
    public const string ModOrderHelpWantedTitle = "L'ordre voulu, du haut vers le bas de la liste des mods actifs";
    public const string ModOrderHelpClose = "Fermer";
    public const string ModUpdateTitle = "Mise à jour disponible";
    public const string ModUpdateWorkingTitle = "Mise à jour en cours";
    public const string ModUpdateDoneTitle = "À jour";
    /// <summary>
    /// UpdateFailed prefixes this title to launcher-update failures, so rewording it also changes
    /// those messages.
    /// </summary>
    public const string ModUpdateFailedTitle = "La mise à jour n'a pas marché";
    public const string ModUpdateInstall = "Installer";
    public const string ModUpdateRetry = "Réessayer";
    /// <summary>
    /// Notice titles and lines for a mod update; ModUpdateNoticeGameRunning asks for the game to be
    /// closed before installing.
    /// </summary>
    public const string ModUpdateNoticeTitle = "Mise à jour des mods Overdrive disponible";
    public const string ModUpdateNoticeLine = "Dans ton Logbook : clique ici pour l'installer";
    public const string ModUpdateNoticeRetry = "Dans ton Logbook : clique ici pour réessayer";
    public const string ModUpdateNoticeGameRunning = "Ferme le jeu, puis installe-la dans ton Logbook";
    public const string ModUpdateNoticeWorkingTitle = "Mise à jour du mod en cours";
    /// <summary>
    /// Progress lines: ModUpdateRebuilding rebuilds from the local copy without downloading, and
    /// ModUpdateVerified and ModUpdateVerifiedFiles are the singular and plural forms of a passed
    /// check.
    /// </summary>
    public const string ModUpdateVerifying = "Installation et vérification du fichier…";
    public const string ModUpdateRebuilding = "On refait le mod à partir de ta copie (aucun téléchargement)…";
    public const string ModUpdateVerified = "Fichier vérifié : c'est exactement celui du dorlavan.";
    public const string ModUpdateVerifiedFiles = "Fichiers vérifiés : ce sont exactement ceux du dorlavan.";
    public const string ModUpdateBusy = "Une installation de ce mod est déjà en cours.";
    public const string MusicMute = "Couper la musique";
    public const string MusicUnmute = "Remettre la musique";
    /// <summary>
    /// Gives both reasons music may be unavailable: no audio output, or a file Windows cannot play.
    /// </summary>
    public const string MusicUnavailable = "Musique indisponible sur ce PC (aucune sortie audio, ou Windows ne lit pas le fichier)";
    /// <summary>
    /// States when music plays, lowers and stops, and returns, and that the top button mutes it
    /// while the bar sets volume.
    /// </summary>
    public const string MusicSettingsNote =
        "La musique du lanceur : nos chansons au complet, dans un ordre au " +
        "hasard. Elle joue quand la fenêtre du lanceur est ouverte, baisse et " +
        "s'arrête quand le jeu roule, puis revient quand tu le fermes. Le " +
        "bouton en haut la coupe, la barre règle son volume.";
    public const string NotesOpen = "Lire les notes complètes";
    public const string NotesLoading = "Chargement des notes…";
    /// <summary>
    /// The search hint gives two example terms in brackets.
    /// </summary>
    public const string NotesSearchHint = "Chercher dans les notes (ex. W900, M11)";
    public const string NotesNoMatch = "Aucun résultat";
    public const string NotesOffline =
        "Impossible de télécharger les notes : le site de la communauté ne " +
        "répond pas. Vérifie ta connexion Internet, puis réessaie.";
    /// <summary>
    /// NotesTampered and PosterTampered give the same cause, a different size or SHA-256
    /// fingerprint, and the same advice; NotesOffline with PosterOffline and NotesNoManifest with
    /// PosterNoManifest are likewise matched pairs.
    /// </summary>
    public const string NotesTampered =
        "Les notes reçues ne sont pas celles que la communauté a publiées " +
        "(taille ou empreinte SHA-256 différente) : elles n'ont pas été " +
        "affichées. Réessaie plus tard; si ça continue, avise un administrateur.";
    public const string NotesNoManifest = "Les notes ne sont pas disponibles : le manifeste de la communauté n'est pas chargé.";
    public const string OptionalModsTitle = "Mods facultatifs";
    /// <summary>
    /// Says optional mods are there because of the player's role, and OptionalModsTickNote that the
    /// launcher does not tick them in the game's mod manager.
    /// </summary>
    public const string OptionalModsLead =
        "Réservés à ton rôle sur le Discord : ils sont là parce que tu as " +
        "l'accès.";
    public const string OptionalModsTickNote =
        "Après le téléchargement, ouvre le gestionnaire de mods du jeu et " +
        "coche-le pour l'activer. Le lanceur ne l'active pas à ta place.";
    public const string OptionalModDownload = "Télécharger";
    public const string OptionalModReplace = "Mettre à jour";
    public const string OptionalModInstalled = "Installé et vérifié. Coche-le dans le gestionnaire de mods du jeu.";
    /// <summary>
    /// OptionalModNoModFolder asks for one game launch, after which the mod folder exists.
    /// </summary>
    public const string OptionalModNoModFolder =
        "Ton dossier mod d'American Truck Simulator est introuvable : lance le " +
        "jeu une fois, puis reviens ici.";
    public const string OverlayNeedsLogbook = "Active ton Logbook dans le lanceur pour voir tes données ici.";
    public const string OverlayDriving = "En route";
    public const string OverlayCancelled = "annulé";
    public const string OverlayJournalNote =
        "Aujourd'hui, sur l'horloge de la semaine de la communauté. Les km " +
        "sont ceux de tes livraisons.";
    /// <summary>
    /// OverlayRewardsConsent and OverlayRewardsReached are the two reward states shown in the
    /// overlay: consent still needed, and today's reward open.
    /// </summary>
    public const string OverlayRewardsConsent = "Accepte les règles des récompenses dans le lanceur pour compter ton temps.";
    public const string OverlayRewardsReached = "C'est ouvert : ton bonbon t'attend dans le lanceur!";
    /// <summary>
    /// OverlaySpeedLabel and OverlayLimitLabel are upper case, like gauge captions; the other
    /// overlay labels are in sentence case.
    /// </summary>
    public const string OverlaySpeedLabel = "KM/H";
    public const string OverlayLimitLabel = "LIMITE";
    public const string OverlayCargoLabel = "Chargement";
    public const string OverlayDestinationLabel = "Destination";
    /// <summary>
    /// OverlayDistanceLabel and OverlayEtaLabel name their source in brackets: the GPS for
    /// distance, game time for the estimate.
    /// </summary>
    public const string OverlayDistanceLabel = "Distance (GPS)";
    public const string OverlayEtaLabel = "Temps estimé (heure du jeu)";
    public const string OverlayFuelLabel = "Carburant";
    public const string OverlayRangeLabel = "Autonomie";
    public const string OverlayDamageLabel = "Dommages";
    public const string OverlayTruckLabel = "Camion";
    public const string OverlayTrailerLabel = "Remorque";
    public const string OverlayCargoDamageLabel = "Cargaison";
    public const string OverlayDeliveriesLabel = "Livraisons";
    public const string OverlayDeliveredKmLabel = "Km livrés";
    public const string OverlayRevenueLabel = "Revenu";
    public const string OverlayChargesLabel = "Amendes et péages";
    public const string OverlayNoTripToday = "Pas encore de livraison aujourd'hui.";
    public const string OverlayPlayedLabel = "Temps à rouler aujourd'hui";
    public const string OverlaySample = "EXEMPLE — rien ne vient de ton jeu";
    /// <summary>
    /// Overlay settings labels: four sides, stay open, show the tab, hide from capture, opacity,
    /// shortcut and reset.
    /// </summary>
    public const string OverlaySettingsPanels = "Panneaux affichés";
    public const string OverlaySettingsSide = "Ils arrivent par";
    public const string OverlaySideRight = "La droite";
    public const string OverlaySideLeft = "La gauche";
    public const string OverlaySideTop = "Le haut";
    public const string OverlaySideBottom = "Le bas";
    public const string OverlayStayOpen = "Rester ouvert (sinon, ça se referme tout seul)";
    public const string OverlayShowTab = "Montrer la languette même fermé";
    public const string OverlayHideFromCapture = "Cacher de mon stream (OBS, Discord ne le voient pas)";
    public const string OverlayOpacity = "Opacité";
    public const string OverlayShortcut = "Touche pour ouvrir et fermer";
    public const string OverlayReset = "Remettre la disposition de base";
    public const string OverlayClose = "Fermer";
    /// <summary>
    /// Ctrl held gives the mouse, Ctrl with the player's key keeps it, a panel moves by its title,
    /// and the bottom-right corner resizes it.
    /// </summary>
    public const string OverlayHowTo =
        "Pour déplacer un panneau : garde Ctrl enfoncé (ou appuie sur " +
        "Ctrl + ta touche pour les garder en main), puis glisse-le par son " +
        "titre. Le coin en bas à droite change sa taille.";
    /// <summary>
    /// States that the overlay is a window over the game, seen in borderless windowed mode but not
    /// exclusive full screen.
    /// </summary>
    public const string OverlayDisplayNote =
        "L'overlay est une fenêtre par-dessus le jeu : rien n'entre dans le " +
        "jeu. Il se voit avec le jeu en plein écran fenêtré (sans bordure), " +
        "pas en plein écran exclusif.";
    public const string OverlayServerUnknown = "Serveur : —";
    public const string OverlayCompact = "Compact";
    public const string OverlayFull = "Logbook complet";
    /// <summary>
    /// Ctrl+Alt+Entrée is written into OverlayCompactHint, OverlayFullHint, OverlayLogbookKeys and
    /// OverlayNavNote; changing that shortcut means editing all four.
    /// </summary>
    public const string OverlayCompactHint = "Plier le Logbook en bandeau compact pour rouler (Ctrl+Alt+Entrée)";
    public const string OverlayFullHint = "Ouvrir le Logbook complet (Ctrl+Alt+Entrée)";
    public const string OverlaySettingsHint = "Réglages de l'overlay";
    public const string OverlayCloseHint = "Fermer";
    /// <summary>
    /// Lists keys joined by the « two spaces · two spaces » separator used elsewhere in this class.
    /// </summary>
    public const string OverlayLogbookKeys =
        "Ctrl enfoncé : la souris  ·  Ctrl+Alt+← → : les pages  ·  " +
        "Ctrl+Alt+↑ ↓ : défiler  ·  Ctrl+Alt+Page préc/suiv : le jour ou la " +
        "période  ·  Ctrl+Alt+Entrée : compact";
    /// <summary>
    /// States that the Ctrl+Alt keys are taken from the game only while the logbook is open.
    /// </summary>
    public const string OverlayNavNote =
        "Dans le Logbook ouvert : Ctrl+Alt + les flèches tournent les pages " +
        "et font défiler, Ctrl+Alt+Page préc/suiv change le jour ou la " +
        "période, Ctrl+Alt+Entrée le plie. Ces touches ne sont prises au jeu " +
        "que pendant que le Logbook est ouvert.";
    public const string OverlayCompanyNote =
        "Ta compagnie du dorlavan, comme le serveur de la communauté la connaît. " +
        "Pour la gérer, ouvre le Logbook du lanceur.";
    public const string OverlayNoOffence = "Dossier vierge : aucune infraction.";
    /// <summary>
    /// Says the permit has no points left and is suspended for a few days, and that the game still
    /// starts.
    /// </summary>
    public const string PermitSuspendedFallback =
        "Il ne te reste plus de points au permis du dorlavan : il est suspendu " +
        "pour quelques jours. Le jeu démarre quand même.";
    public const string PosterOpen = "Voir l'affiche du patch";
    public const string PosterLoading = "Chargement de l'affiche…";
    public const string PosterOffline =
        "Impossible de télécharger l'affiche : le site de la communauté ne " +
        "répond pas. Vérifie ta connexion Internet, puis réessaie.";
    public const string PosterTampered =
        "L'affiche reçue n'est pas celle que la communauté a publiée " +
        "(taille ou empreinte SHA-256 différente) : elle n'a pas été " +
        "affichée. Réessaie plus tard; si ça continue, avise un administrateur.";
    public const string PosterNoManifest = "L'affiche n'est pas disponible : le manifeste de la communauté n'est pas chargé.";
    public const string PosterUnreadable = "L'affiche n'a pas pu être lue.";
    /// <summary>
    /// ProfileAll and ProfileUnknown cover all profiles together and a profile that could not be
    /// identified.
    /// </summary>
    public const string ProfileAll = "Tous mes profils";
    public const string ProfileUnknown = "Profil non identifié";
    public const string ProfileIsMain = "Ton profil principal : le Logbook s'ouvre sur lui.";
    public const string ProfileMakeMain = "En faire mon profil principal";
    /// <summary>
    /// Lists what is per profile (figures, money, day pages) and what follows the player across
    /// profiles (permit, driving hours, company).
    /// </summary>
    public const string ProfileScopeNote =
        "Les chiffres, l'argent et les pages de journée sont ceux de ce " +
        "profil. Ton permis, tes heures de conduite et ta compagnie te suivent " +
        "dans tous tes profils.";
    public const string ProfileAllNote =
        "Tous tes profils ensemble. Choisis un profil pour voir seulement ses " +
        "chiffres.";
    private const string UnseenFr =
        "ta dernière partie du jeu a démarré avant le lanceur, alors elle ne " +
        "compte pas. Ferme le jeu et relance-le avec le bouton JOUER du " +
        "lanceur";
    private const string UnseenEn =
        "your last game run started before the launcher, so it does not count. " +
        "Close the game and start it with the launcher's PLAY button";
    public const string RankingNoCategory = "pas encore classé";
    public const string RankingYes = "Oui";
    public const string RankingNo = "Non";
    public const string RankingDownCancelled =
        "Rien n'a changé : tu restes dans ton classement.";
    /// <summary>
    /// States the rule that without an H-shifter the player stays ranked as synchronized whatever
    /// the box says.
    /// </summary>
    public const string RankingWarnNoHShifter =
        "Attention : la boîte non synchronisée est cochée, mais le jeu ne " +
        "voit pas de levier H. Sans levier H, tu restes classé en boîte " +
        "synchronisée.";
    public const string FreshStartKicker = "CLASSEMENTS";
    public const string FreshStartTitle =
        "As-tu gardé ta sauvegarde ou recommences-tu à zéro ?";
    /// <summary>
    /// Uses \n\n between paragraphs and \n with a « • » bullet for each choice, so the display has
    /// to keep line breaks for the two choices to read as a list.
    /// </summary>
    public const string FreshStartText =
        "Il y a deux classements séparés pour que chacun se compare à ses " +
        "pareils.\n\n" +
        "• Tu recommences à zéro : tu entres au classement vérifié. Tant que " +
        "tout ce qu'on mesure reste cohérent (la paie de chaque livraison, les " +
        "km roulés au compteur, le temps du jeu), tu y restes. Une " +
        "incohérence te place au classement non vérifié, avec la raison.\n" +
        "• Tu as gardé ta sauvegarde : tu es au classement non vérifié, " +
        "toujours le bienvenu.\n\n" +
        "On ne lit jamais ta sauvegarde : seulement ce que le lanceur mesure " +
        "pendant que tu joues. Seules tes propres livraisons comptent (jamais " +
        "celles de tes employés).";
    public const string FreshStartYes = "Je recommence à zéro";
    public const string FreshStartNo = "J'ai gardé ma sauvegarde";
    /// <summary>
    /// FreshStartSavedFresh and FreshStartSavedKept are the two saved answers; FreshStartFailed
    /// says the question comes back when the answer could not be sent.
    /// </summary>
    public const string FreshStartSavedFresh =
        "C'est noté : tu es au classement vérifié à partir de maintenant.";
    public const string FreshStartSavedKept =
        "C'est noté : tu es au classement non vérifié. Si tu recommences ta " +
        "carrière à zéro plus tard, demande au staff de te passer au vérifié.";
    public const string FreshStartFailed =
        "Ta réponse n'a pas pu être envoyée : la question reviendra.";
    public const string MainProfileChangeCancelled =
        "Rien n'a changé : ton profil principal reste le même.";
    public const string RankingFinesUnknown =
        "Amendes du jeu : état inconnu pour l'instant. Tu seras classé quand " +
        "le lanceur les verra activées pendant une partie.";
    /// <summary>
    /// Ranking filter labels: all categories, verified only, unverified only, and both boards.
    /// </summary>
    public const string RankingAllCategories = "Toutes les catégories";
    public const string RankingVerifiedOnly = "Vérifié";
    public const string RankingUnverifiedOnly = "Non vérifié";
    public const string RankingBothBoards = "Vérifiés et non vérifiés";
    public const string RankingBoardEmptyTitle = "PERSONNE DANS CE CLASSEMENT CETTE SEMAINE";
    /// <summary>
    /// Reward wording comes as a base and a Halloween pair for title, kicker and open button
    /// (RewardsTitle, RewardsKicker, CandyOpen).
    /// </summary>
    public const string RewardsButton = "Récompenses";
    public const string RewardsTitleBase = "TON BONBON DU JOUR";
    public const string RewardsTitleHalloween = "TON CADEAU D'HALLOWEEN";
    public const string RewardsKickerBase = "RÉCOMPENSES  ·  CHAQUE JOUR";
    public const string RewardsKickerHalloween = "HALLOWEEN  ·  UN CADEAU PAR JOUR";
    /// <summary>
    /// Reward states: closed on the server, sign-in needed, and server not answering, which
    /// promises the player's time resumes.
    /// </summary>
    public const string RewardsClosed = "Les récompenses ne sont pas encore ouvertes sur le serveur. Reviens bientôt!";
    public const string RewardsSignIn = "Connecte-toi à la communauté pour jouer aux récompenses.";
    public const string RewardsOffline = "Le serveur de la communauté ne répond pas pour l'instant. Ton temps reprend dès qu'il revient.";
    public const string RewardsConsentTitle = "AVANT DE COMMENCER";
    /// <summary>
    /// Paragraphs are separated by \n. The text states retention and timing figures in full (once a
    /// minute, 48 hours, 90 days, 60 days, 24 h); they are literal here, and
    /// RewardsNeedsLauncherUpdate covers a server text newer than this one.
    /// </summary>
    public const string RewardsConsentText =
        "Pour les récompenses, le lanceur envoie au serveur de la communauté, " +
        "une fois par minute pendant que tu joues : ton temps à rouler " +
        "(camion en mouvement, jeu pas en pause), le compteur de kilomètres " +
        "et l'heure du jeu (pour vérifier que c'est du vrai temps), et une " +
        "marque de ce PC. Cette marque n'est pas anonyme : c'est un " +
        "pseudonyme fixe calculé à partir de l'identifiant de Windows (une " +
        "seule victoire par PC et par jour).\n" +
        "Il envoie aussi si les amendes du jeu sont activées dans le profil " +
        "que tu joues, et depuis quand. Pourquoi : les récompenses comptent " +
        "seulement avec les amendes du jeu activées, à partir de 48 heures " +
        "après que tu les actives et que le serveur le voit ; coupées, elles " +
        "arrêtent de compter tout de suite. Le serveur garde cet état (et le " +
        "moment où il l'a vu changer) tant que tu gardes ton accord. Rien " +
        "d'autre : ni ta position, ni le nom ou les autres réglages de ton " +
        "profil, ni tes sauvegardes.\n" +
        "Pour savoir que tu roules sur le serveur Overdrive, le serveur " +
        "compare ton nom Steam à la liste des joueurs du serveur.\n" +
        "Il faut lier ton compte Discord (la Halte Nord) : le bot vérifie " +
        "chaque heure que tu as encore le rôle American Truck. Les comptes " +
        "Overdrive liés à un même Discord sont gardés 90 jours après le lien " +
        "(contre les faux comptes).\n" +
        "On garde : ton temps de jeu par jour 60 jours; tes tirages (avec ton " +
        "compte Steam et la marque du PC) 60 jours pour un tirage perdu, plus " +
        "longtemps pour un gain (pour te remettre ta clé et vérifier les " +
        "abus). Chaque gain peut être vérifié par le staff pendant 24 h (ou " +
        "jusqu'à ce qu'il l'approuve) avant que la clé te soit remise.\n" +
        "Si tu gagnes, c'est public : ton nom public et ton code de joueur " +
        "restent dans le registre des tirages, et ton nom et le jeu gagné " +
        "sont annoncés sur Discord (jamais la clé).\n" +
        "Tu peux retirer ton accord quand tu veux (ton temps de jeu est " +
        "effacé), ou effacer toutes tes données (un gain pas encore réclamé " +
        "est alors annulé).";
    /// <summary>
    /// The eligibility checkbox states age, country and having read the rules and odds in one
    /// sentence.
    /// </summary>
    public const string RewardsEligibility = "J'ai 16 ans ou plus et j'habite au Canada. J'ai lu les règles et les chances.";
    public const string RewardsRulesLink = "Lire les règles et les chances";
    /// <summary>
    /// The only constant here whose whole value is a link rather than wording; RewardsRulesLink is
    /// its label.
    /// </summary>
    public const string RewardsRulesUrl = "https://convoy-community.example/recompenses/";
    public const string RewardsConsentAccept = "J'ACCEPTE";
    public const string RewardsConsentWithdraw = "Retirer mon accord";
    public const string RewardsConsentWithdrawn = "Accord retiré : ton temps de jeu est effacé du serveur.";
    public const string RewardsNeedsLauncherUpdate =
        "Mets à jour le lanceur pour continuer les récompenses : le serveur " +
        "a un nouveau texte des récompenses, la nouvelle version du lanceur " +
        "te le montre avant que tu acceptes.";
    public const string CandyOpen = "OUVRIR MON BONBON";
    public const string CandyOpenHalloween = "OUVRIR MON CADEAU";
    /// <summary>
    /// CandyLocked, CandyOpened and CaviarTried are the states around the daily open and try;
    /// RewardsYesterday says yesterday's reward opens first.
    /// </summary>
    public const string CandyLocked = "Encore un peu de route avant de l'ouvrir.";
    public const string CandyOpened = "Déjà ouvert aujourd'hui. Reviens demain!";
    public const string CaviarTry = "TENTER LE CAVIAR";
    public const string CaviarTried = "Ton essai d'aujourd'hui est fait. Reviens demain!";
    public const string RewardsYesterday = "Le bonbon d'hier t'attend encore : il s'ouvre en premier.";
    public const string PrizeShow = "VOIR MA CLÉ";
    public const string PrizeCopy = "Copier la clé";
    public const string PrizeHide = "Cacher";
    /// <summary>
    /// Gives a 60-second clipboard clear and the Steam menu path to activate the key.
    /// </summary>
    public const string PrizeCopied = "Clé copiée (effacée du presse-papiers dans 60 secondes). Active-la dans Steam : Jeux › Activer un produit.";
    public const string PrizeNote = "Cette clé n'est montrée qu'à toi. Garde-la pour toi : le lanceur ne la garde pas sur ton PC.";
    /// <summary>
    /// PrizeVoid says a voided prize goes back to the draw.
    /// </summary>
    public const string PrizeVoid = "Ce gain a été annulé après vérification (les règles n'étaient pas respectées). La clé retourne au tirage.";
    public const string PrizeQuestionTitle = "UNE PETITE QUESTION D'ABORD";
    /// <summary>
    /// The skill question is required before the key is given; PrizeWrongAnswer states that the
    /// question changes after 3 tries.
    /// </summary>
    public const string PrizeQuestionNote = "Comme dans tout concours au Canada, réponds à cette question d'habileté pour recevoir ta clé.";
    public const string PrizeAnswerButton = "VALIDER";
    public const string PrizeWrongAnswer = "Pas la bonne réponse. Réessaie (après 3 essais, la question change).";
    public const string DiscordLinkButton = "Lier mon compte Overdrive";
    /// <summary>
    /// DiscordCodeSteps writes 🎭rôles (the channel icon then the channel name) and 🔗 before the
    /// button label, matching DiscordRolesChannelIcon, DiscordRolesChannel and
    /// DiscordLinkButtonIcon by copy, not by reference.
    /// </summary>
    public const string DiscordRolesChannel = "rôles";
    public const string DiscordRolesChannelIcon = "🎭";
    public const string DiscordLinkButtonIcon = "🔗";
    public const string DiscordNeeded = "Lie ton compte Discord (la Halte Nord, rôle American Truck) pour pouvoir gagner.";
    public const string DiscordRoleNeeded = "Ton Discord est lié, mais le rôle American Truck manque. Prends-le dans #rôles de la Halte Nord.";
    public const string DiscordOk = "Discord lié, rôle American Truck : tout est beau.";
    public const string DiscordLink = "LIER MON DISCORD";
    public const string DiscordUnlink = "Délier";
    /// <summary>
    /// Numbered steps separated by \n; step 1 quotes the value of DiscordCopyCode and step 2 the
    /// value of DiscordLinkButton, and a last line in brackets gives /lier as the other way.
    /// </summary>
    public const string DiscordCodeSteps =
        "1. Clique sur « Copier le code ».\n" +
        "2. Dans la Halte Nord, salon 🎭rôles, clique sur « 🔗 Lier mon compte Overdrive » et colle le code.\n" +
        "(Ou tape /lier et colle le code dans la case.)";
    public const string DiscordCodeStaleHint = "Discord dit « commande obsolète » ? Fais Ctrl+R dans Discord, puis recommence.";
    public const string DiscordCopyCode = "Copier le code";
    public const string DiscordCodeCopied = "Code copié : colle-le dans la Halte Nord (bouton « Lier mon compte Overdrive » ou /lier).";
    /// <summary>
    /// Describes how each draw can be checked: tomorrow's fingerprint is published ahead, its key
    /// is revealed the next day, and all are chained in a public register.
    /// </summary>
    public const string RewardsVerifiable = "Chaque tirage est vérifiable : l'empreinte du tirage de demain est publiée d'avance, sa clé est dévoilée le lendemain, et tout est enchaîné dans un registre public.";
    public const string PermitResetNotice = "Nouveau départ : ton permis repart à neuf avec le serveur de la communauté.";
    /// <summary>
    /// CommunityUnreachable and CommunitySignInFallback both say the logbook or the sign-in carries
    /// on locally while the community server is away.
    /// </summary>
    public const string CommunityUnreachable = "Le serveur de la communauté ne répond pas pour l'instant. Ton Logbook continue sur ce PC.";
    public const string CommunityNeedsSignIn = "Reconnecte-toi avec Steam pour retrouver la communauté (classement, compagnie).";
    public const string CommunityBusy = "Le serveur de la communauté est occupé : réessaie dans une minute.";
    /// <summary>The community page's message before any action has run: nothing to report.</summary>
    public const string Idle = "";
    public const string CommunitySignInFallback =
        "Le serveur de la communauté ne répond pas : tu es connecté sur ce PC " +
        "seulement. Reconnecte-toi plus tard pour la communauté.";
    public const string CompanySoonTitle = "CRÉE TA COMPAGNIE";
    /// <summary>
    /// CompanyNoServer is the wording when no community server exists for companies.
    /// </summary>
    public const string CompanyNoServer =
        "Les compagnies arrivent avec le serveur de la communauté : bientôt " +
        "dans ton Logbook.";
    public const string CompanyLeft = "Tu as quitté la compagnie.";
    public const string CompanyDisbanded = "Compagnie dissoute.";
    public const string CompanyInvitationCancelled = "Invitation annulée.";
    public const string CompanyJoined = "Bienvenue dans la compagnie!";
    public const string CompanyDeclined = "Invitation refusée.";
    /// <summary>
    /// Several drivers share the name typed, so the player has to pick one.
    /// </summary>
    public const string CompanyChooseCandidate =
        "Plusieurs camionneurs portent ce nom : choisis le bon.";
    public const string CompanySeatFree = "PLACE LIBRE";
    /// <summary>
    /// CompanyConfirmDisband and CompanyConfirmLeave are confirmation questions ending in « ? ».
    /// </summary>
    public const string CompanyConfirmDisband =
        "Dissoudre la compagnie? Tes camionneurs seront libres de nouveau.";
    public const string CompanyConfirmLeave = "Quitter la compagnie?";
    /// <summary>
    /// The default successor is the earliest arrival; when the manager is alone, leaving disbands
    /// the company, which CompanyStepDownAloneConfirm states in its label.
    /// </summary>
    public const string CompanyStepDownPick =
        "Qui prend la direction? Par défaut, celui qui est arrivé le premier.";
    public const string CompanyStepDownAlone =
        "Tu es seul dans la compagnie : la quitter la dissout.";
    public const string CompanyStepDownAloneConfirm = "Oui, quitter et dissoudre";
    /// <summary>
    /// States that a manager who loses the role stays on as a driver.
    /// </summary>
    public const string CompanyClaimNotice =
        "Ton patron ne s'est pas connecté depuis longtemps. Tu peux reprendre " +
        "la direction : il restera dans la compagnie comme camionneur.";
    public const string CompanyClaimed = "C'est toi le patron maintenant!";
    public const string CompanyListInactive = "INACTIVE";
    public const string CompanyMemberInactive = "INACTIF";
    /// <summary>
    /// Tells a manager to hand over or leave before accepting an invitation.
    /// </summary>
    public const string CompanyInvitationManagerNote =
        "Tu diriges ta compagnie : cède la direction ou quitte ton poste " +
        "avant d'accepter.";
    /// <summary>
    /// The wording for an action the community server does not know yet.
    /// </summary>
    public const string CommunityActionNotYet =
        "Le serveur de la communauté ne connaît pas encore ce geste : réessaie " +
        "après sa prochaine mise à jour.";
    public const string CompanyRequestSent =
        "Demande envoyée. Le patron de la compagnie va te répondre ici.";
    public const string CompanyRequestCancelled = "Demande retirée.";
    public const string CompanyNoRequests =
        "Aucune demande pour l'instant. Les autres camionneurs peuvent " +
        "demander à rejoindre la tienne.";
    public const string CompanyComplete =
        "La compagnie est complète : retire un camionneur ou annule une " +
        "invitation pour faire de la place.";
    /// <summary>
    /// Upper-case list badges: full, inactive, request sent and invited.
    /// </summary>
    public const string CompanyListFull = "PLEINE";
    public const string CompanyListRequested = "DEMANDE ENVOYÉE";
    public const string CompanyListInvited = "T'A INVITÉ";
    public const string EraseServerTitle = "Effacer mes données du serveur";
    /// <summary>
    /// EraseServerLead lists what goes at once; the kept items below each end with « ; » and the
    /// last with a period, so they read as one sentence after EraseServerKeptTitle and must keep
    /// that order.
    /// </summary>
    public const string EraseServerLead =
        "Tes trajets, tes infractions, tes semaines, ta place dans une " +
        "compagnie (et ta compagnie, si c'est toi qui la diriges) et toutes " +
        "tes connexions sont effacés tout de suite.";
    public const string EraseServerKeptTitle = "Ce qui reste :";
    public const string EraseServerKeptSteamId =
        "ton identifiant Steam, sans nom, pour qu'un bannissement ou une " +
        "sanction du staff sur les classements ne s'efface pas avec le reste;";
    public const string EraseServerKeptRewardPc =
        "si tu as gagné un tirage et vu ta clé, la marque de ce PC et le jour " +
        "du gain, sans ton compte, jusqu'à quelques minutes après minuit " +
        "(heure du Québec) ce jour-là;";
    public const string EraseServerKeptAudit =
        "la trace des gestes des modérateurs qui te concernent;";
    public const string EraseServerKeptBackups =
        "les copies de sauvegarde chiffrées des derniers jours, qui " +
        "s'effacent d'elles-mêmes au plus tard dans 30 jours.";
    /// <summary>
    /// Says the player can sign in again and link Discord at once, starting from zero.
    /// </summary>
    public const string EraseServerAfter =
        "Tu peux te reconnecter avec Steam et relier ton Discord tout de suite : " +
        "tu repars de zéro, comme un nouveau joueur. Si ça bloque, ferme le " +
        "lanceur et rouvre-le.";
    /// <summary>
    /// EraseServerDone says the local logbook stays on this PC.
    /// </summary>
    public const string EraseServerDone = "Tes données ont été effacées du serveur de la communauté. Ton Logbook reste sur ce PC.";
    public const string EraseServerConfirm = "Effacer mes données du serveur";
    public const string SharingPromptKicker = "TON COMPTE STEAM";
    /// <summary>
    /// SharingPromptTitle, ConsentUpgradeTitle and the driving consent each ask one question with
    /// an accept and a refuse label.
    /// </summary>
    public const string SharingPromptTitle = "Apparaître au classement de la communauté ?";
    public const string SharingPromptYes = "Oui, je participe";
    public const string SharingPromptNo = "Non merci";
    public const string ConsentUpgradeKicker = "TA FICHE DU CAMIONNEUR";
    public const string ConsentUpgradeTitle = "Montrer ton camion sur ta fiche ?";
    public const string ConsentUpgradeAccept = "Accepter";
    public const string ConsentUpgradeRefuse = "Refuser";
    public const string ShareTruckLabel = "Mon camion et mon arrivée dans la compagnie sur ma fiche";
    /// <summary>
    /// ConsentUpgradeRefused and DrivingConsentRefused share their opening, saying only what was
    /// already shared goes on.
    /// </summary>
    public const string ConsentUpgradeRefused =
        "Rien ne change : tu partages seulement ce que tu partageais déjà. Ton " +
        "camion reste sur ce PC.";
    public const string ShareTruckOn = "Ton camion et ton arrivée dans ta compagnie paraîtront sur ta fiche.";
    /// <summary>
    /// ShareTruckOn and ShareTruckOff are the two results of ShareTruckLabel; the off text says the
    /// server erases the trucks.
    /// </summary>
    public const string ShareTruckOff = "Ta fiche ne montre plus ton camion ni ton arrivée dans ta compagnie : le serveur efface tes camions.";
    public const string ShareLiveLabel = "Ma position en direct sur la carte des membres";
    /// <summary>
    /// Quotes the value of ShareLiveLabel word for word inside non-breaking guillemets. It states
    /// what members and visitors each see and that a position disappears two minutes after the last
    /// send.
    /// </summary>
    public const string ShareLiveText =
        "Si tu coches «\u00A0Ma position en direct sur la carte des membres\u00A0», les membres " +
        "connectés (au site ou au lanceur) voient, pendant que le jeu roule, où " +
        "est ton camion, ta vitesse et ta livraison en cours (ville de départ " +
        "et d'arrivée), sous ton nom Steam. Les visiteurs non connectés voient " +
        "seulement un point anonyme à une position arrondie, sans nom, sans " +
        "vitesse ni livraison. Le serveur ne garde pas ces positions : chacune " +
        "disparaît deux minutes après ton dernier envoi. Pour arrêter, décoche la " +
        "case (ou coupe le partage) : ta position quitte la carte aussitôt.";
    public const string ShareLiveOn = "Ta position, ta vitesse et ta livraison en cours paraissent sur la carte des membres pendant que tu roules.";
    public const string ShareLiveOff = "Ta position ne part plus : tu as quitté la carte des membres.";
    public const string DrivingConsentKicker = "TON LOGBOOK";
    public const string DrivingConsentAccept = "Accepter";
    public const string DrivingConsentRefuse = "Refuser";
    public const string ShareDrivingLabel = "Mes réglages de conduite, mes km et mon temps de jeu";
    public const string DrivingConsentRefused =
        "Rien ne change : tu partages seulement ce que tu partageais déjà.";
    /// <summary>
    /// ShareDrivingOn, ShareDrivingOff and ShareDrivingFailed are the three results of
    /// ShareDrivingLabel; the failure says nothing is sent.
    /// </summary>
    public const string ShareDrivingOn = "Tes réglages de conduite, tes km et ton temps de jeu partent maintenant avec tes livraisons.";
    public const string ShareDrivingOff = "Tes réglages de conduite, tes km et ton temps de jeu ne partent plus : le serveur les efface.";
    public const string ShareDrivingFailed = "Le serveur n'a pas pris ton choix : rien n'est envoyé. Réessaie plus tard.";
    public const string FinesUnknownNotice =
        "Le lanceur n'a pas encore lu l'option des amendes du jeu : lance le " +
        "jeu avec le lanceur ouvert, il la lit au démarrage.";
    public const string StaffStreamersButton = "Staff : streamers";
    public const string StaffStreamersTitle = "Inscriptions des streamers";
    /// <summary>
    /// Every staff decision needs a reason, kept in the moderation log, and a refusal is sent to
    /// the streamer.
    /// </summary>
    public const string StaffStreamersLead =
        "Les inscriptions faites sur le site. Chaque décision demande une " +
        "raison : elle reste dans le journal de modération, et un refus " +
        "l'envoie au streamer.";
    public const string StaffStreamersEmpty = "Aucune inscription à traiter pour le moment.";
    public const string StaffStreamersLoading = "Chargement des inscriptions…";
    public const string StaffVerificationKicker = "STAFF  ·  CLASSEMENT VÉRIFIÉ";
    /// <summary>
    /// States the rule that staff never validate their own card; another staff member does it.
    /// </summary>
    public const string StaffVerificationLead =
        "Pour un joueur qui avait déjà commencé une nouvelle sauvegarde avant " +
        "la question du classement : tu le valides, il n'a pas à recommencer. " +
        "Sa fiche vérifiée part du moment où tu valides. Jamais sur ta propre " +
        "fiche : un autre membre du staff le fait.";
    /// <summary>
    /// StaffVerificationReasonLabel, StaffDiscordUnblockReasonLabel, StaffConvoyCancelReasonLabel
    /// and StaffDutyReasonLabel all say the reason is required and unseen by the player.
    /// </summary>
    public const string StaffVerificationReasonLabel =
        "Raison, pour le journal de modération (obligatoire, le joueur ne la " +
        "voit pas). Ex. : « nouvelle partie commencée le 2026-10-21, vérifiée " +
        "par … »";
    public const string StaffDiscordUnblockLabel = "Débloquer le lien Discord";
    public const string StaffDiscordUnblockReasonLabel =
        "Raison, pour le journal du staff (obligatoire, le joueur ne la voit " +
        "pas). Ex. : « il a un nouveau compte Steam et veut y relier son " +
        "Discord, l'ancien compte est abandonné »";
    /// <summary>
    /// StaffCardButton opens the staff area; the four section labels name its parts.
    /// </summary>
    public const string StaffCardButton = "Staff";
    public const string StaffCardTitle = "Espace du staff";
    public const string StaffSectionConvoys = "Convois";
    public const string StaffSectionOffences = "Infractions";
    public const string StaffSectionStreamers = "Streamers";
    public const string StaffSectionJournal = "Journal du staff";
    /// <summary>
    /// States that usual evenings are added as « à confirmer » and that a convoy unlocks nothing.
    /// </summary>
    public const string StaffConvoysLead =
        "Le calendrier que le site, le Discord et le lanceur montrent. Les " +
        "soirées habituelles s'ajoutent toutes seules (« à confirmer ») : " +
        "confirme-les avec la ville de départ, ou annule-les. Un dorlavan ne " +
        "débloque rien : un transport spécial reste un contrat normal.";
    public const string StaffConvoysEmpty = "Aucun dorlavan dans les prochaines semaines.";
    public const string StaffConvoysLoading = "Chargement des convois…";
    public const string StaffConvoyNew = "Nouveau dorlavan";
    public const string StaffConvoyConfirm = "Confirmer ce dorlavan";
    public const string StaffConvoyEdit = "Modifier";
    public const string StaffConvoyRestore = "Remettre ce dorlavan";
    public const string StaffConvoyCancel = "Annuler le dorlavan";
    public const string StaffConvoyPastTitle = "Derniers convois";
    public const string StaffConvoyFormNew = "NOUVEAU DORLAVAN";
    public const string StaffConvoyFormConfirm = "CONFIRMER LE DORLAVAN";
    public const string StaffConvoyFormEdit = "MODIFIER LE DORLAVAN";
    /// <summary>
    /// Only game cities are accepted, and « DLC » marks a city that needs that state's DLC.
    /// </summary>
    public const string StaffConvoyCityHint =
        "Tape le début du nom : seules les villes du jeu sont acceptées. " +
        "« DLC » : il faut le DLC de cet État pour y aller.";
    public const string StaffConvoyNotesHint =
        "Les notes sont visibles par les joueurs (site, Discord, lanceur).";
    public const string StaffConvoySave = "Enregistrer";
    public const string StaffConvoyCancelReasonLabel =
        "Raison de l'annulation, pour le journal du staff (obligatoire, les " +
        "joueurs voient seulement « annulé »)";
    /// <summary>
    /// States that the flags are review triggers, not sanctions.
    /// </summary>
    public const string StaffOffencesLead =
        "Les amendes du jeu que les lanceurs envoient, pour une journée. " +
        "« À regarder » : des déclencheurs de révision, pas des sanctions.";
    /// <summary>
    /// Day navigation labels: yesterday, today and the day before.
    /// </summary>
    public const string StaffOffencesYesterday = "Hier";
    public const string StaffOffencesToday = "Aujourd'hui";
    public const string StaffOffencesEarlier = "Jour d'avant";
    public const string StaffOffencesLoading = "Chargement des statistiques…";
    public const string StaffFlagsTitle = "À regarder";
    public const string StaffFlagsNone = "Rien à regarder cette journée-là.";
    public const string StaffTopTitle = "Les plus verbalisés";
    public const string StaffFinesOffTitle = "Amendes du jeu coupées";
    public const string StaffFinesOffNone = "Personne n'a les amendes du jeu coupées.";
    public const string StaffOpenCard = "Fiche";
    /// <summary>
    /// States that nothing in the staff journal is erased.
    /// </summary>
    public const string StaffJournalLead =
        "Chaque action du staff : qui, quoi, quand, pourquoi. Rien ne s'y " +
        "efface.";
    public const string StaffJournalEmpty = "Aucune action du staff pour le moment.";
    public const string StaffDutyTitle = "Infractions de service (Logbook)";
    public const string StaffDutyNone = "Aucune infraction de service.";
    public const string StaffDutyVoid = "Annuler";
    public const string StaffDutyRestore = "Remettre";
    public const string StaffDutyReasonLabel =
        "Raison, pour le journal du staff (obligatoire, le joueur ne la voit " +
        "pas)";
    public const string StaffNotesTitle = "Notes du staff";
    /// <summary>
    /// Staff notes are for staff only, kept for a limited time and erased with the player's data.
    /// </summary>
    public const string StaffNotesLead =
        "Visibles par le staff seulement, jamais par le joueur. Gardées un " +
        "temps limité, effacées si le joueur efface ses données.";
    public const string StaffNotesNone = "Aucune note.";
    public const string StaffNoteAdd = "Ajouter la note";
    public const string StaffNoteAdded = "Note ajoutée.";
    public const string DispatchNoPermit = "—";
    public const string DispatchTotalName = "Ensemble";
    /// <summary>
    /// Begins in lower case with « · » between its parts, as a subtitle under the drivers heading.
    /// </summary>
    public const string DriversSubtitle =
        "le dossier de chaque chauffeur de ta compagnie · touche une ligne " +
        "pour ouvrir sa fiche";
    public const string DriverFileTitle = "FICHE DU CHAUFFEUR";
    public const string DriverFileBack = "CHAUFFEURS";
    public const string DriversLeftLabel = "LAISSÉS À TA COMPAGNIE";
    public const string DriversLeftDetail =
        "par les engagés, après salaires, entretien et carburant";
    public const string DriversEarnedLabel = "RAPPORTÉS";
    public const string DriversEarnedDetail = "par leurs livraisons";
    /// <summary>
    /// States that the game keeps no permit or offences for a hired driver.
    /// </summary>
    public const string HiredDriverNoPermit =
        "Rien à montrer : le jeu ne tient ni permis ni infractions pour un " +
        "chauffeur engagé. Ce n'est pas un oubli.";
    public const string HiredDriverWhereTitle = "OÙ IL EST";
    public const string HiredDriverStart = "Ville de départ";
    public const string HiredDriverNow = "En ce moment";
    public const string HiredDriverRegisterLabel = "Registre du jeu";
    public const string HiredDriverEarns = "Rapporte";
    public const string HiredDriverEarnsNote = "ce que ses livraisons paient";
    public const string HiredDriverWage = "Salaire";
    public const string HiredDriverTruck = "Camion";
    public const string HiredDriverLeaves = "Laisse à ta compagnie";
    /// <summary>
    /// Begins with « (toi) », so it reads after the player's name.
    /// </summary>
    public const string MineFileSubtitle = "(toi) · propriétaire";
    public const string MineConvoyWeekTitle = "CETTE SEMAINE AU DORLAVAN";
    public const string MineWorkTitle = "AU TRAVAIL";
    public const string MineFinesTitle = "AMENDES DU JEU, PAR INFRACTION";
    public const string MineRecordTitle = "DOSSIER DE CONDUITE";
    public const string TeaserNewBoard = "Nouveau : le classement de la semaine";
    /// <summary>
    /// TroubleshootButton and TroubleshootTitle have the same value but are separate constants.
    /// </summary>
    public const string TroubleshootButton = "Mon jeu plante";
    public const string TroubleshootKicker = "DÉPANNAGE AUTOMATIQUE";
    public const string TroubleshootTitle = "Mon jeu plante";
    /// <summary>
    /// States the three files read and that nothing is touched or changed.
    /// </summary>
    public const string TroubleshootLead =
        "Le lanceur lit seulement game.log.txt, game.crash.txt et son propre " +
        "journal, comme le jeu les a écrits. Il ne touche pas à tes " +
        "sauvegardes, à ton profil ni à ton config.cfg, et il change rien.";
    public const string TroubleshootStepsTitle = "QUOI FAIRE";
    public const string TroubleshootSawTitle = "CE QUE LE LANCEUR A VU";
    public const string TroubleshootOthersTitle = "AUTRES PISTES";
    public const string TroubleshootClose = "Fermer";
    public const string TroubleshootReread = "Relire";
    public const string TroubleshootPrepare = "Préparer pour le staff";
    public const string TroubleshootStaffHint =
        "Le staff devrait voir tes fichiers pour celle-là.";
    public const string TroubleshootNoDocuments =
        "Le lanceur ne trouve pas le dossier Documents du jeu. Lance le jeu " +
        "une fois, ferme-le, puis reviens ici.";
    /// <summary>
    /// TroubleshootNoDocuments and TroubleshootNoLog both ask for one game launch before coming
    /// back.
    /// </summary>
    public const string TroubleshootNoLog =
        "Il y a pas de journal du jeu pour l'instant : lance le jeu une fois, " +
        "puis reviens ici.";
    public const string TroubleshootFixOpenSteam = "Ouvrir le jeu dans Steam";
    public const string TroubleshootFixRecheck = "Revérifier";
    public const string TroubleshootFixModOrder = "Comment corriger";
    public const string TroubleshootPreviewTitle = "CE QUI VA DANS LE ZIP";
    /// <summary>
    /// Says nothing is sent, the zip is saved where the player chooses, only the last block of the
    /// last crash is copied, and lists the names hidden in the copies.
    /// </summary>
    public const string TroubleshootPreviewNote =
        "Rien n'est envoyé. Le lanceur enregistre le zip là où tu choisis, et " +
        "c'est toi qui le glisses dans Discord. Du dernier plantage, seul le " +
        "dernier bloc est copié. Ton nom d'utilisateur Windows, ton ID Steam, " +
        "le nom de tes profils et les pseudos multijoueur du journal (le tien " +
        "et ceux des autres joueurs) sont cachés dans les copies.";
    /// <summary>
    /// Names the summary file inside the zip literally.
    /// </summary>
    public const string TroubleshootPreviewSummary = "Résumé (resume.txt)";
    public const string TroubleshootSave = "Enregistrer le zip…";
    public const string TroubleshootCancel = "Annuler";
    public const string TroubleshootSaveTitle = "Enregistrer le dossier pour le staff";
    /// <summary>
    /// Refuses a save location inside the game or its Documents folder.
    /// </summary>
    public const string TroubleshootNotSafe =
        "Choisis un autre dossier : le lanceur n'écrit pas dans le jeu ni " +
        "dans ses Documents.";
    /// <summary>
    /// Three ways the last game ended: cleanly, abruptly with neither end nor crash written, or
    /// still running; TroubleshootNoticeAbrupt is the short notice for the second.
    /// </summary>
    public const string TroubleshootEndClean = "Ta dernière partie s'est fermée normalement.";
    public const string TroubleshootEndAbrupt =
        "Ta dernière partie s'est fermée sans prévenir : le jeu n'a écrit ni " +
        "sa fin normale ni de plantage.";
    public const string TroubleshootEndRunning =
        "Le jeu roule encore. Si c'est lui qui est gelé, ferme-le, puis " +
        "clique « Relire ».";
    public const string TroubleshootNoticeAbrupt =
        "Ton jeu s'est fermé sans prévenir. Clique pour voir pourquoi.";
    public const string TutorialReopen = "Revoir le tutoriel";
    public const string TutorialHeaderButton = "Premiers pas";
    /// <summary>
    /// The tutorial opens only with the game closed.
    /// </summary>
    public const string TutorialGameRunning = "Le tutoriel s'ouvre quand le jeu est fermé.";
    public const string UpscalingTitle = "Mise à l'échelle (FSR / DLSS / XeSS)";
    /// <summary>
    /// States that the tools are third-party and that nothing is installed, downloaded or changed
    /// by the launcher.
    /// </summary>
    public const string UpscalingDisclaimer =
        "Outils tiers, non supportés par SCS : tu les installes toi-même, à " +
        "tes risques. Overdrive n'installe rien, ne télécharge rien et ne " +
        "change aucun fichier du jeu : il t'explique et ouvre les pages " +
        "officielles des auteurs.";
    public const string UpscalingPrevious = "Précédent";
    public const string UpscalingNext = "Suivant";
    /// <summary>
    /// Holds a doubled backslash, the C# escape for one backslash in the folder path;
    /// UpscalingInstallLead and the texts after it write the same folder the same way.
    /// </summary>
    public const string UpscalingOpenGameFolder = "Ouvrir le dossier bin\\win_x64";
    public const string UpscalingGameFolderMissing =
        "Le lanceur ne trouve pas le dossier du jeu.";
    /// <summary>
    /// Explains why the game lacks these upscalers: it computes motion vectors and depth for its
    /// own TAA but exposes them to nothing.
    /// </summary>
    public const string UpscalingWhyLead =
        "ATS n'a ni DLSS, ni FSR 2 à 4, ni XeSS. Ces technologies ont besoin " +
        "des vecteurs de mouvement et de la profondeur de chaque image ; le " +
        "jeu les calcule pour son propre anticrénelage (TAA), mais ne les " +
        "donne à personne. Une chaîne de deux outils gratuits va les chercher :";
    public const string UpscalingDriverNote =
        "La génération d'images, elle, ne vient pas de cette chaîne : AMD AFMF " +
        "et NVIDIA Smooth Motion sont dans ton pilote (onglet « Ma carte »), " +
        "sans rien ajouter au jeu.";
    public const string UpscalingTableLead =
        "Ce que chaque famille de cartes peut avoir dans ATS. Ta carte est surlignée.";
    /// <summary>
    /// UpscalingYourCard marks the player's row and UpscalingCardUnknown covers a card the table
    /// cannot place.
    /// </summary>
    public const string UpscalingYourCard = "TA CARTE";
    public const string UpscalingCardUnknown =
        "Le lanceur ne place pas ta carte dans ce tableau : cherche ta " +
        "famille ci-dessous.";
    /// <summary>
    /// Each card family has a What and a Why text (Gtx, Rtx2030, Rtx4050, Rx5000, Rx6000, Rx9000,
    /// Arc, Older); a new family should get both.
    /// </summary>
    public const string UpscalingGtxWhat = "OptiScaler : FSR 3.1 ou XeSS";
    public const string UpscalingGtxWhy =
        "Pas de DLSS sur ces cartes (pas de cœurs Tensor) : OptiScaler " +
        "remplace l'appel DLSS de Snowy Moon par FSR 3.1 ou XeSS. Pas de " +
        "génération d'images dans le pilote.";
    public const string UpscalingRtx2030What = "Vrai DLSS (Super Resolution)";
    public const string UpscalingRtx2030Why =
        "Snowy Moon + le fichier DLSS de NVIDIA suffisent : OptiScaler est " +
        "inutile. Pas de Smooth Motion sur ces cartes.";
    public const string UpscalingRtx4050What = "DLSS Super Resolution + Smooth Motion";
    public const string UpscalingRtx4050Why =
        "Le vrai DLSS avec Snowy Moon. La génération d'images DLSS est " +
        "impossible dans ATS (le jeu ne l'intègre pas) : utilise Smooth " +
        "Motion, dans le pilote.";
    public const string UpscalingRx5000What = "OptiScaler : FSR 3.1";
    public const string UpscalingRx5000Why =
        "FSR 3.1 natif en DirectX 11. Pas d'AFMF sur les RX 5000 (il demande " +
        "une RX 6000 ou plus récente).";
    public const string UpscalingRx6000What = "OptiScaler : FSR 3.1 + AFMF";
    public const string UpscalingRx6000Why =
        "FSR 3.1 natif en DirectX 11, et AFMF 2 dans le pilote pour la " +
        "génération d'images. FSR 4 demande une RX 9000.";
    public const string UpscalingRx9000What = "OptiScaler : FSR 4 + AFMF";
    public const string UpscalingRx9000Why =
        "OptiScaler en « fsr31_12 » : le pilote AMD remplace FSR 3.1 par FSR 4. " +
        "AFMF 2 dans le pilote pour la génération d'images.";
    public const string UpscalingArcWhat = "OptiScaler : XeSS";
    public const string UpscalingArcWhy =
        "XeSS natif en DirectX 11, réservé aux cartes Arc. Pas de génération " +
        "d'images dans le pilote pour ATS.";
    public const string UpscalingOlderWhat = "Rien de plus que le jeu";
    public const string UpscalingOlderWhy =
        "Trop ancien ou trop peu puissant pour y gagner. Baisse plutôt " +
        "l'option « Échelle » dans les réglages graphiques d'ATS.";
    /// <summary>
    /// Asks the player to take each piece from its author; the two link labels follow.
    /// </summary>
    public const string UpscalingSourcesLead =
        "Prends chaque pièce chez son auteur, jamais sur un site de " +
        "téléchargement : les boutons ouvrent leurs pages officielles dans ton " +
        "navigateur.";
    public const string UpscalingOfficialPage = "Page officielle";
    public const string UpscalingReleasePage = "Page de téléchargement";
    public const string UpscalingInstallLead =
        "Tout va dans le dossier bin\\win_x64 du jeu (dans Steam : clic droit " +
        "sur American Truck Simulator, Gérer, Parcourir les fichiers locaux). " +
        "Ferme le jeu avant.";
    /// <summary>
    /// States that the preset holds nothing personal and is saved outside the game, then copied by
    /// the player under a fixed file name.
    /// </summary>
    public const string UpscalingPresetLead =
        "Nos propres fichiers OptiScaler.ini, un par famille de cartes. Ils ne " +
        "contiennent rien de personnel. Le lanceur l'enregistre où tu veux " +
        "(jamais dans le jeu) : c'est toi qui le copies ensuite dans " +
        "bin\\win_x64 sous le nom OptiScaler.ini.";
    public const string UpscalingPresetSave = "Enregistrer le préréglage…";
    public const string UpscalingPresetNone =
        "Ta carte n'a pas besoin d'OptiScaler : pas de préréglage pour elle.";
    public const string UpscalingPresetSaveTitle = "Enregistrer le préréglage OptiScaler";
    /// <summary>
    /// States the rule that the launcher never writes into the game folder.
    /// </summary>
    public const string UpscalingPresetNotInGame =
        "Le lanceur n'écrit jamais dans le dossier du jeu : enregistre le " +
        "préréglage ailleurs (Documents, Bureau), puis copie-le toi-même dans " +
        "bin\\win_x64.";
    public const string UpscalingDx11Rule =
        "Garde le jeu en DirectX 11 : Snowy Moon ne marche qu'en DirectX 11. " +
        "Si tu as essayé DirectX 12, remets DirectX 11 dans l'onglet " +
        "« DirectX 12 ».";
    public const string UpscalingKeysLabel = "LES TOUCHES";
    /// <summary>
    /// Gives the key clash and the preset's move of one shortcut, written as a setting name and
    /// value, and the alternative key combination without the preset.
    /// </summary>
    public const string UpscalingEndConflict =
        "Conflit sur Fin : OptiScaler utilise aussi Fin pour sa génération " +
        "d'images, qui ne marche pas en DirectX 11. Nos préréglages la " +
        "déplacent sur Arrêt défil (FGShortcutKey = 0x91) : Fin ouvre alors " +
        "seulement Snowy Moon. Sans notre préréglage, utilise Ctrl+P pour " +
        "Snowy Moon.";
    /// <summary>
    /// UpscalingTroubleLead, UpscalingKeepLead, UpscalingVerifyNote and UpscalingRenamedNote
    /// together describe undoing by hand: delete these files, keep those, verify in Steam, and
    /// delete a renamed file.
    /// </summary>
    public const string UpscalingTroubleLead =
        "Pour revenir au jeu d'origine, supprime ces fichiers de bin\\win_x64, " +
        "jeu fermé. C'est toi qui le fais, à tes risques : le lanceur " +
        "n'efface rien.";
    public const string UpscalingKeepLead =
        "Ne supprime jamais ceux-ci, ils sont au jeu (ou au Logbook, dans " +
        "plugins) :";
    public const string UpscalingVerifyNote =
        "Ensuite, dans Steam : clic droit sur American Truck Simulator, " +
        "Propriétés, Fichiers installés, « Vérifier l'intégrité des fichiers " +
        "du jeu ». Steam remet ses propres fichiers s'il en manque un.";
    public const string UpscalingRenamedNote =
        "Si tu as donné un autre nom que winmm.dll à OptiScaler.dll, supprime " +
        "ce fichier-là.";
    /// <summary>
    /// UpscalingCheckTitle heads the found-upscaler check; UpscalingCheckDx12 and UpscalingCheckFix
    /// are its warning and fix.
    /// </summary>
    public const string UpscalingCheckTitle = "Mise à l'échelle détectée";
    public const string UpscalingCheckDx12 =
        "Snowy Moon est installé mais le jeu est réglé en DirectX 12 : Snowy " +
        "Moon ne marche qu'en DirectX 11. Reviens à DirectX 11.";
    public const string UpscalingCheckFix = "Revenir à DirectX 11";
    public const string UpscalingImpactLabel = "CE QUE ÇA CHANGE";
    public const string UpscalingBrandLabel = "TA MARQUE";
    public const string UpscalingRtxChoice = "GeForce RTX (DLSS)";
    public const string UpscalingGtxChoice = "GeForce GTX 10 / 16";
    public const string UpscalingOpenDiagnosis = "Ouvrir le diagnostic";
    public const string UpscalingOpenMeasure = "Ouvrir Mesurer";
    /// <summary>
    /// Upper-case column headers for the scale table: mode, ratio, exact scale and the value in the
    /// game menu.
    /// </summary>
    public const string UpscalingScaleModeHeader = "MODE";
    public const string UpscalingScaleRatioHeader = "AGRANDIT";
    public const string UpscalingScaleExactHeader = "ÉCHELLE EXACTE";
    public const string UpscalingScaleMenuHeader = "DANS LE MENU D'ATS";
    public const string UpscalingNvidiaApp = "Application NVIDIA";
    public const string UpscalingDlssReleases = "Versions de DLSS chez NVIDIA";
}
