/*
 * Builds the French text that the launcher shows for company management, community-server
 * refusals, the sharing-consent prompts and the staff console. The staff console covers streamer
 * decisions, save verification, Discord unblocking, convoys and a daily review of in-game fines.
 * The methods take server codes, enum values and view records and return finished sentences, using
 * shared helpers such as Fill, CountWord and FormatDay. Refusal codes pass through layered
 * switches: each specific mapper handles its own codes and hands unknown ones to a broader one,
 * which ends in a generic "server refused" sentence that repeats the raw code. The methods keep no
 * state, so callers can use them in any order.
 */
using System.Globalization;
using System.Net;
using EvsaNex.Core.Community;

namespace EvsaNex.Core.Localization;

public static partial class Messages
{
    // === Compagnies ==========================================================================

    public static string CompanyCreated
        => Fill("Compagnie créée. Invite tes {count} camionneurs par leur nom.", ("count", CountWord(2)));

    /// <summary>
    /// The seven days is written into the sentence itself; nothing here reads the real expiry of
    /// the invitation, so the text only stays correct while the two agree.
    /// </summary>
    public static string CompanyInvitationSent
        => Fill("Invitation envoyée. Elle attend sa réponse pendant {days} jours.", ("days", 7));

    /// <summary>
    /// The successor's name is inserted as given. The button wording says the user both hands over
    /// and leaves, unlike CompanyConfirmTransfer, where the user stays on as a driver.
    /// </summary>
    public static string CompanyConfirmStepDown(string successor)
        => "Oui, céder à " + successor + " et quitter";

    /// <summary>
    /// The wording is phrased as already done: the user is out and the successor is in charge.
    /// </summary>
    public static string CompanySteppedDown(string successor)
        => "Tu as quitté la compagnie. " + successor + " en est maintenant le patron.";

    /// <summary>
    /// Used on an accept button when accepting means leaving the company identified by this tag.
    /// </summary>
    public static string CompanyAcceptAndLeave(string tag)
        => "Accepter et quitter " + tag;

    /// <summary>
    /// The same tag appears twice in brackets, so the warning names the company the user would
    /// leave.
    /// </summary>
    public static string CompanySwitchNotice(string tag)
        => $"Tu roules pour [{tag}] : si une autre compagnie accepte ta demande, tu quittes [{tag}] du même coup.";

    /// <summary>
    /// Each of these result lines just puts the affected driver's name into a fixed sentence.
    /// </summary>
    public static string CompanyKicked(string name)
        => name + " ne fait plus partie de la compagnie.";

    public static string CompanyRequestAccepted(string name)
        => name + " fait maintenant partie de la compagnie!";

    public static string CompanyRequestDeclined(string name)
        => "Demande de " + name + " refusée.";

    /// <summary>
    /// This matches CompanyConfirmTransfer: the name becomes boss and the current user stays on as
    /// a driver.
    /// </summary>
    public static string CompanyHandedOver(string name)
        => name + " est maintenant le patron de la compagnie. Tu restes camionneur.";

    /// <summary>
    /// Confirmation shown before a transfer of direction; the user stays in the company, unlike
    /// CompanyConfirmStepDown.
    /// </summary>
    public static string CompanyConfirmTransfer(string name)
        => "Céder la direction à " + name + "? C'est lui qui gérera la compagnie; tu restes dedans comme camionneur.";

    /// <summary>
    /// Only exactly 1 takes the singular form; every other count, including 0, gives the plural, so
    /// 0 gives "0 demandes" and 4 gives "4 demandes". The invariant culture keeps the number
    /// independent of the user's locale.
    /// </summary>
    public static string CompanyRequestCount(int count)
        => count == 1 ? "1 demande" : string.Create(CultureInfo.InvariantCulture, $"{count} demandes");

