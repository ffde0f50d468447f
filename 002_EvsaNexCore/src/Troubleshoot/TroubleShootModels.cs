namespace EvsaNex.Core.Troubleshoot;

/// <summary>
/// Une cause, dite comme un ami, avec ce qu'il faut faire ensuite.
/// </summary>
/// <param name="Evidence">La ou les lignes du log qui étayent cette cause.</param>
/// <param name="Staff">« Demande aux gens de l'organisation ».</param>
public sealed record Cause(
    string RuleId,
    string Title,
    string Say,
    IReadOnlyList<string> Steps,
    IReadOnlyList<string> Evidence,
    bool Staff, string Action, bool IsKnown);

/// <summary>Le résultat complet d'un diagnostic.</summary>
public sealed record Diagnosis(
    SessionEnd End,
    GameLogFacts Log,
    CrashBlock? Crash,
    bool CrashIsFromThisSession,
    Cause Main,
    IReadOnlyList<Cause> Others)
{
    /// <summary>
    /// Null when there is no crash report. This reads only the report's creation time and does not
    /// check CrashIsFromThisSession.
    /// </summary>
    public DateTime? CrashAt => Crash?.CreatedLocal;
}
