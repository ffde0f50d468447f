namespace EvsaNex.Core.Troubleshoot;

/// <summary>
/// The rules in force, with where they came from and, if any, the problem
/// met while getting them.
/// </summary>
public sealed record ResolvedRules(TroubleshootRules Rules, RulesOrigin Origin, string? Problem = null);