    /// <summary>
    /// FormatDay turns the request's ExpiresAt into the day shown after "jusqu'au".
    /// </summary>
    public static string CompanyMyRequestLine(JoinRequestView request)
        => $"{request.CompanyName} [{request.CompanyTag}] : en attente jusqu'au {FormatDay(request.ExpiresAt)}";

    /// <summary>
    /// Uses CreatedAt, not ExpiresAt, so this line says when the request was sent.
    /// </summary>
    public static string CompanyRequestWhen(JoinRequestView request)
        => "demandé le " + FormatDay(request.CreatedAt);

    /// <summary>
    /// Both numbers are shown as received, with no check that members is at most max; 2 and 3 give
    /// "2 / 3 camionneurs".
    /// </summary>
    public static string CompanySeats(int members, int max)
        => string.Create(CultureInfo.InvariantCulture, $"{members} / {max} camionneurs");

    /// <summary>
    /// Combines company name, tag, sender display name and the formatted expiry day in one line
    /// addressed to the invited driver.
    /// </summary>
    public static string CompanyInvitationLine(InvitationView invitation)
        => $"{invitation.CompanyName} [{invitation.CompanyTag}] t'invite (de la part de {invitation.FromDisplayName}), jusqu'au {FormatDay(invitation.ExpiresAt)}";

    /// <summary>
    /// Seen from the company side: it names the invited driver (ToDisplayName) rather than the
    /// sender.
    /// </summary>
    public static string CompanyPendingLine(InvitationView invitation)
        => invitation.ToDisplayName + " : invitation en attente jusqu'au " + FormatDay(invitation.ExpiresAt);

    // Un 404 sans code de refus veut dire que le serveur ne connaît pas encore ce geste.
    public static string CommunityRefusal(string? code, HttpStatusCode? status, bool en = false)
        => code is null && status == HttpStatusCode.NotFound
            ? CommunityActionNotYet
            : CommunityRefusal(code, en);

    /// <summary>
    /// A code that CompanyRefusal maps wins, because of the null-coalescing; only when it yields
    /// null does this switch run. The en flag is passed only to CompanyRefusal, and every text in
    /// this switch is French. A null code falls to the last arm and reads "sans raison". The limits
    /// written into invalid_name (3 to 32) and invalid_tag (2 to 5) are fixed numbers here, not
    /// read from the server.
    /// </summary>
    public static string CommunityRefusal(string? code, bool en = false)
        => CompanyRefusal(code, en) ?? code switch
        {
            "already_in_company" => "Tu fais déjà partie d'une compagnie.",
            "name_taken" => "Ce nom de compagnie est déjà pris.",
            "tag_taken" => "Ce sigle est déjà pris.",
            "invalid_name" => Fill("Le nom doit avoir de {min} à {max} caractères.", ("min", 3), ("max", 32)),
            "invalid_tag" => Fill("Le sigle doit avoir de {min} à {max} lettres ou chiffres.", ("min", 2), ("max", 5)),
            "not_creator" => "Seul le patron de la compagnie peut faire ça.",
            "no_company" => "Tu ne fais partie d'aucune compagnie.",
            "company_full" => CompanyFullRefusal(3),
            "already_invited" => "Ce camionneur a déjà une invitation en attente.",
            "target_in_company" => "Ce camionneur fait déjà partie d'une compagnie.",
            "cannot_invite_yourself" => "Tu ne peux pas t'inviter toi-même.",
            "player_not_found" => "Aucun camionneur de ce nom au classement. Vérifie l'orthographe : c'est son nom Steam.",
            "invitation_closed" or "invitation_not_found" => "Cette invitation n'existe plus.",
            "invitation_expired" => "Cette invitation a expiré.",
            "company_disbanded" => "Cette compagnie a été dissoute.",
            "creator_must_disband" => "Le patron ne quitte pas sa compagnie : il cède la direction à un camionneur, ou il la dissout.",
            "member_not_found" => "Ce camionneur ne fait plus partie de la compagnie.",
            "member_banned" => "Ce camionneur est suspendu : il ne peut pas diriger la compagnie.",
            "company_not_found" => "Cette compagnie n'existe plus.",
            "already_requested" => "Tu as déjà une demande en attente pour cette compagnie.",
            "too_many_requests" => "Tu as déjà le maximum de demandes en attente : attends une réponse, ou retire une demande.",
            "invitation_waiting" => "Cette compagnie t'a déjà invité : accepte son invitation.",
            "request_declined_recently" => "Cette compagnie a refusé ta demande il y a peu : réessaie demain.",
            "message_too_long" => "Ton message est trop long.",
            "request_not_found" or "request_closed" => "Cette demande n'existe plus.",
            "request_expired" => "Cette demande a expiré.",
            "player_banned" => "Ce camionneur est suspendu : sa demande ne peut pas être acceptée.",
            "last_member_must_disband" => "Tu es le dernier de la compagnie : la quitter la dissout.",
            "no_successor" => "Personne dans la compagnie ne peut prendre la direction : dissous-la plutôt.",
            "manager_must_hand_over" => "Tu diriges ta compagnie : cède la direction ou quitte ton poste avant d'en rejoindre une autre.",
            // Un patron connecté récemment est un patron actif : le nommer ailleurs pendant
            // qu'il y joue serait le déposer sans le prévenir.
            "manager_active" => "Ton patron s'est connecté dernièrement : c'est toujours lui qui dirige.",
            "already_manager" => "C'est déjà toi le patron.",
            "company_inactive" => "Personne de cette compagnie ne s'est connecté depuis longtemps : ta demande resterait sans réponse.",
            "sharing_off" => "Active « Partager avec la communauté » pour ça.",
            "banned" => "Ton compte est suspendu sur le serveur de la communauté.",
            "no_password" => "Le serveur n'a pas de mot de passe à te donner.",
            "account_too_young" => $"Ton compte Steam est trop récent pour recevoir le mot de passe.",
            "too_many_reports" or "too_fast" => CommunityBusy,
            _ => "Le serveur de la communauté a refusé (" + (code ?? "sans raison") + ").",
        };

