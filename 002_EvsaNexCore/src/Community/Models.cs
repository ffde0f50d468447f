namespace EvsaNex.Core.Community;

using System.Text.Json.Serialization;

using EvsaNex.Core.Api;

// DTOs échangés avec le service /v1/. Miroir des records retournés par le
// service ; les noms d'initialisateurs correspondent aux champs JSON
// (camelCase appliqué par CommunityClient).
//
// Règle JSON : un champ marqué [JsonIgnore(Condition = WhenWritingDefault)]
// n'est JAMAIS envoyé quand il vaut sa valeur par défaut. C'est le filet
// de compatibilité serveur : le jour où un service ancien ne connaît pas
// un champ facultatif (ex. LeaveCurrent), il suffit de laisser la valeur
// par défaut pour que le client se comporte exactement comme avant.

public sealed record MeView(string SteamId, string PublicId, string? DisplayName,
    bool Sharing, string Role, bool Banned,
    ApiPermit Permit,
    BoardEntry? Week,
    CompanyView? Company,
    IReadOnlyList<InvitationView> Invitations,
    IReadOnlyList<JoinRequestView>? JoinRequests = null,
    int? SharingConsentVersion = null,
    string? DrivingConsent = null,
    // Libellés du choix RE/DÉ tels que le SERVEUR attend qu'on le rappelle
    // dans DrivingConsent.Wording ([version serveur, initiales RE/DÉ]).
    // Absents sur un serveur d'avant cette version : l'appelant retombe alors
    // sur les libellés fixes.
    IReadOnlyList<string>? DrivingWordings = null,
    // Ce que CE compte est autorisé à faire côté staff, en chaînes brutes.
    // Valeurs inconnues ignorées ; liste absente (vide) ou serveur d'avant
    // cette version : non-staff (aucun autre changement de comportement).
    IReadOnlyList<string>? StaffPermissions = null);

// Choix RE/DÉ consenti.
// Wording : empreinte [version autoritaire du serveur — champ MeView —,
// initiales des états choisis] que le client re-dérive au clic.
public sealed record DrivingConsentRequest(bool Accepted, string Wording);

/// <summary>
/// Name and Tag are sent as given, with no length or format check in this record.
/// </summary>
public sealed record CreateCompanyRequest(string Name, string Tag);

// LeaveCurrent : bascule atomique vers la nouvelle compagnie. Filet de
// compatibilité : absent du JSON tant que le client n'a pas demandé la bascule.
public sealed record JoinCompanyRequest(string Message, [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)] bool LeaveCurrent = false);
/// <summary>
/// Neither field carries the WhenWritingDefault attribute, so the compatibility rule above does not
/// cover them: a null successor or a false DisbandIfAlone is still serialized rather than left out.
/// </summary>
public sealed record LeaveCompanyRequest(string? SuccessorPublicId = null, bool DisbandIfAlone = false);
/// <summary>
/// Unlike JoinCompanyRequest, LeaveCurrent here has no WhenWritingDefault attribute, so it is
/// always part of the JSON, even as false.
/// </summary>
public sealed record AcceptInvitationRequest(bool LeaveCurrent = false);
/// <summary>
/// Identifies the new holder by PublicId, the same field MeView exposes, not by SteamId.
/// </summary>
public sealed record TransferRequest(string PublicId);
