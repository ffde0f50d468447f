/*
 * Holds one parsed crash report and derives bare file names from its module paths, with stack
 * modules deduplicated ignoring case.
 */
namespace EvsaNex.Core.Troubleshoot;

public sealed record CrashBlock(
    DateTime CreatedLocal,
    string Text,
    string? Build,
    string? ExceptionCode,
    string? ExceptionName,
    string? FaultModulePath,
    IReadOnlyList<string> StackModulePaths
)
{
    public string? FaultModule => FaultModulePath is null ? null : FileNameOf(FaultModulePath);

    public IReadOnlyList<string> StackModules =>
        [.. StackModulePaths.Select(FileNameOf).Distinct(StringComparer.OrdinalIgnoreCase)];

    public static string FileNameOf(string path)
    {
        // Either slash ends the directory part, so bin\game.exe yields game.exe; a path with
        // neither is returned whole.
        var slash = path.LastIndexOfAny(['\\', '/']);
        return slash >= 0 ? path.Substring(slash + 1) : path;
    }
}
