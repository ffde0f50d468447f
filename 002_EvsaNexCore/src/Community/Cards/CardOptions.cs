namespace EvsaNex.Core.Community.Cards;

/// <summary>The per-driver preference bits that shape card visibility.</summary>
public sealed record CardOptionsRequest(bool HideFromWorst);

/// <summary>What a driver has set for their own cards, to pre-fill the options modal.</summary>
public sealed record CardOptions(bool HideFromWorst);
