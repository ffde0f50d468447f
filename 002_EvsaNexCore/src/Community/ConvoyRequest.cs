namespace EvsaNex.Core.Community;

/// <summary>Une action de personnel sur un dorlavan : la demande d'un slot. Les champs
/// nullables sont optionnels ; les défauts et la validation stricte sont appliqués en aval.</summary>
/// <param name="Kind">welcome / convoy / limited / event.</param>
/// <param name="LocalStart">Départ 'yyyy-MM-dd'T'HH:mm' en fuseau du serveur (heure hôte,
/// pas un fuseau joueur), wall-clock.</param>
/// <param name="DurationMinutes">Durée en minutes ; omis → durée par défaut selon le type.</param>
/// <param name="Slot">Slot hôte ; omis → libre.</param>
/// <param name="SlotDay">'yyyy-MM-dd', jour de l'instance du slot.</param>
/// <param name="Theme">Titre de la sortie.</param>
/// <param name="DepartureCity">Ville de départ affichée.</param>
/// <param name="Route">Trajet.</param>
/// <param name="Host">Animateur.</param>
/// <param name="Mentor">Mentor.</param>
/// <param name="MaxPlayers">Capacité du dorlavan.</param>
/// <param name="Notes">Notes optionnelles.</param>
/// <param name="Reason">Raison d'une annulation — ignorée sur create.</param>
public sealed record ConvoyRequest(
    string Kind,
    string LocalStart,
    int? DurationMinutes,
    string? Slot,
    string? SlotDay,
    string? Theme,
    string? DepartureCity,
    string? Route,
    string? Host,
    string? Mentor,
    int? MaxPlayers,
    string? Notes,
    string? Reason = null);

/// <summary>Annulation d'un dorlavan existant : soit l'id du dorlavan, soit le couple slot+jour.
/// Raison obligatoire.</summary>
/// <param name="Id">Numéro du dorlavan ; prioritaire s'il est fourni et valide.</param>
/// <param name="Slot">Nom du slot, utilisé avec SlotDay si Id absent/inconnu.</param>
/// <param name="SlotDay">'yyyy-MM-dd' du jour du dorlavan à annuler (jour d'instance du slot).</param>
/// <param name="Reason">Raison de l'annulation (audit).</param>
public sealed record ConvoyCancelRequest(
    long? Id,
    string? Slot,
    string? SlotDay,
    string Reason);
