namespace EvsaNex.App.Services;

/// <summary>One step of the smoke walk: what was checked, whether it held, and what was seen.</summary>
public sealed record SmokeCheck(string Name, bool Ok, string Detail);

/// <summary>The smoke walk's report, written as JSON for <c>--smoke-report</c>.</summary>
public sealed record SmokeReport(string Version, bool Ok, IReadOnlyList<SmokeCheck> Checks);
