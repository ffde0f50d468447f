using EvsaNex.Core.Manifest;

namespace EvsaNex.Core.Troubleshoot;

/// <summary>
/// Ce que <c>Ets2LogDiagnoser.Diagnose</c> prend en entrée.
///
/// Tout est optionnel sauf le texte du log : le journal de crash peut manquer, le manifeste peut
/// être absent, ou le jeu peut ne pas tourner.
/// </summary>
public sealed record TroubleshootInput(
    string LogText,
    CrashBlock? Crash,
    CommunityManifest? Manifest,
    bool IsGameRunning)
{
    /// <summary>
    /// Split once on first use and cached. A null LogText gives an empty list. A trailing newline
    /// yields a final empty entry, and lines ending in CRLF keep their '\r'.
    /// </summary>
    public IReadOnlyList<string> LogLines => _logLines ??= LogText?.Split('\n') ?? Array.Empty<string>();
    private IReadOnlyList<string>? _logLines;
}
