using EvsaNex.Core.Game;

namespace EvsaNex.Core.Saves;

/// <summary>
/// One profile's newest save.
/// </summary>
/// <param name="Profile">The profile the save belongs to.</param>
/// <param name="Path">The save's game.sii file itself.</param>
/// <param name="WrittenAt">When the file was last written, in UTC.</param>
public sealed record SaveFile(AtsProfile Profile, string Path, DateTimeOffset WrittenAt);