    /// <summary>Le mot de passe que le serveur a renvoyé pour ce compte.</summary>
    public static string PasswordFromServer(string password)
        => "Mot de passe : " + password;

    // === Consentement ========================================================================

    /// <summary>L'encadré proposé à qui n'a encore jamais dit oui.</summary>
    public static string SharingPromptText(string community)
        => "Tes livraisons, ta distance, tes points de permis et ton camion seront visibles des autres camionneurs " + Of(community)
            + ", sous ton nom Steam, tout comme ta compagnie et depuis quand tu en fais partie. Tu pourras changer d'idée quand tu veux dans ton Logbook («\u00A0Partager avec la communauté\u00A0»).";

    /// <summary>L'avenant proposé à qui partage déjà : on dit d'abord ce qui ne changera PAS, et on
    /// redit à la fin que le refus ne change rien.</summary>
    public static string ConsentUpgradeText(string community)
        => "Tu partages déjà tes livraisons, ta distance et tes points de permis avec les autres camionneurs " + Of(community)
            + ". Ta fiche peut maintenant montrer aussi ton camion (la marque et le modèle que le jeu donne, comme «\u00A0Kenworth W900\u00A0»\u00A0: celui que tu as le plus conduit cette semaine et le dernier) et depuis quand tu es dans ta compagnie (le mois).\n\nSi tu acceptes, ton camion part avec tes livraisons de cette semaine et de la dernière, puis avec les prochaines. Si tu refuses, rien ne change : tu continues de partager seulement ce que tu partageais déjà.\n\nTu pourras changer d'idée quand tu veux dans ton Logbook («\u00A0Mon camion et mon arrivée dans la compagnie sur ma fiche\u00A0»).";

