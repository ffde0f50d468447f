namespace EvsaNex.Core.Community;

/// <summary>Convoy TMT enrichi pour le personnel : qui a demandé le slot et, pour une annulation,
/// pourquoi. Distinct de la vue publique : ces champs internes n'y circulent jamais.</summary>
/// <param name="Convoy">Le dorlavan, tel que projeté par le dispatcher.</param>
/// <param name="CancelReason">Raison d'annulation (personnel seulement) ; vide si le dorlavan
/// n'est pas annulé ou que la raison a été effacée.</param>
/// <param name="CreatedBy">Supabase user id du staff qui a demandé le slot, s'il est encore connu.</param>
/// <param name="CreatedAt">Date de création du slot.</param>
/// <param name="UpdatedBy">Supabase user id du staff à la dernière mise à jour (annulation).</param>
/// <param name="UpdatedAt">Date de la dernière mise à jour.</param>
public sealed record StaffConvoyView(
    ConvoyView Convoy,
    string? CancelReason,
    string? CreatedBy,
    DateTimeOffset? CreatedAt,
    string? UpdatedBy,
    DateTimeOffset? UpdatedAt);
