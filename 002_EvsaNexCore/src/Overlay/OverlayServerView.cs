namespace EvsaNex.Core.Overlay;

/// <summary>The server line the overlay shows, and whether the server counts as online.</summary>
public sealed record OverlayServerView(string Line, bool IsOnline);
