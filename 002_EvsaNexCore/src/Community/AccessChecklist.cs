/*
 * Builds the member page's access checklist from the sign-in state, an optional access view and
 * the offline flag. Each branch returns the same four steps in the same order: Steam, Discord,
 * role, terms. FirstMissing then picks the first step not done. Before sign-in, or while no view
 * exists, the step lists are fixed. Once a view exists, each step's done flag and hint come from
 * it, but IsAllowed comes from view.Allowed rather than from the steps.
 */
using System.Collections.Generic;
using System.Linq;
using EvsaNex.Core;
using EvsaNex.Core.Localization;

namespace EvsaNex.Core.Community;

/// <summary>
/// Checklist d'accès de la fiche Membre —
/// une étape par capacité acquise, dans l'ordre où l'usager les rencontre.
/// </summary>
public sealed record AccessChecklist(
    IReadOnlyList<AccessStep> Steps,
    bool IsAllowed,
    string Headline,
    string Hint)
{
    /// <summary>Première étape non acquise dans l'ordre de la liste, ou <c>null</c> si tout est vert.</summary>
    public AccessStep? FirstMissing => Steps.FirstOrDefault(step => !step.Done);

    /// <summary>
    /// Construit la checklist affichable à partir de la vue d'accès, de l'état
    /// de connexion et de l'état hors ligne.
    /// </summary>
    public static AccessChecklist For(AccessView? view, bool isSignedIn, bool isOffline)
    {
        // Not signed in: every step is undone and the offline flag is ignored, so the Steam step's
        // hint and the checklist hint carry the same sign-in message.
        if (!isSignedIn)
        {
            return new AccessChecklist(
                [
                    new AccessStep(AccessStepKind.Steam, "Connecté avec Steam", Done: false, Hint: "Connecte-toi avec Steam pour recevoir les mises à jour d'Overdrive."),
                    new AccessStep(AccessStepKind.Discord, "Discord lié au lanceur", Done: false),
                    new AccessStep(AccessStepKind.Role, "Membre du Bunker QC avec le rôle American Truck", Done: false),
                    new AccessStep(AccessStepKind.Terms, "Conditions d'utilisation acceptées", Done: false),
                ],
                IsAllowed: false,
                Headline: "Lie ton Steam et ton Discord et accepte les conditions pour recevoir les mises à jour.",
                Hint: "Connecte-toi avec Steam pour recevoir les mises à jour d'Overdrive.");
        }

        // Signed in but with no view yet: only Steam counts as done, and the hint tells an offline
        // server apart from a check still in progress.
        if (view is null)
        {
            return new AccessChecklist(
                [
                    new AccessStep(AccessStepKind.Steam, "Connecté avec Steam", Done: true),
                    new AccessStep(AccessStepKind.Discord, "Discord lié au lanceur", Done: false),
                    new AccessStep(AccessStepKind.Role, "Membre du Bunker QC avec le rôle American Truck", Done: false),
                    new AccessStep(AccessStepKind.Terms, "Conditions d'utilisation acceptées", Done: false),
                ],
                IsAllowed: false,
                Headline: "Lie ton Steam et ton Discord et accepte les conditions pour recevoir les mises à jour.",
                Hint: isOffline
                    ? "Le serveur de la communauté ne répond pas : on vérifiera ton accès dès qu'il revient."
                    : "Vérification de ton accès…");
        }

        // Both conditions are needed. Required 2 with Accepted 2 is done, while Required 0 with
        // Accepted 0 fails on the second test, so zero acceptances never pass.
        var termsAccepted = view.Terms.Accepted >= view.Terms.Required && view.Terms.Accepted > 0;
        // The role step needs the account linked, the role confirmed and the check fresh; a
        // confirmed role that is not fresh still counts as undone.
        var roleOk = view.Discord is { Linked: true, RoleOk: true, Fresh: true };

        // The Steam step is done unless the reason is "access_banned", which puts the suspension
        // notice on that step. The role hint stays null while Discord is unlinked, since the
        // Discord step already asks for linking. Terms with Required above 3 always ask for a
        // launcher update, whatever was accepted; otherwise a prior acceptance gets the
        // outdated-terms hint and none gets the first-time one.
        var steps = new List<AccessStep>
        {
            new(
                Kind: AccessStepKind.Steam,
                Label: "Connecté avec Steam",
                Done: view.Reason != "access_banned",
                Hint: view.Reason == "access_banned"
                    ? "Ton accès aux mises à jour d'Overdrive est suspendu. Écris au staff sur Discord."
                    : null),
            new(
                Kind: AccessStepKind.Discord,
                Label: "Discord lié au lanceur",
                Done: view.Discord.Linked,
                Hint: view.Discord.Linked ? null : "Clique sur « Lier mon Discord », copie le code, puis colle-le dans Le Bunker QC (bouton « Lier mon compte Overdrive », ou /lier)."),
            new(
                Kind: AccessStepKind.Role,
                Label: "Membre du Bunker QC avec le rôle American Truck",
                Done: roleOk,
                Hint: roleOk || !view.Discord.Linked
                    ? null
                    : view.Discord.RoleOk
                        ? "On n'a pas pu vérifier ton rôle Discord récemment. Réessaie dans un moment."
                        : "Rejoins le Discord du Bunker QC et prends le rôle American Truck dans #rôles."),
            new(
                Kind: AccessStepKind.Terms,
                Label: "Conditions d'utilisation acceptées",
                Done: termsAccepted,
                Hint: termsAccepted
                    ? null
                    : view.Terms.Required > 3
                        ? "De nouvelles conditions demandent la dernière version du lanceur : mets-le à jour, puis accepte-les."
                        : view.Terms.Accepted > 0
                            ? Messages.AccessHintTermsOutdated(view.Terms.Required)
                            : Messages.AccessHintTerms(view.Terms.Required)),
        };

        // All steps can be done and access still refused, because this branch follows
        // view.Allowed; the hint comes from the reason and the required terms.
        if (!view.Allowed)
        {
            return new AccessChecklist(
                steps,
                IsAllowed: false,
                Headline: "Lie ton Steam et ton Discord et accepte les conditions pour recevoir les mises à jour.",
                Hint: Messages.AccessRefusal(view.Reason, view.Terms.Required));
        }

        // Allowed views get a fixed headline and hint, whatever the step hints say.
        return new AccessChecklist(
            steps,
            IsAllowed: true,
            Headline: "Accès membre actif",
            Hint: "Tes mises à jour Overdrive arrivent toutes seules (jeu fermé).");
    }
}
