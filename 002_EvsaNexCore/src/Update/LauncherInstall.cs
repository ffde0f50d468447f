/*
 * Holds an executable path and an IsFolder flag, compared by value as a record.
 */
namespace EvsaNex.Core.Update;

public sealed record LauncherInstall(string ExePath, bool IsFolder);