    /// <summary>
    /// Chooses French elision from the first character only, upper or lower case, plain or with the
    /// listed accents, including Y. "Alpha" gives "d'Alpha" and "Beta" gives "de Beta". An empty
    /// name skips the check and gives "de " alone.
    /// </summary>
    private static string Of(string name)
        => name.Length > 0 && "AEIOUYÉÈÊÀÂÎÔaeiouyéèêàâîô".Contains(name[0]) ? "d'" + name : "de " + name;

    /// <summary>
    /// Any decision value not listed falls back to the enum member's own name, so a new value still
    /// shows something rather than an empty button.
    /// </summary>
    public static string StaffDecisionLabel(StreamerDecision decision) => decision switch
    {
        StreamerDecision.Approve => "Approuver",
        StreamerDecision.ApproveInGame => "Approuver aussi les panneaux en jeu",
        StreamerDecision.Decline => "Refuser",
        StreamerDecision.RemoveFromProgram => "Retirer du programme",
        StreamerDecision.RemoveInGame => "Retirer les panneaux en jeu",
        _ => decision.ToString(),
    };

    /// <summary>
    /// Both approval arms append StreamerContractLine(30) after the visibility sentence, so the
    /// staff member sees the contract term before confirming. Decline and both removals do not. An
    /// unlisted decision yields an empty string.
    /// </summary>
    public static string StaffDecisionEffect(StreamerDecision decision, string name) => decision switch
    {
        StreamerDecision.Approve => name +
            " sera affiché sur le site et dans le lanceur, comme son accord le permet. " +
            StreamerContractLine(30),
        StreamerDecision.ApproveInGame => name +
            " sera affiché sur le site, dans le lanceur et sur les panneaux en jeu. " +
            StreamerContractLine(30),
        StreamerDecision.Decline => "L'inscription de " + name +
            " sera refusée. Il lira ta raison sur la page des streamers du site et pourra s'inscrire de nouveau.",
        StreamerDecision.RemoveFromProgram => name +
            " sortira du programme : retiré du site, du lanceur et des panneaux en jeu. " +
            "Il lira ta raison, et le staff sera avisé de lui retirer son rôle Discord.",
        StreamerDecision.RemoveInGame => "Les panneaux en jeu de " + name +
            " seront retirés. Il reste sur le site et dans le lanceur.",
        _ => string.Empty,
    };

    /// <summary>Le libellé du champ de raison dépend du geste: sous refus/retrait c'est une
    /// raison que le streamer va lire, sous approbation c'est une note au journal.</summary>
    public static string StaffReasonLabel(StreamerDecision decision) => decision is
        StreamerDecision.Decline or StreamerDecision.RemoveFromProgram
            ? "Message que le streamer va lire (obligatoire)"
            : "Raison, pour le journal de modération (obligatoire, le streamer ne la voit pas)";

    /// <summary>
    /// Reuses StaffDecisionLabel so the confirmation quotes exactly the button text the staff
    /// member clicked.
    /// </summary>
    public static string StaffConfirmQuestion(StreamerDecision decision, string name)
        => $"Confirmer « {StaffDecisionLabel(decision)} » pour {name}?";

    /// <summary>
    /// Approve and ApproveInGame share one result sentence; the difference in placement was already
    /// spelled out by StaffDecisionEffect before confirming.
    /// </summary>
    public static string StaffDecisionDone(StreamerDecision decision, string name) => decision switch
    {
        StreamerDecision.Approve or StreamerDecision.ApproveInGame => name + " est approuvé.",
        StreamerDecision.Decline => "L'inscription de " + name + " est refusée.",
        StreamerDecision.RemoveFromProgram => name + " est retiré du programme.",
        StreamerDecision.RemoveInGame => "Les panneaux en jeu de " + name + " sont retirés.",
        _ => string.Empty,
    };

    /// <summary>Le statut d'une demande, en clair.</summary>
    public static string StaffStatus(string status) => status switch
    {
        "pending" => "EN ATTENTE",
        "approved" => "APPROUVÉ",
        "declined" => "REFUSÉ",
        "withdrawn" => "RETIRÉ PAR LUI",
        _ => status.ToUpperInvariant(),
    };

