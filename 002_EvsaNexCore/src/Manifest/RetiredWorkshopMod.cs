namespace EvsaNex.Core.Manifest;

/// <summary>
/// A WORKSHOP item removed after being listed, so a copy already on the player's machine can be
/// cleaned up.
/// </summary>
/// <param name="WorkshopId">
/// The workshop id the removed item was installed under. Null means matched by
/// <paramref name="Name"/> alone.
/// </param>
/// <param name="Name">The name of the removed item.</param>
/// <param name="Note">Why it went.</param>
public sealed record RetiredWorkshopMod(string? WorkshopId, string Name, string Note);