    /// <summary>La ligne du détail : à quoi il a accepté d'être montré. « aucun endroit » est
    /// un état réel, et il dit pourquoi il n'est pas affiché.</summary>
    public static string StaffConsentLine(StaffStreamerConsent consent)
    {
        // The places are always listed in the order site, launcher, in-game panels, whatever order
        // the consent flags were set in.
        var places = new List<string>();
        if (consent.Site) places.Add("site");
        if (consent.Launcher) places.Add("lanceur");
        if (consent.InGame) places.Add("panneaux en jeu");
        // With no place allowed, the line carries no date. Otherwise GivenAt is turned into local
        // time and shown as year-month-day, so Site and InGame give "Accord : site, panneaux en
        // jeu (le …)".
        return places.Count == 0
            ? "Accord : aucun endroit"
            : $"Accord : {string.Join(", ", places)} (le {consent.GivenAt.ToLocalTime():yyyy-MM-dd})";
    }

    /// <summary>La ligne du contrat, avec les dates telles que le serveur les a calculées.</summary>
    public static string? StaffContractLine(StaffStreamer streamer)
    {
        // No contract means no line at all; returning null lets the caller leave the row out
        // instead of showing an empty one.
        if (streamer.Contract is not { } contract)
            return null;
        // A LastDay string sent by the server is shown as is. Only when it is missing is
        // ValidUntil converted to local time and formatted with the invariant culture.
        var day = contract.LastDay ?? contract.ValidUntil.ToLocalTime()
            .ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        // The "due_soon" arm with DaysLeft 0 must stay above the plain "due_soon" arm, or the
        // last-day wording would never be reached. Any state other than "expired" or "due_soon"
        // falls to the plain valid line with the days left.
        return contract.State switch
        {
            "expired" => "Contrat expiré le " + day,
            "due_soon" when contract.DaysLeft == 0
                => "Contrat : dernier jour aujourd'hui (" + day + ")",
            "due_soon" => $"Contrat : se termine bientôt, valide jusqu'au {day} ({contract.DaysLeft} j)",
            _ => $"Contrat valide jusqu'au {day} ({contract.DaysLeft} j)",
        };
    }

    // === Vérification de sauvegarde ==========================================================

    public static string StaffVerificationLabel(VerificationDecision decision) => decision switch
    {
        VerificationDecision.Validate => "Valider comme nouvelle sauvegarde",
        VerificationDecision.Remove => "Retirer la validation",
        _ => decision.ToString(),
    };

    /// <summary>
    /// Both effects state that earlier deliveries keep their current ranking; only deliveries from
    /// the moment of the decision onward change board.
    /// </summary>
    public static string StaffVerificationEffect(VerificationDecision decision, string name) => decision switch
    {
        VerificationDecision.Validate => "Le profil principal de " + name +
            " passe au classement vérifié à partir de maintenant, comme une nouvelle sauvegarde. Ses livraisons d'avant restent comme elles sont.",
        VerificationDecision.Remove => name +
            " passe au classement non vérifié à partir de maintenant. Ses livraisons d'avant restent comme elles sont.",
        _ => string.Empty,
    };

    /// <summary>
    /// Reuses StaffVerificationLabel so the question quotes the same words as the chosen action.
    /// </summary>
    public static string StaffVerificationQuestion(VerificationDecision decision, string name)
        => $"Confirmer « {StaffVerificationLabel(decision)} » pour {name}?";

    /// <summary>
    /// An unlisted decision yields an empty string, like the other staff result methods.
    /// </summary>
    public static string StaffVerificationDone(VerificationDecision decision, string name) => decision switch
    {
        VerificationDecision.Validate => name + " est validé : classement vérifié à partir de maintenant.",
        VerificationDecision.Remove => "La validation de " + name + " est retirée : classement non vérifié.",
        _ => string.Empty,
    };

    /// <summary>
    /// verification_unchanged is split by the decision that was attempted, since "nothing to
    /// change" means something different for Validate and Remove. Codes not listed go to
    /// StaffRefusal along with the HTTP status.
    /// </summary>
    public static string StaffVerificationRefusal(VerificationDecision decision, string code, HttpStatusCode? status) => code switch
    {
        "verification_unchanged" => decision is VerificationDecision.Validate
            ? "Rien à valider : il est déjà au classement vérifié, ou il n'a pas encore répondu à la question du classement dans son lanceur."
            : "Rien à retirer : il n'est pas au classement vérifié.",
        "main_profile_unknown" =>
            "Ce joueur n'a pas encore de profil principal : il doit en choisir un dans son Logbook.",
        "not_on_yourself" =>
            "C'est ta propre fiche : un autre membre du staff doit valider ta sauvegarde.",
        "target_outranks_you" =>
            "C'est un membre du staff : seul un admin peut le faire.",
        "player_not_found" =>
            "Ce joueur n'existe plus sur le serveur.",
        _ => StaffRefusal(code, status),
    };

    /// <summary>
    /// The 90-day window appears twice and is joined as the number 90. The text promises the
    /// Discord number itself is never written to the staff log, only the reason.
    /// </summary>
    public static string StaffDiscordUnblockEffect(string name)
        => "Un compte Discord qui a servi à un autre compte Overdrive " +
           "(ou à un compte qui a effacé ses données) il y a moins de " +
           90 + " jours ne peut pas être relié (/lier) à un autre compte Steam pendant " +
           90 + " jours; le compte qui a effacé ses données relie son propre Discord tout de suite, sans toi. " +
           name + " pourra relier de nouveau le compte Discord dont tu écris le numéro. " +
           "Le geste est noté dans le journal du staff avec ta raison (jamais le numéro Discord).";

    /// <summary>
    /// The Discord number is put in the question verbatim, so the staff member can check the digits
    /// before confirming.
    /// </summary>
    public static string StaffDiscordUnblockQuestion(string name, string discordId)
        => $"Débloquer le compte Discord {discordId} pour {name}?";

    /// <summary>
    /// Tells the staff member how the player then links: the /lier command in Discord with the code
    /// from the launcher.
    /// </summary>
    public static string StaffDiscordUnblockDone(string name)
        => "C'est débloqué : " + name + " peut relier son Discord (/lier dans Discord, avec le code du lanceur).";

    /// <summary>
    /// These codes are specific to the Discord unblock; anything else, including the shared
    /// too_fast, falls through to StaffRefusal with the status.
    /// </summary>
    public static string StaffDiscordUnblockRefusal(string code, HttpStatusCode? status) => code switch
    {
        "invalid_discord_id" =>
            "Le numéro Discord est fait de 17 à 20 chiffres, rien d'autre.",
        "discord_not_blocked" =>
            "Rien à débloquer : aucun autre compte Overdrive n'a eu ce compte Discord depuis 90 jours. Vérifie le numéro.",
        "discord_taken" =>
            "Ce compte Discord est lié à un autre joueur en ce moment : il doit d'abord le délier (« Délier mon Discord » dans son lanceur).",
        "player_banned" =>
            "Ce joueur est suspendu : on ne lui relie pas de Discord.",
        "not_on_yourself" =>
            "C'est ta propre fiche : un autre membre du staff doit le faire.",
        "target_outranks_you" =>
            "C'est un membre du staff : seul un admin peut le faire.",
        "player_not_found" =>
            "Ce joueur n'existe plus sur le serveur.",
        _ => StaffRefusal(code, status),
    };

    /// <summary>Ce qu'un refus du point de passage veut dire, en un mot.</summary>
    public static string StaffRefusal(string? code, HttpStatusCode? status) => code switch
    {
        "not_found" or null when status == HttpStatusCode.NotFound => "Le serveur ne te reconnaît pas comme membre du staff.",
        "reason_required" => "Le serveur demande une raison d'au moins 3 caractères.",
        "streamer_not_found" => "Cette inscription n'existe plus (effacée ou jamais créée).",
        "streamer_withdrawn" => "Le streamer a retiré son inscription : rien à décider tant qu'il ne s'inscrit pas de nouveau.",
        // Un choix neuf : approuver et afficher aussi sur les panneaux en jeu, pour un streamer dont
        // l'approbation l'a jusqu'ici affiché sur le site et le lanceur seulement.
        "no_in_game_consent" => "Les panneaux en jeu demandent son accord pour les panneaux et une inscription approuvée.",
        "target_outranks_you" => "Cette inscription est celle d'un membre du staff : seul un admin peut décider.",
        "not_on_yourself" => "C'est ton propre dossier : un autre membre du staff doit le faire.",
        "permission_denied" => "Ton rôle de modérateur ne permet pas ça : c'est le propriétaire qui le fait.",
        "invalid_status" => "Le serveur n'a pas compris le filtre demandé.",
        "too_fast" => CommunityBusy,
        _ => "Le serveur a refusé (" + (code ?? (status is { } s ? ((int)s).ToString(CultureInfo.InvariantCulture) : "sans raison")) + ").",
    };

    /// <summary>Où en est le membre : propriétaire ou modérateur.</summary>
    public static string StaffLevelLine(StaffViewer viewer)
        => viewer.IsOwner
            ? "Tu es propriétaire : tu as tous les droits."
            : "Tu es modérateur : tu vois les statistiques et les fiches, tu gères les convois, tu peux valider une sauvegarde, annuler une infraction de service et écrire une note. Le reste, c'est le propriétaire.";

    // === Convois de la console ===============================================================

    public static string StaffConvoyCancelEffect(string title, string when)
        => $"« {title} » du {when} sera marqué annulé partout (site, Discord, lanceur). Il n'est jamais effacé.";

    public static string StaffConvoyCancelQuestion(string title)
        => "Confirmer l'annulation de « " + title + " »?";

    public static string StaffConvoySaved(string title)
        => "« " + title + " » est enregistré.";

    public static string StaffConvoyCancelled(string title)
        => "« " + title + " » est annulé.";

    /// <summary>Qui l'a créé, et qui l'a modifié en dernier.</summary>
    public static string StaffConvoyBy(StaffConvoyView view)
        => (view.CreatedBy, view.UpdatedBy) switch
        {
            (null, _) => string.Empty,
            (var created, null) => "Créé par " + created,
            (var created, { } updated) when view.UpdatedAt == view.CreatedAt => "Créé par " + created,
            (var created, { } updated) => "Créé par " + created + ", modifié par " + updated,
        };

    // === Journées du jeu =====================================================================

    public static string StaffDayTitle(string day) => "Journée du " + day;

    /// <summary>Les totaux de la journée au-dessus des joueurs : on répond « est-ce toute la communauté
    /// qui dérape, ou... », avant qu'il n'y ait rien à cliquer.</summary>
    public static string StaffTotalsLine(StaffDayTotals totals)
    {
        // Counts are formatted with the fr-CA culture, and each noun takes an "s" only above 1,
        // following French usage for 0 and 1. For example, 12 fines, 3 offending players and 1
        // active player give "12 amendes du jeu · 3 joueurs sur 1 actif".
        var value = totals.GameFines.ToString(CultureInfo.GetCultureInfo("fr-CA"))
            + " amende" + (totals.GameFines > 1 ? "s" : string.Empty) + " du jeu · "
            + totals.OffendingPlayers.ToString(CultureInfo.GetCultureInfo("fr-CA"))
            + " joueur" + (totals.OffendingPlayers > 1 ? "s" : string.Empty)
            + " sur " + totals.ActivePlayers.ToString(CultureInfo.GetCultureInfo("fr-CA"))
            + " actif" + (totals.ActivePlayers > 1 ? "s" : string.Empty);
        // The average is added only when the server sent one. The "0.#" format keeps at most one
        // decimal and uses the fr-CA comma, so 1.5 shows as "1,5" and 2.0 as "2".
        if (totals.AvgPerActivePlayer is double per)
            value += " · " + per.ToString("0.#", CultureInfo.GetCultureInfo("fr-CA")) + " par joueur actif";
        // The density per 100 km is optional in the same way and formatted with the same
        // one-decimal rule.
        if (totals.Per100Km is double density)
            value += " · " + density.ToString("0.#", CultureInfo.GetCultureInfo("fr-CA")) + " aux 100 km";
        return value;
    }

    /// <summary>
    /// An empty list gives a single sentence instead of an empty line. Otherwise each kind shows as
    /// its count followed by its label in lower case, joined by a spaced middle dot.
    /// </summary>
    public static string StaffKindsLine(IReadOnlyList<StaffKindCount> kinds)
        => kinds.Count == 0
            ? "Aucune amende du jeu."
            : string.Join("  ·  ", kinds.Select(kind => $"{kind.Count} {kind.Label.ToLowerInvariant()}"));

    /// <summary>Un joueur de la journée : d'abord le chiffre, puis les kilomètres roulés (le
    /// dénominateur qu'il demande avant de rien conclure).</summary>
    public static string StaffPlayerLine(StaffPlayerDay player)
    {
        // The fine count comes first so the reviewer sees it before the distance, and "amende"
        // takes its "s" only above 1.
        var value = $"{player.Name} : {player.GameFines} amende{(player.GameFines > 1 ? "s" : string.Empty)}";
        // Distance is optional and rounded to whole kilometres in fr-CA, so 1234.6 gives ", 1235
        // km".
        if (player.Km is double km)
            value += ", " + km.ToString("0", CultureInfo.GetCultureInfo("fr-CA")) + " km";
        // Banned and hidden markers are added separately, so a player can carry both, always in
        // the order suspended, then hidden.
        value += player.Banned ? "  ·  SUSPENDU" : string.Empty;
        value += player.Hidden ? "  ·  caché" : string.Empty;
        return value;
    }

    /// <summary>Le constat automatique : ce qui est mesuré, jamais un verdict.</summary>
    public static string StaffFlagLine(StaffAbuseFlag flag)
    {
        // Value and limit share the same one-decimal fr-CA format, so a measurement and its
        // threshold read alike.
        var value = flag.Value.ToString("0.#", CultureInfo.GetCultureInfo("fr-CA"));
        var limit = flag.Limit.ToString("0.#", CultureInfo.GetCultureInfo("fr-CA"));
        // Every known code except fines_switched_off shows the measured value beside its
        // threshold. An unknown code still shows its raw code, value and limit, so a new server
        // flag is never dropped.
        var reason = flag.Code switch
        {
            "red_signal_burst" => value + " feux rouges en peu de temps (seuil " + limit + ")",
            "red_signal_many" => value + " feux rouges dans la journée (seuil " + limit + ")",
            "avoid_weighing_repeat" => value + " balances évitées (seuil " + limit + ")",
            "speed_far_over" => value + " km/h au-dessus de la limite (seuil " + limit + ")",
            "speeding_many" => value + " amendes de vitesse dans la journée (seuil " + limit + ")",
            "many_fines" => value + " amendes du jeu dans la journée (seuil " + limit + ")",
            "fines_switched_off" => "a coupé les amendes du jeu dans la journée",
            "fines_switching" => $"amendes coupées puis remises {value} fois (seuil {limit})",
            _ => $"{flag.Code} : {value} (seuil {limit})",
        };
        // The player's name is added in front, so each flag line names who the measurement belongs
        // to.
        return flag.Name + " : " + reason;
    }
}
